using System;

namespace Lantevan {
	/// <summary>
	/// A Tween is linear progress between zero and one over a certain amount of time.
	/// Tweens are chainable. You can pass the first <code>Tween</code> of a list into the <code>UpdateTweenList(firstTween, dt)</code> method.
	/// It updates every tween in the list, removes the completed ones and returns the new first tween of the list.
	/// <code>AddTween</code> attaches the passed-in tween at the front of the list and cancels the tweens that have the same <code>type</code>.
	/// If the type is 0, no other tweens are cancelled.
	/// </summary>
	public class Tween {
		
		public Tween next;
		public float progress = 1;
		public int type;
		public float delay;
		public float duration;
		public float timeElapsed;
		public float easedProgress;
		public Action onComplete;
		public Func<float, float> easing;
		
		/// <summary>
		/// Completed tweens are unlinked and disposed during the walk; the head can change, so
		/// callers must keep the returned value.
		/// </summary>
		public static Tween UpdateTweenList(Tween firstTween, float dt) {
			if (firstTween != null) {
				Tween tween = firstTween;
				Tween last = null;
				while (tween != null) {
					tween.Update(dt);
					Tween nextTween = tween.next;
					if (tween.complete) {
						// last is set whenever a tween stays, so it is not null here once the head
						// has been kept.
						if (tween == firstTween) firstTween = tween.next;
						else last.next = tween.next;
						tween.Dispose();
					} else {
						last = tween;
					}
					tween = nextTween;
				}
			}
			return firstTween;
		}

		public static Tween AddTweenedValue<T>(Tween firstTween, TweenedValue<T> tween, T start, T end, float duration, Func<float, float> easing, float delay, int type, Action<T> onUpdate, Action onComplete) {
			tween.Init(start, end, duration, easing, delay);
			return InitTween<T>(firstTween, tween, type, onUpdate, onComplete);
		}

		public static Tween AddKeyframedValue<T>(Tween firstTween, KeyframedValue<T> tween, T[] values, float duration, Func<float, float> easing, float delay, int type, Action<T> onUpdate, Action onComplete) {
			tween.Init(values, duration, easing, delay);
			return InitTween<T>(firstTween, tween, type, onUpdate, onComplete);
		}

		static Tween InitTween<T>(Tween firstTween, TweenedValue<T> tween, int type, Action<T> onUpdate, Action onComplete) {
			tween.type = type;
			tween.onUpdate = onUpdate;
			tween.onComplete = onComplete;
			return AddTween(firstTween, tween);
		}

		public static Tween AddTween(Tween firstTween, Tween tween) {
			// Cancelling only marks matching tweens complete; the next UpdateTweenList call
			// removes them.
			if (tween.type > 0) CancelTweensOfType(firstTween, tween.type);
			tween.next = firstTween;
			firstTween = tween;
			// A zero-time update applies the start value at once. With a delay, progress stays 0.
			firstTween.Update(0);
			return firstTween;
		}

		public static void CancelTweensOfType(Tween firstTween, int type) {
			if (type > 0) {
				for (Tween tween = firstTween; tween != null; tween = tween.next) {
					if (tween.type == type) {
						tween.Cancel();
					}
				}
			}
		}
		
		public bool complete {
			get { return progress >= 1; }
		}

		public virtual void Update(float dt) {
			timeElapsed += dt;
			if (!complete) {
				// A zero duration makes this infinity (or NaN at elapsed equal to delay), which is
				// clamped to 1 or left incomplete, respectively.
				progress = timeElapsed > delay ? (timeElapsed - delay) / duration : 0;
				if (progress > 1) progress = 1;
				easedProgress = easing != null ? easing(progress) : progress;
				Changed();
				if (progress >= 1) {
					progress = 1;
					if (onComplete != null) onComplete();
				}
			}
		}
		
		public void Cancel() {
			progress = 1;
		}

		protected virtual void Changed() {}
		
		public virtual void Dispose() {
			easing = null;
			onComplete = null;
			next = null;
		}
		
		protected float LerpF(float a, float b, float t) {
			return a + (b - a) * t;
		}

		protected void BaseInit(float duration, Func<float, float> easing, float delay) {
			timeElapsed = 0;
			this.duration = duration;
			this.easing = easing != null ? easing : Ease.None;
			// The type is cleared here, so InitTween must set it after Init.
			type = 0;
			this.delay = delay;
			progress = 0.0f;
			easedProgress = 0.0f;
		}

		/// <summary>
		/// Resets the tween aspect of this tween. If you're using <code>UpdateTweenList</code> do not
		/// call this method otherwise the list will contain useless tweens.
		/// </summary>
		public void Reset() {
			// Unlike Cancel, this makes a finished tween run again.
			progress = easedProgress = 0;
			timeElapsed = 0;
		}

	}
}
