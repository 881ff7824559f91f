// Stand-in for Unity's engine API (UnityEngine): 2D colliders (point tests), rigidbodies (gravity) and Physics2D queries. Draws nothing; prints what would be seen or heard.
using StandIn;

namespace UnityEngine {
	public class Collider2D : Behaviour {
		public Vector2 offset;
		public virtual bool OverlapPoint(Vector2 p) => false;
		internal virtual Vector2[] Corners => new[] { offset };
		public Bounds bounds {
			get {
				Vector2 lo = new Vector2(float.MaxValue, float.MaxValue), hi = -lo;
				foreach (var c in Corners) {
					Vector2 w = transform.TransformPoint(c);
					lo = new Vector2(Mathf.Min(lo.x, w.x), Mathf.Min(lo.y, w.y));
					hi = new Vector2(Mathf.Max(hi.x, w.x), Mathf.Max(hi.y, w.y));
				}
				return new Bounds(new Vector3((lo.x + hi.x) / 2, (lo.y + hi.y) / 2, transform.position.z), hi - lo);
			}
		}
	}

	// A box of size around offset, turned and scaled with the transform.
	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		public override bool OverlapPoint(Vector2 p) {
			Vector2 l = transform.InverseTransformPoint(p);
			return Mathf.Abs(l.x - offset.x) <= size.x / 2 && Mathf.Abs(l.y - offset.y) <= size.y / 2;
		}
		internal override Vector2[] Corners {
			get { var h = size / 2; return new[] { offset - h, offset + h, offset + new Vector2(h.x, -h.y), offset + new Vector2(-h.x, h.y) }; }
		}
	}

	// A line: it holds no area, so no point is inside it.
	public class EdgeCollider2D : Collider2D {
		public Vector2[] points = { new Vector2(-.5f, 0), new Vector2(.5f, 0) };
		public int pointCount => points.Length;
		internal override Vector2[] Corners { get { var r = (Vector2[])points.Clone(); for (int i = 0; i < r.Length; i++) r[i] += offset; return r; } }
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity, gravityScale = 1;
		// A push over one 50 Hz physics step, with unit inertia; angular velocity is in degrees per second.
		public void AddTorque(float torque) => angularVelocity += torque * Mathf.Rad2Deg * .02f;
		internal override void Step(float dt) {
			velocity.y -= 9.81f * gravityScale * dt;
			transform.position += (Vector3)(velocity * dt);
			var e = transform.eulerAngles;
			transform.eulerAngles = new Vector3(e.x, e.y, e.z + angularVelocity * dt);
		}
	}

	public static class Physics2D {
		// Enabled colliders on active objects that hold the point, up to the size of results.
		public static int OverlapPointNonAlloc(Vector2 p, Collider2D[] results) {
			int n = 0;
			foreach (var o in Engine.all)
				if (n < results.Length && o is Collider2D c && !c.dead && c.enabled && c.gameObject.activeInHierarchy && c.OverlapPoint(p)) results[n++] = c;
			return n;
		}
	}
}
