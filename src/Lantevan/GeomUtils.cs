using UnityEngine;

namespace Lantevan {
	public static class GeomUtils {
		/// <summary>
		/// The point of segment a-b nearest to point; a itself when a and b coincide.
		/// </summary>
		public static Vector2 GetClosestPointOnLineToPoint(Vector2 point, Vector2 a, Vector2 b) {
			Vector2 ab = b - a;
			float lenSq = ab.sqrMagnitude;
			float t = lenSq > 0 ? Vector2.Dot(point - a, ab) / lenSq : 0;
			return a + ab * (t < 0 ? 0 : t > 1 ? 1 : t);
		}

		/// <summary>
		/// Whether segments p1-p2 and p3-p4 cross (ends included); result is where. Parallel
		/// segments never cross.
		/// </summary>
		public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 result) {
			Vector2 r = p2 - p1;
			Vector2 s = p4 - p3;
			float d = r.x * s.y - r.y * s.x;
			result = Vector2.zero;
			if (d == 0) {
				return false;
			}
			Vector2 q = p3 - p1;
			float t = (q.x * s.y - q.y * s.x) / d;
			float u = (q.x * r.y - q.y * r.x) / d;
			if (t < 0 || t > 1 || u < 0 || u > 1) {
				return false;
			}
			result = p1 + r * t;
			return true;
		}
	}
}
