using System;
using UnityEngine;

namespace Lantevan {
	/// <summary>
	/// A TweenedValue tweens between a starting value and a final value, using the <code>Lerp</code>
	/// implemented by the derived type.
	/// if you pass the instance of TweenValue to the static method Tween.UpdateTweenList, you can chain
	/// additional values to the list of values so they are updated.
	/// </summary>
	public abstract class TweenedValue<T>: Tween {
		
		public T start, end;
		public Action<T> onUpdate;
		
		public abstract T Lerp(T a, T b, float t);
		
		public virtual T current {
			get {
				// Uses eased progress, so the easing shapes the value.
				return Lerp(start, end, easedProgress);
			}
		}

		public void Init(T start, T end, float duration, Func<float, float> easing = null, float delay = 0)
		{
			this.start = start;
			this.end = end;
			BaseInit(duration, easing, delay);
		}

		protected override void Changed()
		{
			base.Changed();
			if (onUpdate != null) onUpdate(current);
		}

		public override void Dispose()
		{
			base.Dispose();
			onUpdate = null;
		}

	}
}
