// Stand-in for Unity's engine API (UnityEngine): objects, GameObjects, components and the messages sent to them. Draws nothing; prints what would be seen or heard.
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;

namespace UnityEngine {
	public class Object {
		internal string n;
		internal bool dead;
		public string name {
			get => this is Component c ? c.go.n : n;
			set { if (this is Component c) c.go.n = value; else n = value; }
		}

		public static bool operator ==(Object a, Object b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => this == o as Object;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object o) { if (o is not null && !Engine.doomed.Contains(o)) Engine.doomed.Add(o); }
		/// <summary>
		/// For a child object this stub marks its root as kept; Unity takes only root GameObjects,
		/// or components on them, and otherwise just warns.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) {
			var g = o is Component c ? c.go : (GameObject)o;
			while (g.tf.up is not null) g = g.tf.up.go;
			g.keep = true;
			g.scene = new SceneManagement.Scene("DontDestroyOnLoad");
		}

		public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object {
			var r = new List<T>();
			foreach (var o in Engine.all)
				if (o is T t && !o.dead && (o as GameObject ?? ((Component)o).go).activeInHierarchy) r.Add(t);
			return r.ToArray();
		}

		// A copy: of a GameObject (or a component's GameObject) with all its components and children, under
		// the parent keeping its local place; of anything else, a field-by-field copy.
		public static T Instantiate<T>(T o) where T : Object => Instantiate(o, (o as GameObject ?? (o as Component)?.go)?.tf.up);
		public static T Instantiate<T>(T o, Transform parent) where T : Object {
			if (o is GameObject || o is Component) {
				var map = new Dictionary<Object, Object>();
				var g = o as GameObject ?? ((Component)(Object)o).go;
				var copy = Copy(g, map);
				copy.n = g.n + "(Clone)";
				copy.tf.SetParent(parent, false);
				foreach (var c in map.Values) Remap(c, map);
				Engine.all.AddRange(map.Values);
				foreach (var c in map.Values) if (c is Component k) k.Cloned();
				if (!Engine.loading && copy.activeInHierarchy) copy.Wake();
				return (T)map[o];
			}
			var x = (Object)o.MemberwiseClone();
			x.n = o.n + "(Clone)";
			return (T)x;
		}

		static GameObject Copy(GameObject g, Dictionary<Object, Object> map) {
			var c = (GameObject)g.MemberwiseClone();
			map[g] = c;
			c.keep = false;
			c.scene = SceneManagement.SceneManager.current;
			c.comps = new List<Component>();
			foreach (var k in g.comps) {
				var x = (Component)Activator.CreateInstance(k.GetType(), true);
				CopyFields(k, x);
				map[k] = x;
				c.comps.Add(x);
				if (x is MonoBehaviour m) m.awoken = m.started = false;
			}
			c.tf = (Transform)map[g.tf];
			c.tf.kids = new List<Transform>();
			c.tf.up = null;
			foreach (var k in g.tf.kids) {
				var kc = Copy(k.go, map);
				kc.tf.up = c.tf;
				c.tf.kids.Add(kc.tf);
			}
			return c;
		}

		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly MethodInfo shallow = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// What Unity copies: every field of an engine component; of a game component, the public and
		// [SerializeField] ones, with arrays, lists and [Serializable] objects copied one level deep.
		// Delegates (events) are not copied.
		static void CopyFields(Object from, Object to) {
			for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(All)) {
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || t.Assembly != typeof(Object).Assembly && (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
					var v = f.GetValue(from);
					var vt = v?.GetType();
					if (v is Array a) v = a.Clone();
					else if (v is System.Collections.IList && vt.IsGenericType) v = Activator.CreateInstance(vt, v);
					else if (v != null && v is not Object && vt.IsClass && vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly) v = shallow.Invoke(v, null);
					f.SetValue(to, v);
				}
		}

		// Points the copy's references to copied objects at their copies.
		static void Remap(Object o, Dictionary<Object, Object> map) {
			for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(All)) {
					if (f.GetValue(o) is Object[] a)
						for (int i = 0; i < a.Length; i++) { if (a[i] is not null && map.TryGetValue(a[i], out var y)) a[i] = y; }
					else if (f.GetValue(o) is Object v && map.TryGetValue(v, out var w)) f.SetValue(o, w);
				}
		}
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.tf;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		internal virtual void Step(float dt) { }   // engine work each frame, after Update
		internal virtual void Cloned() { }         // after Instantiate copied this component
	}

	public class Behaviour : Component {
		bool on = true;
		public bool enabled {
			get => on;
			set {
				if (on == value) return;
				on = value;
				if (this is MonoBehaviour m && m.awoken && go.activeInHierarchy) m.Send(value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => on && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		static Dictionary<(Type, string), MethodInfo> msgs = new Dictionary<(Type, string), MethodInfo>();

		// Calls the most derived parameterless declaration of a message, if there is one.
		internal void Send(string m) {
			var t = GetType();
			if (!msgs.TryGetValue((t, m), out var mi)) {
				for (var c = t; mi == null && c != typeof(MonoBehaviour); c = c.BaseType)
					mi = c.GetMethod(m, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				msgs[(t, m)] = mi;
			}
			if (mi != null) Engine.Invoke(mi, this, null);
		}

		internal void Awaken() {
			if (awoken) return;
			awoken = true;
			Send("Awake");
			if (enabled && go.activeInHierarchy && !dead) Send("OnEnable");
		}
	}

	public class ScriptableObject : Object {
		/// <summary>
		/// No Awake or OnEnable is sent here; Unity calls both when it creates a ScriptableObject.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	public sealed class GameObject : Object {
		internal List<Component> comps = new List<Component>();
		internal Transform tf;
		internal bool self = true, keep;
		/// <summary>
		/// Any string is accepted as a tag in this stub; Unity throws for a tag that is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		public SceneManagement.Scene scene { get; internal set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			n = name;
			scene = SceneManagement.SceneManager.current;
			Engine.all.Add(this);
			tf = new Transform { go = this };
			comps.Add(tf);
			Engine.all.Add(tf);
		}

		public Transform transform => tf;
		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (tf.up is null || tf.up.go.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }

		public void SetActive(bool v) {
			if (self == v) return;
			bool was = activeInHierarchy;
			self = v;
			Changed(was);
		}

		// After this object's activeInHierarchy may have changed from was.
		internal void Changed(bool was) {
			if (was == activeInHierarchy) return;
			if (!was) { if (!Engine.loading) Wake(); }
			else foreach (var m in Tree<MonoBehaviour>(false)) if (m.awoken && m.enabled) m.Send("OnDisable");
		}

		// Awake (or OnEnable, if awake already) for the behaviours of this object and its active children.
		internal void Wake() {
			foreach (var m in Tree<MonoBehaviour>(false))
				if (!m.awoken) m.Awaken();
				else if (m.enabled) m.Send("OnEnable");
		}

		internal List<T> Tree<T>(bool all) {
			var r = new List<T>();
			foreach (var c in comps.ToArray()) if (c is T t) r.Add(t);
			foreach (var k in tf.kids.ToArray()) if (all || k.go.self) r.AddRange(k.go.Tree<T>(all));
			return r;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t) => AddComponent(t, t);
		// A requirement that the component being added (top) meets itself is not added again.
		Component AddComponent(Type t, Type top) {
			foreach (RequireComponent a in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var r in new[] { a.m_Type0, a.m_Type1 })
					if (r != null && !r.IsAssignableFrom(top) && GetComponent(r) == null) AddComponent(r, top);
			if (t == typeof(RectTransform)) {
				if (tf is RectTransform rt) return rt;
				var n = new RectTransform { go = this };
				n.Take(tf);
				comps[comps.IndexOf(tf)] = n;
				Engine.all[Engine.all.IndexOf(tf)] = n;
				tf.dead = true;
				tf = n;
				return n;
			}
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			comps.Add(c);
			Engine.all.Add(c);
			if (c is MonoBehaviour m && !Engine.loading && activeInHierarchy) m.Awaken();
			return c;
		}

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public Component GetComponent(Type t) { foreach (var c in comps) if (t.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { var r = new List<T>(); foreach (var c in comps) if (c is T t) r.Add(t); return r.ToArray(); }
		public T GetComponentInParent<T>() {
			for (var g = this; g is not null; g = g.tf.up?.go) { var c = g.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public T[] GetComponentsInChildren<T>() => Tree<T>(false).ToArray();

		// Active objects only.
		public static GameObject Find(string name) {
			// Only whole names are compared here; Unity's Find also reads a name containing '/' as
			// a path down the hierarchy.
			foreach (var o in Engine.all) if (o is GameObject g && g.n == name && g.activeInHierarchy) return g;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			var r = new List<GameObject>();
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			foreach (var o in Engine.all) if (o is GameObject g && g.tag == tag && g.activeInHierarchy) r.Add(g);
			return r.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		/// <summary>
		/// Two types at most here; Unity's RequireComponent also takes a third, kept in m_Type2.
		/// </summary>
		public Type m_Type0, m_Type1;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t, Type u) { m_Type0 = t; m_Type1 = u; }
	}
	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	/// <summary>
	/// Only a parameterless form here; Unity's TextAreaAttribute also takes minimum and maximum
	/// line counts.
	/// </summary>
	public sealed class TextAreaAttribute : PropertyAttribute { }
}
