// Stand-in for Unity's engine API (UnityEngine): Transform and RectTransform (2D: rotation about z). Draws nothing; prints what would be seen or heard.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Vector3 lp, le, ls = new Vector3(1, 1, 1);
		internal Transform up;
		internal List<Transform> kids = new List<Transform>();

		// x' = a x + c y + x0, y' = b x + d y + y0, z' = s z + z0
		internal struct Aff {
			public float a, b, c, d, x, y, s, z;
			public Aff Mul(Aff l) => new Aff {
				a = a * l.a + c * l.b, b = b * l.a + d * l.b, c = a * l.c + c * l.d, d = b * l.c + d * l.d,
				x = a * l.x + c * l.y + x, y = b * l.x + d * l.y + y, s = s * l.s, z = s * l.z + z };
			public Vector3 Apply(Vector3 v) => new Vector3(a * v.x + c * v.y + x, b * v.x + d * v.y + y, s * v.z + z);
			public Vector3 Inv(Vector3 v) {
				float det = a * d - b * c, dx = v.x - x, dy = v.y - y;
				return new Vector3((d * dx - c * dy) / det, (a * dy - b * dx) / det, s == 0 ? 0 : (v.z - z) / s);
			}
		}
		internal Aff M {
			get {
				float r = le.z * Mathf.Deg2Rad, co = Mathf.Cos(r), si = Mathf.Sin(r);
				var l = lpos;
				var m = new Aff { a = co * ls.x, b = si * ls.x, c = -si * ls.y, d = co * ls.y, x = l.x, y = l.y, s = ls.z, z = l.z };
				return up is null ? m : up.M.Mul(m);
			}
		}
		float worldZ => le.z + (up is null ? 0 : up.worldZ);

		internal virtual Vector3 lpos { get => lp; set => lp = value; }
		public Vector3 localPosition { get => lpos; set => lpos = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => le; set => le = value; }
		public Quaternion localRotation { get => Quaternion.Euler(le.x, le.y, le.z); set => le = value.e; }
		public Vector3 position {
			get { var m = M; return new Vector3(m.x, m.y, m.z); }
			set => lpos = up is null ? value : up.M.Inv(value);
		}
		public Vector3 eulerAngles {
			get => new Vector3(le.x, le.y, Mathf.Repeat(worldZ, 360));
			set => le = new Vector3(value.x, value.y, value.z - (up is null ? 0 : up.worldZ));
		}
		/// <summary>
		/// Multiplies the scales axis by axis up the parents, ignoring rotation. Unity derives
		/// lossyScale from the world matrix, so the two differ under a turned, unevenly scaled
		/// parent. For a parent turned 90° with scale (2, 1), a unit child gets x = 2 here but 1 in
		/// Unity.
		/// </summary>
		public Vector3 lossyScale {
			get { var s = ls; for (var t = up; t is not null; t = t.up) s = new Vector3(s.x * t.ls.x, s.y * t.ls.y, s.z * t.ls.z); return s; }
		}

		public Transform parent { get => up; set => SetParent(value, true); }
		public int childCount => kids.Count;
		public Transform GetChild(int i) => kids[i];
		/// <summary>
		/// Walks a copy of the child list, so reparenting during the loop does not change it. Unity
		/// walks the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
		public void SetAsLastSibling() { if (up is not null) { up.kids.Remove(this); up.kids.Add(this); } }

		public void SetParent(Transform p, bool worldPositionStays = true) {
			Vector3 wp = position, we = eulerAngles, ws = lossyScale;
			bool was = go.activeInHierarchy;
			up?.kids.Remove(this);
			up = p;
			if (p is not null) { p.kids.Add(this); go.scene = p.go.scene; }
			if (worldPositionStays) {
				position = wp;
				eulerAngles = we;
				if (p is not null) { var q = p.lossyScale; ls = new Vector3(q.x == 0 ? ws.x : ws.x / q.x, q.y == 0 ? ws.y : ws.y / q.y, q.z == 0 ? ws.z : ws.z / q.z); }
				else ls = ws;
			}
			go.Changed(was);
		}

		public Vector3 TransformPoint(Vector3 v) => M.Apply(v);
		public Vector3 InverseTransformPoint(Vector3 v) => M.Inv(v);
		// Moves along the object's own axes (rotation only, as Unity's Space.Self).
		public void Translate(float x, float y, float z) {
			float r = worldZ * Mathf.Deg2Rad, co = Mathf.Cos(r), si = Mathf.Sin(r);
			position += new Vector3(co * x - si * y, si * x + co * y, z);
		}
	}

	// localPosition follows from the anchors: the parent rect's anchor reference point plus anchoredPosition.
	public sealed class RectTransform : Transform {
		Vector2 amin = new Vector2(.5f, .5f), amax = new Vector2(.5f, .5f), ap, sd = new Vector2(100, 100), pv = new Vector2(.5f, .5f);

		public Vector2 anchorMin { get => amin; set => amin = value; }
		public Vector2 anchorMax { get => amax; set => amax = value; }
		public Vector2 anchoredPosition { get => ap; set => ap = value; }
		public Vector2 sizeDelta { get => sd; set => sd = value; }
		public Vector2 pivot { get => pv; set => pv = value; }
		public Vector2 offsetMin {
			get => new Vector2(ap.x - sd.x * pv.x, ap.y - sd.y * pv.y);
			set { var o = value - offsetMin; sd -= o; ap += new Vector2(o.x * (1 - pv.x), o.y * (1 - pv.y)); }
		}
		public Vector2 offsetMax {
			get => new Vector2(ap.x + sd.x * (1 - pv.x), ap.y + sd.y * (1 - pv.y));
			set { var o = value - offsetMax; sd += o; ap += new Vector2(o.x * pv.x, o.y * pv.y); }
		}

		Vector2 size {
			get {
				if (up is not RectTransform p) return sd;
				var r = p.rect;
				return new Vector2(r.width * (amax.x - amin.x) + sd.x, r.height * (amax.y - amin.y) + sd.y);
			}
		}
		Vector2 anchorRef {
			get {
				if (up is not RectTransform p) return default;
				var r = p.rect;
				return new Vector2(r.x + r.width * (amin.x + (amax.x - amin.x) * pv.x), r.y + r.height * (amin.y + (amax.y - amin.y) * pv.y));
			}
		}
		public Rect rect { get { var s = size; return new Rect(-pv.x * s.x, -pv.y * s.y, s.x, s.y); } }
		internal override Vector3 lpos {
			get { var a = anchorRef; return new Vector3(a.x + ap.x, a.y + ap.y, lp.z); }
			set { var a = anchorRef; ap = new Vector2(value.x - a.x, value.y - a.y); lp.z = value.z; }
		}

		// Takes the place of a plain Transform on the same GameObject.
		internal void Take(Transform t) {
			up = t.up;
			kids = t.kids;
			foreach (var k in kids) k.up = this;
			if (up is not null) up.kids[up.kids.IndexOf(t)] = this;
			le = t.le;
			ls = t.ls;
			lpos = t.lp;
		}
	}
}
