/*
 * Gives a UI element on a RectTransform setters for position, size, scale, alpha and color that
 * either apply at once or start a tween. Running tweens live in one list headed by _firstTween,
 * each tagged with a property kind, and Update advances that list every frame. An immediate set of
 * a property first cancels tweens of that kind. Alpha and color go through an optional Image and
 * are skipped without one.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

namespace Lantevan {
	public class EntityUI : MonoBehaviour {
		/// <summary>
		/// Kind tags passed to Tween, so cancelling one property, such as size, leaves tweens of
		/// the other properties running.
		/// </summary>
		const int ANIM_POSITION = 1;
		const int ANIM_SCALE    = 2;
		const int ANIM_ALPHA    = 3;
		const int ANIM_SIZE     = 4;
		const int ANIM_COLOR    = 5;
		
		RectTransform _rect;
		Image _image;
		Button _button;

		/// <summary>
		/// Head of the tween list; the add and update calls return a new head, which replaces this
		/// one.
		/// </summary>
		Tween _firstTween;

		/// <summary>
		/// Looked up on first use and cached; the lookup repeats while the component is missing.
		/// </summary>
		public Button button {
			get {
				return _button == null 
					? _button = GetComponent<Button>() 
					: _button;
			}
		}

		public virtual void Awake() {
			_image = GetComponent<Image>();
		}

		public virtual void Start() {
		}

		public Scene scene {
			get { return App.scene; }
		}

		public Vector2 position {
			get { return rectTransform.anchoredPosition; }
			set { SetPosition(value, 0, null, 0); }
		}

		public Vector2 size {
			get { return rectTransform.sizeDelta; }
			set { SetSizeInternal(value); }
		}

		/// <summary>
		/// A zero duration cancels size tweens and writes the size now; otherwise a tween from the
		/// current size to value is added, with SetSizeInternal given as its setter.
		/// </summary>
		public EntityUI SetSize(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, ANIM_SIZE);
				SetSizeInternal(value);
			} else {
				_firstTween = Tween.AddTweenedValue<Vector2>(_firstTween, new TweenedVec2(), size, value, duration, easing, delay, ANIM_SIZE, SetSizeInternal, onComplete);
			}
			return this;
		}

		void SetSizeInternal(Vector2 value) {
			rectTransform.sizeDelta = value;
		}

		public Vector2 pivot {
			get { return rectTransform.pivot; }
		}

		public float alpha {
			// Without an Image, reads report full opacity and writes are ignored.
			get { return _image == null ? 1 : _image.color.a; }
			set { SetAlphaInternal(value); }
		}

		public EntityUI SetAlpha(float value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, ANIM_ALPHA);
				SetAlphaInternal(value);
			} else {
				_firstTween = Tween.AddTweenedValue<float>(_firstTween, new TweenedFloat(), alpha, value, duration, easing, delay, ANIM_ALPHA, SetAlphaInternal, onComplete);
			}
			return this;	
		}

		void SetAlphaInternal(float value) {
			if (_image) {
				Color c = _image.color;
				c.a = value;
				_image.color = c;
			}
		}

		public Color color {
			// Without an Image, reads give black and writes are ignored.
			get { return _image == null ? Color.black : _image.color; }
			set { if (_image != null) { _image.color = value; } }
		}

		public virtual EntityUI SetColor(Color value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, ANIM_COLOR);
				SetColorInternal(value);
			} else {
				_firstTween = Tween.AddTweenedValue<Color>(_firstTween, new TweenedColor(), color, value, duration, easing, delay, ANIM_COLOR, SetColorInternal, onComplete);
			}
			return this;
		}

		void SetColorInternal(Color value) {
			if (_image != null) {
				_image.color = value;
			}
		}

		/// <summary>
		/// Position is the anchoredPosition, so a tween starts from where the pivot currently sits
		/// relative to its anchors.
		/// </summary>
		public EntityUI SetPosition(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, ANIM_POSITION);
				SetPositionInternal(value);
			} else {
				_firstTween = Tween.AddTweenedValue<Vector2>(_firstTween, new TweenedVec2(), position, value, duration, easing, delay, ANIM_POSITION, SetPositionInternal, onComplete);
			}
			return this;
		}

		/// <summary>
		/// Shifts the target so another pivot point lands on value: with the rect pivot at (0.5,
		/// 0.5), size (200, 100) and pivot (0, 0), the offset is (100, 50) and the anchored
		/// position becomes value + (100, 50).
		/// </summary>
		public EntityUI SetPositionAtPivot(Vector2 value, Vector2 pivot, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			Vector2 p = rectTransform.pivot;
			Vector2 offset = new Vector2((p.x - pivot.x) * size.x, (p.y - pivot.y) * size.y);
			return SetPosition(value + offset, duration, easing, delay, onComplete);

		}

		/// <summary>
		/// Adds the same offset as SetPositionAtPivot to the current position; for rect pivot (0.5,
		/// 0.5), size (200, 100) and argument (0, 0) that adds (100, 50).
		/// </summary>
		public Vector2 GetPositionAtPivot(Vector2 pivot) {
			Vector2 p = rectTransform.pivot;
			return position + new Vector2((p.x - pivot.x) * size.x, (p.y - pivot.y) * size.y);
		}

		public EntityUI SetPositionAtPivot(float x, float y, float pivotX, float pivotY, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetPositionAtPivot(new Vector2(x, y), new Vector2(pivotX, pivotY), duration, easing, delay, onComplete);
		}

		public EntityUI SetPosition(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetPosition(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		void SetPositionInternal(Vector2 value) {
			rectTransform.anchoredPosition = value;
		}

		/// <summary>
		/// Relative to the position read now, so calling it during a running position tween adds to
		/// the partly tweened value.
		/// </summary>
		public EntityUI Move(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetPosition(position + value, duration, easing, delay, onComplete);
		}

		public EntityUI Move(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Move(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		public Vector2 scale {
			get { return transform.localScale; }
			// Goes through SetScale with zero duration, so it also cancels scale tweens.
			set { SetScale(value.x, value.y); }
		}

		public virtual EntityUI SetScale(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, ANIM_SCALE);
				SetScaleInternal(value);
			} else {
				_firstTween = Tween.AddTweenedValue<Vector2>(_firstTween, new TweenedVec2(), scale, value, duration, easing, delay, ANIM_SCALE, SetScaleInternal, onComplete);
			}
			return this;
		}

		public virtual EntityUI SetScale(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetScale(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		/// <summary>
		/// Only x and y come from the value; z is fixed at 1.
		/// </summary>
		void SetScaleInternal(Vector2 value) {
			transform.localScale = new Vector3(value.x, value.y, 1);
		}

		RectTransform rectTransform {
			get { return _rect == null ? _rect = GetComponent<RectTransform>() : _rect; }
		}

		/// <summary>
		/// Unscaled delta time keeps tweens moving while Time.timeScale is zero.
		/// </summary>
		public virtual void Update() {
			_firstTween = Tween.UpdateTweenList(_firstTween, Time.unscaledDeltaTime);
		}

		/// <summary>
		/// point is a screen position; the test is made without a camera argument.
		/// </summary>
		public bool HitTest(Vector2 point) {
			return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, point);
		}
	}
}
