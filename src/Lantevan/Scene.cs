/*
 * Runs a 2D scene: it sets up the camera and its bounds from tagged backgrounds, reads a floor
 * polyline from an EdgeCollider2D, steps scripts each frame and routes pointer input to the
 * topmost entity under it. Entities receive enter, exit, down, move and up calls, and draggable
 * ones follow the pointer. Broadcast fans messages out to registered listeners, nearby entities
 * and running scripts. Floor queries and shadows use the floor points read in Start; with no
 * floor, queries return the input point and shadows skip floor projection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Lantevan {
	public class InputState {
		public Collider2D collider;
		public Entity entity;
		public int index = -1;
		public float duration;
		/// <summary>
		/// Offset from pointer to entity while dragging; negative infinity in x means no drag.
		/// </summary>
		public Vector2 dragHandle = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
		/// <summary>
		/// Set when InputShouldStart refuses a press; later frames of that press are then ignored
		/// until the next press.
		/// </summary>
		public bool consumed;
		public Vector2 screenPosition = Vector2.zero;
		public Vector2 worldPosition = Vector2.zero;
		/// <summary>
		/// Previous world position minus current, so it points opposite to the pointer's motion;
		/// zero on the frame of a press.
		/// </summary>
		public Vector2 delta = Vector2.zero;
	}

	[RequireComponent(typeof(ShadowRenderer))]
	public class Scene : MonoBehaviour {
		[HideInInspector]
		public Camera2D camera2d;

		[HideInInspector]
		public AudioManager audio;
		public Vector2 gravity = new Vector2(0f, -15f);
		public bool busy;

		float _stateChangeTime;
		int _state;

		Vector2[] _floorPoints;
		Entity[] _entities;
		/// <summary>
		/// Buffer for overlap hits; at most 30 colliders are examined per pointer check.
		/// </summary>
		Collider2D[] _tempColliders = new Collider2D[30];
		/// <summary>
		/// Five pointer slots, though UpdateInput only feeds slot 0.
		/// </summary>
		InputState[] _inputs = new InputState[5];
		
		MessageListener _listeners = new MessageListener();
		List<ScriptState> _scripts = new List<ScriptState>();

		ShadowRenderer _shadows;

		public Scene() {
			for (int i = 0; i < _inputs.Length; i++) {
				_inputs[i] = new InputState();
				_inputs[i].index = i;
			}
		}

		public static void DebugCross(Vector2 center, float size = 0.15f, Color? color = null) {
			Color c = color ?? Color.red;
			Debug.DrawLine(new Vector2(center.x - size, center.y - size), new Vector2(center.x + size, center.y + size), c);
			Debug.DrawLine(new Vector2(center.x - size, center.y + size), new Vector2(center.x + size, center.y - size), c);
		}

		public App app {
			get { return App.instance; }
		}

		public string sceneName {
			get { return gameObject.scene.name; }
		}

		/// <summary>
		/// Setting the state, even to the same value, restarts timeInState.
		/// </summary>
		public int state {
			get { return _state; }
			set { _stateChangeTime = Time.timeSinceLevelLoad; _state = value; }
		}

		public float timeInState {
			get { return Time.timeSinceLevelLoad - _stateChangeTime; }
		}

		public bool hasFloor {
			get { return _floorPoints != null && _floorPoints.Length > 1; }
		}

		public virtual void Awake() {
			_shadows = GetComponent<ShadowRenderer>();
			audio = new AudioManager(gameObject, 20);
			
			// Forces the main camera to orthographic and reuses any existing Camera2D before
			// adding one to the camera.
			if (Camera.main != null) {
				Camera.main.orthographic = true;

				// If the scene has (or will have) a cam controller
				camera2d = FindObjectOfType<Camera2D>();
				if (camera2d == null) {
					camera2d = Camera.main.gameObject.AddComponent<Camera2D>();
				}
			}

			// Renderer bounds of all Background objects are joined into one rectangle; for example
			// (0,0)-(10,5) and (8,-2)-(20,4) give (0,-2)-(20,5).
			GameObject[] backgrounds = GameObject.FindGameObjectsWithTag("Background");

			// An x of positive infinity marks that no background has been seen yet; with none, or
			// with no camera, the camera bounds are left untouched.
			Rect bounds = new Rect(float.PositiveInfinity, 0, 0, 0);
			foreach(GameObject g in backgrounds) {
				Renderer r = g.GetComponent<Renderer>();
				if (r != null) {
					Bounds b = r.bounds;
					Rect br = new Rect(b.center.x - b.extents.x, b.center.y - b.extents.y, b.size.x, b.size.y);
					if (bounds.x == float.PositiveInfinity) {
						bounds = br;
					} else {
						if (br.xMin < bounds.xMin) bounds.xMin = br.xMin;
						if (br.xMax > bounds.xMax) bounds.xMax = br.xMax;
						if (br.yMin < bounds.yMin) bounds.yMin = br.yMin;
						if (br.yMax > bounds.yMax) bounds.yMax = br.yMax;
					}
				}
			}
			if (bounds.x != float.PositiveInfinity && camera2d != null) {
				camera2d.bounds = bounds;
			}
		}

		public virtual void Start() {
			// Floor points are converted to world space once here, so moving the scene object
			// later does not move the floor.
			EdgeCollider2D c = gameObject.GetComponent<EdgeCollider2D>();
			if (c != null) {
				_floorPoints = new Vector2[c.pointCount];
				for (int i = 0; i < c.pointCount; i++) {
					_floorPoints[i] = transform.TransformPoint(c.points[i]);
				}
			}
		}

		/// <summary>
		/// Scripts are stepped every frame with scaled delta time; pointer input is skipped while
		/// busy or when time is paused.
		/// </summary>
		public virtual void Update() {
			float dt = Time.deltaTime;
			ScriptState.UpdateScriptList(_scripts, dt);

			if (!busy && Time.timeScale > 0) {
				UpdateInput();
			}
		}

		/// <summary>
		/// Without a ShadowRenderer nothing is drawn. Negative falloff or squash in the settings
		/// select the renderer's defaults, and size and offset scale with the entity.
		/// </summary>
		public void DrawEntityShadow(Entity e, EntityShadowSettings settings) {
			if (_shadows != null) {

				Vector2 position;
				float opacity = 1f;
				float rotation = 0;
				float size = settings.size * e.scale.x;
				float falloff = settings.falloff >= 0 ? settings.falloff : _shadows.defaultFalloff;
				float squash = settings.squash >= 0 ? settings.squash : _shadows.defaultSquash;
				Vector2 offset = settings.offset;
				offset.Scale(e.scale);

				// With a floor and no fixed distance, the shadow sits on the floor at the entity's
				// x; otherwise it is placed at the entity with the offset rotated by the entity's
				// rotation in radians.
				if (!settings.fixedDistance && hasFloor) {
					position = GetFloorPointUnderPoint(e.worldPosition);
					position.x = e.worldPosition.x;
					position += offset;
				} else {

					rotation = e.rotation;
					position = e.worldPosition;
					var cosRot = Mathf.Cos(rotation);
					var sinRot = Mathf.Sin(rotation);
					position.x = position.x + cosRot * offset.x - sinRot * offset.y;
					position.y = position.y + sinRot * offset.x + cosRot * offset.y;
				}
				// Fades and shrinks with the gap between the entity's lowest point and the shadow:
				// with falloff 2 and a gap of 0.5, t is 0.75; a gap of 2 or more hides it.
				float min = e.worldBounds.min.y;
				float dist = min - position.y;
				if (dist > 0) {
					float t = 1f - (dist / falloff);
					if (t < 0) t = 0;
					size *= t;
					opacity = t;
				}
				_shadows.DrawShadow(position, new Vector2(size, size * squash), rotation, opacity);
			}
		}

		/// <summary>
		/// Clears the cached entity array so the next Broadcast searches the scene again.
		/// </summary>
		public void EntityCreatedOrDestroyed() {
			_entities = null;
		}

		/// <summary>
		/// Listeners run first, then every cached entity but the sender within range, then scripts.
		/// A range of zero or less reaches all entities; with no sender, distance is measured from
		/// the origin.
		/// </summary>
		public void Broadcast(string message, object data, Entity sender, float range = -1) {
			_listeners.Handle(message, sender, data);
			if (_entities == null) {
				_entities = FindObjectsOfType<Entity>();
			}
			float rangeSq = range > 0 ? range * range : -1;
			Vector2 pos = sender != null ? sender.worldPosition : Vector2.zero;
			for(int i = 0; i < _entities.Length; i++) {
				Entity e = _entities[i];
				if (e != sender) {
					if (rangeSq < 0 || e.DistanceToSq(pos) <= rangeSq) {
						e.ReceivedMessage(message, sender, data);
					}
				}
			}
			ScriptState.BroadcastToAllScripts(_scripts, message);
		}

		public void Listen(string message, Action<Entity, object> action) {
			_listeners.AddListener(message, action);
		}

		/// <summary>
		/// Only the left mouse button is read, as pointer slot 0: once per frame while held and
		/// once more on release.
		/// </summary>
		void UpdateInput() {
			bool isDown = Input.GetMouseButton(0);
			bool justDown = Input.GetMouseButtonDown(0);
			bool justUp = Input.GetMouseButtonUp(0);
			if (isDown) {
				UpdateInputPoint(0, Input.mousePosition, isDown, justDown, false, false);
			}
			if (justUp) {
				UpdateInputPoint(0, Input.mousePosition, false, false, justUp, false);
			}
		}

		/// <summary>
		/// Each call drops a finished drag, updates positions and delta while pressed, finds the
		/// hit entity and handles the press start. It then sends enter and exit when the hit entity
		/// changes, and finally sends down, move and up to the entity and then to the scene's own
		/// hooks.
		/// </summary>
		void UpdateInputPoint(int index, Vector2 screenPos, bool down, bool justDown, bool justUp, bool treatAsMouse) {
			if (index >= _inputs.Length) {
				return;
			}

			Entity hitEntity = null;
			Collider2D hitCollider = null;
			InputState input = _inputs[index];
			if (!justDown && input.consumed) {
				return;
			}

			bool isDragging = !float.IsNegativeInfinity(input.dragHandle.x);
			// A drag ends on any call where the pointer is not down, such as the release call.
			if (isDragging && !down) {
				input.dragHandle = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
			}

			if (treatAsMouse || down) {
				// The z of 10 is the camera distance used for the conversion; without a main
				// camera the screen position is used as is.
				Vector2 screenWorld = Camera.main != null ? Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 10.0f)) : screenPos;
				input.delta = (treatAsMouse || !justDown) ? (input.worldPosition - screenWorld) : Vector2.zero;
				input.worldPosition = screenWorld;
				input.screenPosition = screenPos;
			}

			if (treatAsMouse || down) {
				// While dragging, the grabbed entity stays the hit even if the pointer moves off
				// it.
				if (isDragging) {
					hitEntity = input.entity;
					hitCollider = input.collider;
				} else {
					int count = Physics2D.OverlapPointNonAlloc(input.worldPosition, _tempColliders);
					for(int ci = 0; ci < count; ci++) {
						Collider2D c = _tempColliders[ci];
						Entity e = c.GetComponent<Entity>();
						if (e != null) {
							// The overlapping entity with the highest depth wins; ties keep the
							// first one found.
							if (hitEntity == null || hitEntity.depth < e.depth) {
								hitEntity = e;
								hitCollider = c;
							}
						}
					}
				}
			}

			if (justDown) {
				input.duration = 0;
				input.consumed = !InputShouldStart(input);
				if (input.consumed) {
					return;
				}
				if (hitEntity != null && hitEntity.draggable) {
					// Stores the offset so the entity keeps its grab point instead of snapping its
					// origin to the pointer.
					input.dragHandle = hitEntity.worldPosition - input.worldPosition;
					isDragging = true;
				}
			} else if (down) {
				input.duration += Time.deltaTime;
			}

			if (hitEntity != input.entity) {
				if (treatAsMouse || justUp || down) {
					if (hitEntity != null) {
						hitEntity.InputEnter(input);
					}
					if (input.entity != null) {
						// A lifted finger lets go of the entity it was over before leaving it.
						if (justUp) input.entity.InputUp(input);
						input.entity.InputExit(input);
					}
					input.entity = hitEntity;
					input.collider = hitCollider;
				}
			}

			bool doMove = input.delta.sqrMagnitude > 0;
			if (hitEntity != null) {
				if (isDragging) {
					hitEntity.worldPosition = input.worldPosition + input.dragHandle;
				}
				if (justDown) {
					hitEntity.InputDown(input);
				}
				if (doMove) {
					hitEntity.InputMove(input);
				}
				if (justUp) {
					hitEntity.InputUp(input);
				}
			}

			if (justDown) {
				InputDown(input);
			}
			if (doMove) {
				InputMove(input);
			}
			if (justUp) {
				InputUp(input);
			}
		}

		/// <summary>
		/// Hooks for subclasses; the defaults accept every press and ignore the events.
		/// </summary>
		protected virtual bool InputShouldStart(InputState input) { return true; }
		protected virtual void InputDown(InputState input) {}
		protected virtual void InputUp(InputState input) {}
		protected virtual void InputMove(InputState input) {}

		/// <summary>
		/// Projects the point onto each segment of the floor polyline and keeps the nearest result
		/// by squared distance.
		/// </summary>
		public Vector2 GetFloorPointClosestToPoint(Vector2 point) {
			if (hasFloor) {
				var curPoint = _floorPoints[0];
				var lastPoint = curPoint;
				var result = curPoint;
				var shortestDistanceSq = float.PositiveInfinity;
				for(var i = 1; i < _floorPoints.Length; i++) {
					curPoint = _floorPoints[i];
					var pointOnLine = GeomUtils.GetClosestPointOnLineToPoint(point, lastPoint, curPoint);
					var distanceSq = Mathf.Pow(pointOnLine.x - point.x, 2) + Mathf.Pow(pointOnLine.y - point.y, 2);
					if (distanceSq < shortestDistanceSq) {
						shortestDistanceSq = distanceSq;
						result = pointOnLine;
					}
					lastPoint = curPoint;
				}
				return result;
			}
			return point;
		} 

		public Vector2 GetFloorPointUnderPoint(Vector2 point) {
			var angle = float.PositiveInfinity;
			return GetFloorPointUnderPoint(point, ref angle);
		} 

		/// <summary>
		/// With filterClosest false, the first segment crossing is returned at once; with it true,
		/// every segment is tested and the crossing nearest p1 wins. With no floor, result is zero.
		/// </summary>
		public bool GetFloorPointIntersectingLine(Vector2 p1, Vector2 p2, bool filterClosest, out Vector2 result) {
			result = Vector2.zero;
			if (hasFloor) {
				var bestDistance = float.PositiveInfinity;
				Vector2 bestResult = p1;
				var lastPoint = _floorPoints[0];
				for(var i = 1; i < _floorPoints.Length; i++) {
					var curPoint = _floorPoints[i];
					var intersect = GeomUtils.LineIntersection(p1, p2, lastPoint, curPoint, out result);
					if (intersect) {
						if (filterClosest) {
							var distance = Vector2.Distance(p1, result);
							if (distance < bestDistance) {
								bestDistance = distance;
								bestResult = result;
							}
						} else {
							return true;
						}
					}
					lastPoint = curPoint;
				}
				if (filterClosest && !float.IsPositiveInfinity(bestDistance)) {
					result = bestResult;
					return true;
				}
			}
			return false;
		}

		public Vector2 GetFloorPointUnderPoint(Vector2 point, ref float angle) {
			if (hasFloor) {
				var p1 = _floorPoints[0];
				for(var i = 1; i < _floorPoints.Length; i++) {
					var p2 = _floorPoints[i];
					// True when the segment spans point.x, with one end on each side or one end
					// exactly at it: for p1 = (0, 0), p2 = (4, 2) and x = 1, t is 0.25 and the
					// result y is 0.5.
					if (p1.x > point.x == p2.x < point.x) {
						float t = p2.x != p1.x ? (point.x - p1.x) / (p2.x - p1.x) : 0;
						// The angle is written only when the caller passed in a finite value; it
						// is in radians from Atan2.
						if (!float.IsInfinity(angle)) {
							angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x);
						}
						return new Vector2(point.x, p1.y + (p2.y - p1.y) * t);
					}
					p1 = p2;
				}
				// just return the closest Y point horizontally
				return point.x < _floorPoints[0].x ? _floorPoints[0] : _floorPoints[_floorPoints.Length - 1];
			}
			return point;
		}

		public virtual void Run(Script script) {
			_scripts.Add(new ScriptState(script, null, this));
		}
	}
}
