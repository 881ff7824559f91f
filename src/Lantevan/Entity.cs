using UnityEngine;
using Spine.Unity;

using System;
using System.Collections.Generic;

namespace Lantevan {
	/// <summary>
	/// A scene object: transform in radians and parent space, chainable setters that apply at once
	/// or tween, velocity on the scene floor, Spine (or legacy) animation, sound, its own scripts and
	/// listeners, input handlers and a small state machine.
	/// </summary>
	public class Entity : MonoBehaviour {
		const int ANIM_POSITION = 1;
		const int ANIM_SCALE    = 2;
		const int ANIM_ALPHA    = 3;
		const int ANIM_ROTATION = 4;
		const int ANIM_COLOR    = 5;

		public Vector2 velocity;
		public bool gravity;
		public bool collides;
		public bool orientateToFloor;
		public bool busy;
		public bool activatable;
		public float activateRange;
		public bool draggable;
		public int index;
		public EntityShadowSettings shadow = new EntityShadowSettings();

		protected bool _grounded;

		Tween _firstTween;
		List<ScriptState> _scripts = new List<ScriptState>();
		MessageListener _listeners = new MessageListener();
		Scene _scene;
		Collider2D _collider;
		Renderer _renderer;
		SpriteRenderer _sprite;
		/// <summary>
		/// This entity's renderers, its children's included but not those of child entities; depth
		/// moves them all by the same amount.
		/// </summary>
		Renderer[] _renderers;
		int _depth;
		float _rotation;
		bool _flipX;
		int _state;
		float _stateChangeTime;

		SkeletonAnimation _spine;
		UnityEngine.Animation _legacy;
		bool _hooked;
		bool _legacyPlaying;
		bool _loop;
		string _anim;
		/// <summary>
		/// The looping animation the skeleton played before any PlayAnim; a finished one-shot
		/// returns to it.
		/// </summary>
		string _defaultAnim;
		Action<string> _onAnimComplete;
		int _animCount;

		public virtual void Awake() {
			_renderer = GetComponent<Renderer>();
			_sprite = GetComponent<SpriteRenderer>();
			_spine = GetComponent<SkeletonAnimation>();
			_legacy = GetComponent<UnityEngine.Animation>();
			_renderers = Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.GetComponentInParent<Entity>() == this);
			_depth = _renderers.Length > 0 ? _renderers[0].sortingOrder : 0;
			_rotation = transform.localEulerAngles.z / Mathf.Rad2Deg;
		}

		public virtual void Start() {
			HookAnim();
		}

		public virtual void Update() {
			float dt = Time.deltaTime;
			_firstTween = Tween.UpdateTweenList(_firstTween, dt);
			ScriptState.UpdateScriptList(_scripts, dt);
			ApplyVelocity(velocity);
			// The legacy Animation has no completion event, so it is polled.
			if (_legacyPlaying && !_legacy.IsPlaying(_anim)) {
				_legacyPlaying = false;
				AnimComplete(_anim);
			}
		}

		void LateUpdate() {
			// The shadow mesh lasts one frame, so it is drawn every frame after movement.
			if (shadow.enabled) {
				scene.DrawEntityShadow(this, shadow);
			}
		}

		void OnEnable() { EntitiesChanged(); }
		void OnDisable() { EntitiesChanged(); }
		void OnDestroy() { EntitiesChanged(); }

		void EntitiesChanged() {
			// Clears the scene's entity cache used by Broadcast.
			Scene s = scene;
			if (s != null) s.EntityCreatedOrDestroyed();
		}

		public Scene scene {
			get { return App.scene != null ? App.scene : _scene != null ? _scene : _scene = FindObjectOfType<Scene>(); }
		}

		public Entity Clone() {
			return Instantiate(gameObject, transform.parent).GetComponent<Entity>();
		}

		// ---- transform

		public Vector2 position {
			get { return transform.localPosition; }
			set { SetPosition(value); }
		}

		public Vector2 worldPosition {
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public float x {
			get { return position.x; }
		}

		public float y {
			get { return position.y; }
		}

		public float rotation {
			// Kept as its own float, so it does not wrap to [0, 2π) as euler angles do.
			get { return _rotation; }
			set { SetRotation(value); }
		}

		public Vector2 scale {
			get { return transform.localScale; }
			set { SetScale(value); }
		}

		public Vector2 LocalToWorld(Vector2 p) {
			return transform.TransformPoint(p);
		}

		public Vector2 WorldToLocal(Vector2 p) {
			return transform.InverseTransformPoint(p);
		}

		public float DistanceTo(Vector2 point) {
			return Vector2.Distance(position, point);
		}

		public float DistanceTo(Entity other) {
			return Vector2.Distance(worldPosition, other.worldPosition);
		}

		public float DistanceToSq(Vector2 point) {
			return (worldPosition - point).sqrMagnitude;
		}

		/// <summary>
		/// An instant set cancels running tweens of its kind, which would otherwise overwrite it on
		/// the next Update; onComplete is only called by a tween.
		/// </summary>
		Entity Set<T>(TweenedValue<T> tween, int type, T from, T to, Action<T> apply, float duration, Func<float, float> easing, float delay, Action onComplete) {
			if (duration == 0) {
				Tween.CancelTweensOfType(_firstTween, type);
				apply(to);
			} else {
				_firstTween = Tween.AddTweenedValue<T>(_firstTween, tween, from, to, duration, easing, delay, type, apply, onComplete);
			}
			return this;
		}

		public Entity SetPosition(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Set(new TweenedVec2(), ANIM_POSITION, position, value, SetPositionInternal, duration, easing, delay, onComplete);
		}

		public Entity SetPosition(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetPosition(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		void SetPositionInternal(Vector2 value) {
			transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
		}

		public Entity Move(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetPosition(position + value, duration, easing, delay, onComplete);
		}

		public Entity Move(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Move(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		public Entity SetScale(float value) {
			return SetScale(value, value);
		}

		public Entity SetScale(Vector2 value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Set(new TweenedVec2(), ANIM_SCALE, scale, value, SetScaleInternal, duration, easing, delay, onComplete);
		}

		public Entity SetScale(float x, float y, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return SetScale(new Vector2(x, y), duration, easing, delay, onComplete);
		}

		void SetScaleInternal(Vector2 value) {
			transform.localScale = new Vector3(value.x, value.y, transform.localScale.z);
		}

		public Entity SetRotation(float value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Set(new TweenedFloat(), ANIM_ROTATION, _rotation, value, SetRotationInternal, duration, easing, delay, onComplete);
		}

		void SetRotationInternal(float value) {
			_rotation = value;
			transform.localEulerAngles = new Vector3(0, 0, value * Mathf.Rad2Deg);
		}

		public Entity SetAlpha(float value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Set(new TweenedFloat(), ANIM_ALPHA, alpha, value, SetAlphaInternal, duration, easing, delay, onComplete);
		}

		void SetAlphaInternal(float value) {
			Color c = color;
			c.a = value;
			color = c;
		}

		/// <summary>
		/// Tints RGB only and keeps alpha, because Script.Color passes an opaque colour.
		/// </summary>
		public Entity SetColor(Color value, float duration = 0, Func<float, float> easing = null, float delay = 0, Action onComplete = null) {
			return Set(new TweenedColor(), ANIM_COLOR, color, value, SetColorInternal, duration, easing, delay, onComplete);
		}

		void SetColorInternal(Color value) {
			value.a = alpha;
			color = value;
		}

		public Vector2 ObjGetPosition(GameObject o) {
			return o.transform.localPosition;
		}

		public void ObjSetPosition(GameObject o, Vector2 p) {
			o.transform.localPosition = new Vector3(p.x, p.y, o.transform.localPosition.z);
		}

		public void ObjSetRotation(GameObject o, float radians) {
			o.transform.localEulerAngles = new Vector3(0, 0, radians * Mathf.Rad2Deg);
		}

		public void ObjRotate(GameObject o, float radians) {
			ObjSetRotation(o, o.transform.localEulerAngles.z / Mathf.Rad2Deg + radians);
		}

		// ---- drawing

		Spine.Skeleton skeleton {
			get { return _spine != null ? _spine.skeleton : null; }
		}

		/// <summary>
		/// The sprite's colour, else the skeleton's tint; white without either, where writes are
		/// dropped.
		/// </summary>
		Color color {
			get {
				Spine.Skeleton s = skeleton;
				return _sprite != null ? _sprite.color : s != null ? new Color(s.R, s.G, s.B, s.A) : Color.white;
			}
			set {
				Spine.Skeleton s = skeleton;
				if (_sprite != null) {
					_sprite.color = value;
				} else if (s != null) {
					s.R = value.r; s.G = value.g; s.B = value.b; s.A = value.a;
				}
			}
		}

		public float alpha {
			get { return color.a; }
			set { SetAlpha(value); }
		}

		public int depth {
			get { return _depth; }
			set {
				// Applied as a change, so child renderers keep their order relative to each other.
				foreach (Renderer r in _renderers) r.sortingOrder += value - _depth;
				_depth = value;
			}
		}

		public bool flipX {
			// Independent of scale; an entity with neither sprite nor skeleton just keeps the flag.
			get { return _sprite != null ? _sprite.flipX : skeleton != null ? skeleton.FlipX : _flipX; }
			set {
				_flipX = value;
				if (_sprite != null) {
					_sprite.flipX = value;
				} else if (skeleton != null) {
					skeleton.FlipX = value;
				}
			}
		}

		public Bounds worldBounds {
			get {
				if (_renderer != null) return _renderer.bounds;
				if (collider2d != null) return collider2d.bounds;
				return new Bounds(worldPosition, Vector3.zero);
			}
		}

		// ---- physics

		public void SetVelocity(float x, float y) {
			velocity = new Vector2(x, y);
		}

		/// <summary>
		/// Moves in world space by value per second; with collides, an entity at or under the floor
		/// (or falling to within 0.1 above it) stands on it and is grounded.
		/// </summary>
		protected virtual void ApplyVelocity(Vector2 value) {
			float dt = Time.deltaTime;
			if (gravity) {
				velocity += scene.gravity * dt;
				value += scene.gravity * dt;
			}
			_grounded = false;
			if (value == Vector2.zero && !collides) {
				return;
			}
			Vector2 p = worldPosition + value * dt;
			if (collides && scene.hasFloor) {
				// A finite angle asks the floor for its slope.
				float angle = 0;
				Vector2 floor = scene.GetFloorPointUnderPoint(p, ref angle);
				if (p.y <= floor.y + (velocity.y > 0 ? 0 : 0.1f)) {
					p.y = floor.y;
					if (velocity.y < 0) velocity.y = 0;
					_grounded = true;
					if (orientateToFloor) rotation = angle;
				}
			}
			worldPosition = p;
		}

		/// <summary>
		/// One step towards target (in parent space), landing on it when near; a caller that stops
		/// calling it leaves the entity where it is. Running position tweens are kept.
		/// </summary>
		public bool MoveTowards(Vector2 target, float speed) {
			Vector2 d = target - position;
			float step = speed * Time.deltaTime;
			float dist = d.magnitude;
			bool arrived = dist <= step;
			SetPositionInternal(arrived ? target : position + d * (step / dist));
			return arrived;
		}

		/// <summary>
		/// Turns rotation the short way round towards the direction of target plus offset, at speed
		/// radians per second.
		/// </summary>
		public bool RotateTowards(Vector2 target, float speed, float offset = 0) {
			Vector2 d = target - position;
			float turn = (Mathf.Atan2(d.y, d.x) + offset - _rotation) % (Mathf.PI * 2);
			if (turn > Mathf.PI) turn -= Mathf.PI * 2;
			else if (turn < -Mathf.PI) turn += Mathf.PI * 2;
			float step = speed * Time.deltaTime;
			rotation = _rotation + (turn > step ? step : turn < -step ? -step : turn);
			return Mathf.Abs(turn) <= step;
		}

		// ---- animation

		public string currentAnimation {
			get { return _anim; }
		}

		void HookAnim() {
			if (_hooked || _spine == null || _spine.state == null) {
				return;
			}
			_hooked = true;
			_spine.state.Complete += e => AnimComplete(e.Animation.Name);
			_spine.state.Event += (e, ev) => Broadcast(ev.Data.Name);
			Spine.TrackEntry t = _spine.state.GetCurrent(0);
			if (t != null && t.Loop) {
				_defaultAnim = t.Animation.Name;
			}
		}

		public void PlayAnim(string name, bool loop = false, Action<string> onComplete = null) {
			HookAnim();
			_anim = name;
			_loop = loop;
			_onAnimComplete = onComplete;
			_animCount++;
			if (_spine != null) {
				_spine.state.SetAnimation(0, name, loop);
			} else if (_legacy != null) {
				AnimationState s = _legacy[name];
				if (s != null) s.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
				_legacy.Play(name);
				_legacyPlaying = true;
			}
		}

		public float GetAnimDuration(string name) {
			if (_spine != null) {
				Spine.Animation a = skeleton.Data.FindAnimation(name);
				return a != null ? a.Duration : 0;
			}
			return _legacy != null && _legacy[name] != null ? _legacy[name].length : 0;
		}

		/// <summary>
		/// Called on every completion, each loop included. When the animation PlayAnim started
		/// completes, its callback runs once; a one-shot whose callback started nothing new returns
		/// to the default loop.
		/// </summary>
		protected virtual void AnimComplete(string name) {
			if (name != _anim) {
				return;
			}
			int count = _animCount;
			Action<string> onComplete = _onAnimComplete;
			_onAnimComplete = null;
			if (onComplete != null) onComplete(name);
			if (!_loop && count == _animCount && _defaultAnim != null) {
				PlayAnim(_defaultAnim, true);
			}
		}

		// ---- sound

		public AudioSource PlaySound(AudioClip clip, float volume = 1, bool loop = false) {
			return clip == null ? null : scene.audio.Play(clip, volume, loop, false);
		}

		// ---- scripts and messages

		public void Run(Script script) {
			// The entity is the script's first target.
			_scripts.Add(new ScriptState(script, this));
		}

		/// <summary>
		/// One string only, so animation events can call it.
		/// </summary>
		public void Broadcast(string message) {
			scene.Broadcast(message, null, this);
		}

		public void Broadcast(string message, object data = null, float range = -1) {
			scene.Broadcast(message, data, this, range);
		}

		public void Listen(string message, Action<Entity, object> handler) {
			_listeners.AddListener(message, handler);
		}

		public void ReceivedMessage(string message, Entity sender, object data) {
			_listeners.Handle(message, sender, data);
			ScriptState.BroadcastToAllScripts(_scripts, message);
		}

		public void Kill() {
			Destroy(gameObject);
		}

		// ---- input and activation

		public Collider2D collider2d {
			get { return _collider == null ? _collider = GetComponent<Collider2D>() : _collider; }
		}

		public bool inputEnabled {
			// The scene's hit test only finds enabled colliders.
			get { return collider2d != null && collider2d.enabled; }
			set { if (collider2d != null) collider2d.enabled = value; }
		}

		/// <summary>
		/// An infinite x means no place to walk to first.
		/// </summary>
		public virtual Vector2 GetActivatePosition() {
			return new Vector2(float.PositiveInfinity, 0);
		}

		public virtual void Activate(Character character) {}

		public virtual void InputEnter(InputState input) {}
		public virtual void InputExit(InputState input) {}
		public virtual void InputDown(InputState input) {}
		public virtual void InputMove(InputState input) {}
		public virtual void InputUp(InputState input) {}

		// ---- state

		public int state {
			// Set even to the same value, it restarts timeInState.
			get { return _state; }
			set { _stateChangeTime = Time.timeSinceLevelLoad; _state = value; }
		}

		public float timeInState {
			get { return Time.timeSinceLevelLoad - _stateChangeTime; }
		}
	}
}
