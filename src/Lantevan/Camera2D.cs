/*
 * Drives an orthographic camera in 2D. Position and zoom change at once or through tweens, or the
 * camera trails a target, and each position or zoom change passes through Constrain to keep the
 * view inside an optional bounds rect. LateUpdate advances the follow or position tween, the zoom
 * tween, a vertical shake and a full-screen fade overlay. _position holds the requested center,
 * while the transform holds the constrained center plus shake. Awake fetches the Camera and wires
 * the tweens' onUpdate callbacks to the internal setters.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Lantevan {
	public class Camera2D : MonoBehaviour {
		/// <summary>
		/// Orthographic size read in Awake; zoom 1 means this size.
		/// </summary>
		float _baseSize = 1f;
		TweenedFloat _zoomTween = new TweenedFloat();
		Rect _bounds;

		Vector3 _position = new Vector3();
		TweenedVec2 _posTween = new TweenedVec2();

		Camera _camera;

		float _shakeTimeRemaining;
		float _shakeIntensity;
		float _shakeOffset;

		Transform _followTarget;
		float _followTime;
		float _followMaxVelocity;
		Vector2 _followVelocity = Vector2.zero;

		GameObject _fadeCanvasObj;
		Canvas _fadeCanvas;
		Image _fadeImage;
		TweenedColor _fadeColorTween = new TweenedColor();
		
		public Rect bounds {
			set {
				_bounds = value;
				Constrain();
			}
			get { return _bounds; }
		}

		public float zoom {
			get { return _baseSize / _camera.orthographicSize; }
			set { SetZoomInternal(value); }
		}

		public void SetZoom(float value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			// Zero duration cancels any running zoom tween so it cannot overwrite the value set
			// here.
			if (duration == 0) {
				_zoomTween.Cancel();
				SetZoomInternal(value);
			} else {
				_zoomTween.Init(zoom, value, duration, easing, delay);
				_zoomTween.onComplete = onComplete;
			}
		}

		void SetZoomInternal(float value) {
			// Zoom is base size over current size, so with a base of 5, zoom 2 sets
			// orthographicSize to 2.5 and shows half the height.
			_camera.orthographicSize = _baseSize / value;
			Constrain();
		}

		public Vector2 position {
			get { return _position; }
			set { SetPosition(value); }
		}

		public void SetPosition(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			// An explicit position stops following, and any running position tween is cancelled
			// before the jump or the new tween.
			_followTarget = null;
			
			_posTween.Cancel();
			if (duration == 0) {
				SetPositionInternal(value);
			} else {
				_posTween.Init(position, value, duration, easing, delay);
				_posTween.onComplete = onComplete;
			}
		}

		public void SetPosition(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			SetPosition(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		public void FocusBounds(Bounds bounds, float padding = 0, float duration = 0, float delay = 0, Action onComplete = null) {
			SetPosition(bounds.center, duration * 0.75f, Ease.Out, delay);
			// Zoom makes the view height equal the bounds height plus padding: base 5, height 8
			// and padding 2 give zoom 5/10*2 = 1, size 5, view height 10. The move takes 75% of
			// the duration, so it lands before the zoom ends.
			SetZoom(_baseSize / (bounds.size.y + padding) * 2 , duration, Ease.InOut, delay, onComplete);
		}

		void SetPositionInternal(Vector2 value) {
			// A positive bounds width turns on clamping of the center to the rect; Constrain then
			// shifts it further so the view edges also stay inside.
			if (_bounds.width > 0) {
				value.x = value.x < _bounds.xMin ? _bounds.xMin : (value.x > bounds.xMax ? bounds.xMax : value.x);
				value.y = value.y < _bounds.yMin ? _bounds.yMin : (value.y > bounds.yMax ? bounds.yMax : value.y);
			}

			_position.Set(value.x, value.y, -100); //Z is always -100 as orthographic
			_camera.transform.position = _position;
			Constrain();

			// Shake is added after Constrain, so the offset sits on top of the constrained
			// position.
			if (_shakeOffset != 0)
				_camera.transform.position += new Vector3(0, _shakeOffset, 0);
		}

		public float worldHeight {
			get { return _camera.orthographicSize * 2f; }
		}

		public float worldWidth {
			get { return worldHeight * _camera.aspect; }
		}

		public Rect worldRect {
			get {
				var height = _camera.orthographicSize * 2f;
				var width = height * _camera.aspect;

				return new Rect(_position.x - width * 0.5f, _position.y - height * 0.5f, width, height);
			}
		}

		public Transform followTarget {
			get { return _followTarget; }
			set { SetFollowTarget(value);}
		}

		public void SetFollowTarget(Transform target, float time = 0.2f, float maxVelocity = float.PositiveInfinity) {
			_followTarget = target;
			_followTime = time;
			_followMaxVelocity = maxVelocity;
			_followVelocity = Vector2.zero;

			_posTween.Cancel();
		}

		public void Shake(float intensity, float duration) {
			_shakeTimeRemaining = duration;
			_shakeIntensity = intensity;
		}

		void Awake() {
			// Bounds are set before _camera is fetched; this works because a zero-width rect makes
			// Constrain return without touching the camera.
			bounds = new Rect(0, 0, 0, 0);

			_camera = gameObject.GetComponent<Camera>();
			if (_camera != null) {
				_camera.orthographic = true;
				_baseSize = _camera.orthographicSize;
				SetPosition(_camera.transform.position);
			}

			// Tween steps arrive through these callbacks, so tweened values get the same clamping
			// as direct sets.
			_posTween.onUpdate = SetPositionInternal;
			_zoomTween.onUpdate = SetZoomInternal;
		}

		void LateUpdate() {
			//Follow target
			if (_followTarget != null) {
				// SmoothDamp keeps _followVelocity between frames; SetFollowTarget zeroes it so a
				// new target starts from rest.
				SetPositionInternal(Vector2.SmoothDamp(position, _followTarget.position, ref _followVelocity, _followTime, _followMaxVelocity));
			}
			else
				//Tween to point
				_posTween.Update(Time.deltaTime);

			_zoomTween.Update(Time.deltaTime);

			//Shake offset
			if (_shakeTimeRemaining > 0 && Time.deltaTime > 0){
				_shakeTimeRemaining -= Time.deltaTime;
				// A new vertical offset in [-intensity, intensity] is picked each frame; once time
				// runs out it is 0 and this call puts the camera back.
				_shakeOffset = _shakeTimeRemaining > 0 ? UnityEngine.Random.Range(-_shakeIntensity, _shakeIntensity) : 0;
				SetPositionInternal(position);
			}

			//Update fading
			if (_fadeCanvasObj != null && _fadeCanvasObj.activeSelf) {
				if (!_fadeColorTween.complete) {
					// Unscaled time lets fades run while the game is paused.
					_fadeColorTween.Update(Time.unscaledDeltaTime);
					_fadeImage.color = _fadeColorTween.current;
				}
				else {
					// Only a fade ending at alpha 0 hides the canvas; a fade to alpha 1 leaves the
					// overlay covering the screen.
					if (_fadeImage.color.a == 0) {
						//Faded out? finished
						_fadeCanvasObj.SetActive(false);
					}
				}
			}
		}

		void Constrain() {
			if (bounds.width > 0) {
				//World space is more than bounds? Set the size to match it
				if (bounds.height > 0) {
					var height = worldHeight;
					if (height > bounds.height) {
						// Size shrinks in proportion: bounds height 10 against a view height of 20
						// at size 10 gives size 5.
						_camera.orthographicSize = (bounds.height / height * _camera.orthographicSize);
					}
					
					var width = worldWidth;
					if (width > bounds.width) {
						_camera.orthographicSize = (bounds.width / width * _camera.orthographicSize);
					}
				
					//Constrain position
					var v = worldRect;
					// A copy of the center is shifted by how far each edge overshoots and is
					// written only to the transform, leaving _position as requested.
					var p = _position;
					if (v.x < bounds.x) {
						p.x += bounds.x - v.x;
					}
					if (v.xMax > bounds.xMax) {
						p.x -= (v.xMax - bounds.xMax);
					}
					if (v.y < bounds.y) {
						p.y += bounds.y - v.y;
					}
					if (v.yMax > bounds.yMax) {
						p.y += bounds.yMax - v.yMax;
					}
					
					_camera.transform.position = p;
				}
			}
		}

		public void Fade(float time, float startAlpha, float endAlpha, Color? color = null, Action onComplete = null, int sortingOrder = int.MaxValue) {
			// The overlay canvas and its stretched image are built on the first call and reused
			// afterwards.
			if (_fadeCanvasObj == null) {
				_fadeCanvasObj = new GameObject("FadeCanvas");
				_fadeCanvas = _fadeCanvasObj.AddComponent<Canvas>();
				var scaler = _fadeCanvasObj.AddComponent<CanvasScaler>();
				scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_fadeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

				var overlayObj = new GameObject("FadeOverlay");
				overlayObj.transform.parent = _fadeCanvasObj.transform;
				_fadeImage = overlayObj.AddComponent<Image>();

				var rt = _fadeImage.rectTransform;
				rt.anchorMin = new Vector2(0, 0);
				rt.anchorMax = new Vector2(1, 1);
				rt.anchoredPosition = new Vector2(0, 0);
			}

			// int.MaxValue marks the default and maps to order 10000.
			_fadeCanvas.sortingOrder = sortingOrder == int.MaxValue ? 10000 : sortingOrder;
			_fadeCanvasObj.SetActive(true);

			var baseColor = color.HasValue ? color.Value : Color.black;
			var start = baseColor;
			start.a = startAlpha;
			var end = baseColor;
			end.a = endAlpha;

			_fadeColorTween.Init(start, end, time, null, 0);
			_fadeColorTween.onComplete = onComplete;
			// The start color is applied at once so the overlay shows no stale color before the
			// next LateUpdate.
			_fadeImage.color = _fadeColorTween.start;
		}

		public void FadeIn(float time, Color? color = null, Action onComplete = null) {
			Fade(time, 1, 0, color, onComplete);
		}
		
		public void FadeOut(float time, Color? color = null, Action onComplete = null) {
			Fade(time, 0, 1, color, onComplete);
		}
	}
}
