/*
 * Shows a map on which a plane flies to a destination the player picks. FlyTo sets the destination
 * and the arrival callback, clears the trail and starts the engine sound. Update then steers the
 * plane each frame toward the held input or the landing point, and records its path in the line
 * renderer. Within 0.5 units the plane is tweened onto the landing point and shrunk, and
 * PlaneLanded reports arrival. Destinations are found by scene name or by a collider hit, and
 * positions are kept in the map's local space.
 */
using UnityEngine;
using System;
using Lantevan;

/// <summary>
/// The collider is used to hit-test taps. landingOffset is in the collider's own local space, so
/// the landing point follows that collider's transform.
/// </summary>
[Serializable]
public class MapDestination {
    public Collider2D collider;
    public string scene;
    public Vector2 landingOffset = Vector2.zero;
}

public class Map : Entity {

	public Entity cross;
	public Entity plane;
    public AudioClip planeEngineSound;

    public MapDestination[] destinations;

    private const int PATH_MAX_LENGTH = 30;
    private const float TIME_BETWEEN_PATH_UPDATES = 0.02f;
    private const float PLANE_SPEED = 4f;
    private const float ENGINE_SOUND_VOLUME = 0.05f;

    /// <summary>
    /// Recent plane positions, newest at index 0. Its length equals the vertex count set in Start,
    /// so each slot maps to one line vertex.
    /// </summary>
    private Vector2[] _path = new Vector2[PATH_MAX_LENGTH];
    private LineRenderer _line;
		

    /// <summary>
    /// Starting at infinity makes the first trail update record a segment at once instead of
    /// waiting a full interval.
    /// </summary>
    private float _timeSinceLastPathSegment = float.PositiveInfinity;

    /// <summary>
    /// Index of the one input steering the plane, or -1 when none. Later touches are ignored until
    /// this one exits.
    /// </summary>
    private int _activeInput = -1;
    private MapDestination _planeDestination;
    private Action<MapDestination> _onArriveAtDestination;
    private Vector2 _inputLocation;
    private AudioSource _planeEngineSource;

    public override void Start() {
        base.Start();

		// A line renderer disabled in the editor opts out of the trail: _line becomes null and
		// every trail step is skipped. An enabled one is sized and hidden until a flight starts.
		_line = GetComponent<LineRenderer>();
        if (_line != null) {
            if (_line.enabled) {
                _line.SetVertexCount(PATH_MAX_LENGTH);
                _line.enabled = false;
            } else {
                _line = null;
            }
        }

        cross.position = new Vector2(-1000, -1000);
        plane.position = cross.position;
    }

    protected virtual void OnDrawGizmosSelected() {
        if (destinations != null) {
            Gizmos.color = Color.red;
            foreach (MapDestination d in destinations) {
                // Same transform as GetLandingPositionForDestination, but kept in world space
                // because gizmos draw in world coordinates.
                Vector2 p = d.collider.transform.TransformPoint(d.landingOffset);
                float s = 0.2f;
                Gizmos.DrawLine(new Vector2(p.x - s, p.y - s), new Vector2(p.x + s, p.y + s));
                Gizmos.DrawLine(new Vector2(p.x - s, p.y + s), new Vector2(p.x + s, p.y - s));
            }
        }
    }

    public MapDestination GetDestinationForScene(string scene) {
        // Matching ignores case, so "Forest" finds "forest". The first match in array order wins,
        // and no match returns null.
        scene = scene.ToLower();

        foreach (MapDestination d in destinations) {
            if (d.scene.ToLower() == scene) {
                return d;
            }
        }

        return null;
    }

    public MapDestination GetDestinationUnderPoint(Vector2 point) {
        // Callers pass a map-local point, while colliders test in world space. Where colliders
        // overlap, the earlier array entry wins.
        point = LocalToWorld(point);

        foreach (MapDestination d in destinations) {
            if (d.collider.OverlapPoint(point)) {
                return d;
            }
        }

        return null;
    }

    public override void InputEnter(InputState input) {
        base.InputDown(input);

        if (_activeInput == -1) {
            _activeInput = input.index;
            _inputLocation = WorldToLocal(input.worldPosition);
        }
    }

    public override void InputMove(InputState input) {
        base.InputDown(input);

        if (input.index == _activeInput) {
            _inputLocation = WorldToLocal(input.worldPosition);
        }
    }

    public override void InputExit(InputState input) {
        base.InputUp(input);

        if (input.index == _activeInput) {
            _activeInput = -1;
        }
    }

    public Vector2 GetLandingPositionForDestination(MapDestination destination) {
        // Converts collider-local to world, then to map-local, the space the plane's position
        // uses.
        return transform.InverseTransformPoint(destination.collider.transform.TransformPoint(destination.landingOffset));
    }

	public override void Update() {
        base.Update();

        if (_planeDestination != null) {
            // While busy, during the landing tween, steering and the trail stop and the engine
            // sound fades instead.
            if (busy == false) {
                Vector2 dest = GetLandingPositionForDestination(_planeDestination);
                float speed = 3f;

                // A held input overrides the landing point, so the player can steer. The plane
                // always moves forward along its heading at 2 units per second, so it curves
                // rather than going straight.
                Vector2 look = _activeInput == -1 ? dest : _inputLocation;
                plane.RotateTowards(look, speed, -Mathf.PI / 2f);
                // Adding the quarter turn back undoes the -π/2 passed to RotateTowards, so the
                // sprite's up direction is its nose.
                float radians = plane.rotation + Mathf.PI / 2f;
                Vector2 move = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
                plane.Move(move * Time.deltaTime * 2f);

                // Setting busy makes this branch run once. The plane slides to the exact point
                // over 0.75s while shrinking to 75%, and PlaneLanded runs when the scale tween
                // ends.
                if (plane.DistanceTo(dest) < 0.5f) {
                    busy = true;

                    cross.SetAlpha(0f, 0.3f);
                    cross.SetScale(0f, 0f, 0.3f);

                    plane.SetPosition(dest, 0.75f);
                    plane.SetScale(plane.scale.x * 0.75f, plane.scale.y * 0.75f, 0.75f, null, 0f, PlaneLanded);

                    if (_line != null) {
                        _line.enabled = false;
                    }       
                } else {
                    if (_line != null) {
                        if (_line.enabled == false) {
                            _line.enabled = true;
                        }
						_timeSinceLastPathSegment += Time.deltaTime;
                        if (_timeSinceLastPathSegment > TIME_BETWEEN_PATH_UPDATES) {
                            // Moves each point one slot older and drops the oldest. Points are
                            // written at z = -4.
                            for (int i = _path.Length - 1; i > 0; i--) {
                                _path[i] = _path[i - 1];
                                _line.SetPosition(i, new Vector3(_path[i].x, _path[i].y, -4f));
                            }
                            _path[0] = plane.position;
                            _line.SetPosition(0, plane.position);
                            _timeSinceLastPathSegment = 0f;

                            Material m = _line.material;
                            Vector2 o = m.mainTextureOffset;
                            // Scrolls the texture by the newest segment's length, e.g. a 0.1 unit
                            // step moves the offset by -0.1 in x.
                            Vector2 delta = _path[1] - _path[0];
                            m.mainTextureOffset = o - new Vector2(delta.magnitude, 0f);
                        }
                    }
                }
            } else {
                // The fade only applies if the source still plays the engine clip. At 0.07 per
                // second, the starting volume of 0.05 reaches zero in about 0.7s.
                if (_planeEngineSource != null) {
                    if (_planeEngineSource.clip == planeEngineSound) {
                        if (_planeEngineSource.volume > 0f) {
                            float v = _planeEngineSource.volume -= 0.07f * Time.deltaTime;
                            _planeEngineSource.volume = v > 0f ? v : 0f;
                        }
                    }
                }
            }
        }
    }

    private void PlaneLanded() {
        if (_onArriveAtDestination != null) {
            // Clearing the destination after the callback stops Update from handling this flight
            // again.
            _onArriveAtDestination(_planeDestination);
            _onArriveAtDestination = null;
            _planeDestination = null;
        }
    }

    public void FlyTo(MapDestination destination, Action<MapDestination> onComplete=null) {
        // Fills the trail with the start point so it grows from the plane rather than from the
        // last flight's points.
        StartTrail(plane.position);

        if (planeEngineSound != null) {
            // The source is kept so Update can fade it during landing.
            _planeEngineSource = PlaySound(planeEngineSound, ENGINE_SOUND_VOLUME, true);
        }

        _planeDestination = destination;
        _onArriveAtDestination = onComplete;
    }

	private void StartTrail(Vector2 startPoint) {
		for (int i = 0; i < _path.Length; i++) {
            _path[i] = new Vector2(startPoint.x, startPoint.y); 
		}
	}

    /// <summary>
    /// Each call restarts the pop-in: the cross is hidden and zero-scaled, then fades in and
    /// bounces to full size over 0.2s.
    /// </summary>
    public void SetCrossPosition(Vector2 position) {
        if (cross != null) {
            EvdavioWorldApp.audio.Poke();
            cross.alpha = 0f;
            cross.SetScale(0f, 0f);
            cross.SetAlpha(1f, 0.2f);
            cross.SetScale(1f, 1f, 0.2f, Ease.BounceIn);

            cross.position = position;
        }
    }

}
