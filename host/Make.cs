// The scene set-up's building blocks: blank placeholder art (sprites with a size, clips with a length,
// skeletons in which each animation plays for a second), entities, UI objects, and Fill, which gives a
// component's public (serialized) fields placeholders of their types named after the fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using Lantevan;
using Object = UnityEngine.Object;

static class Make {
	public const float Floor = -2;
	public static readonly Dictionary<string, string> stories = new Dictionary<string, string>();   // "scene/field" -> text
	public static readonly (string, float, float)[] CarSeats = { ("daddy", .15f, 0), ("mummy", 1.72f, .36f), ("evdavio", -1.59f, .54f), ("george", -1.09f, .81f) };
	public static readonly (string, float, float)[] PlaneSeats = { ("daddy", -1.5f, .5f), ("mummy", -.5f, .5f), ("evdavio", .5f, .5f), ("george", 1.5f, .5f) };
	static readonly Assembly game = typeof(SceneBase).Assembly;
	static readonly string[] slots = { "body", "headwear", "on body", "holding back arm", "front foot", "back foot" };
	static string scene;
	static Dictionary<string, GameObject> named;   // the objects made for the scene being built, by name
	static float nextX;

	public static Type T(string name) => game.GetType(name) ?? game.GetType("Lantevan." + name);
	public static void Set(object o, string field, object v) => o.GetType().GetField(field).SetValue(o, v);
	public static UnityAction Call(object o, string method) => (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), o, method);
	public static GameObject Get(string name) => named[name];
	// Fill finds g under this name too (the field that points at it).
	public static void Alias(string name, GameObject g) => named[name] = g;

	public static void Register(string name, Action build) => StandIn.Engine.RegisterScene(name, () => {
		scene = name;
		named = new Dictionary<string, GameObject>();
		nextX = -9;
		build();
	});

	public static GameObject Obj(string name, float x = 0, float y = 0, Transform parent = null) {
		var g = new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y);
		return named[name] = g;
	}

	public static Sprite Spr(string name, float w = 1, float h = 1, float pivotY = .5f) {
		var t = new Texture2D((int)(w * 100), (int)(h * 100)) { name = name };
		var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(.5f, pivotY));
		s.name = name;
		return s;
	}

	// A sprite of w x h units standing on the object's position (centred on it with pivotY .5).
	public static SpriteRenderer Art(GameObject g, float w, float h, float pivotY = 0) {
		var r = g.AddComponent<SpriteRenderer>();
		r.sprite = Spr(g.name, w, h, pivotY);
		return r;
	}

	public static AudioClip Clip(string name, float seconds = 1) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

	// Every animation name plays for a second; "idle" loops from the start (the entity's default).
	public static SkeletonAnimation Skel(GameObject g, float w = 1, float h = 2) {
		var d = new Spine.SkeletonData(g.name);
		foreach (var s in slots) d.AddSlot(s);
		d.AddBone("front foot");
		d.AddBone("back foot");
		var a = g.AddComponent<SkeletonAnimation>();
		a.Initialize(d);
		a.state.SetAnimation(0, "idle", true);
		g.GetComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(0, h / 2), new Vector3(w, h));
		return a;
	}

	static bool Creature(Type t) => typeof(Character).IsAssignableFrom(t) || Array.IndexOf(new[] { "Bird", "Butterfly", "Monkey", "Penguin", "Spider" }, t.Name) >= 0;

	// An entity with a box collider of w x h standing on its position, a placeholder skeleton (characters and
	// creatures) or sprite (props), and clips for its sounds.
	public static Entity Ent(Type t, string name, float x, float y = Floor, float w = 1, float h = 2, Transform parent = null, bool? spine = null) {
		var g = Obj(name, x, y, parent);
		if (spine ?? Creature(t)) Skel(g, w, h); else Art(g, w, h);
		var b = g.AddComponent<BoxCollider2D>();
		b.size = new Vector2(w, h);
		b.offset = new Vector2(0, h / 2);
		var e = (Entity)g.AddComponent(t);
		foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.FieldType == typeof(AudioClip) && f.GetValue(e) == null) f.SetValue(e, Clip(f.Name));
		return e;
	}
	public static T Ent<T>(string name, float x, float y = Floor, float w = 1, float h = 2, Transform parent = null, bool? spine = null) where T : Entity =>
		(T)Ent(typeof(T), name, x, y, w, h, parent, spine);

	public static T Tappable<T>(T e, float range) where T : Entity {
		e.activatable = true;
		e.activateRange = range;
		return e;
	}

	// A character (with a seat belt) on the floor under gravity, or placed under parent without it; under an entity it rides
	// (a Vehicle records the seats). The grown-ups stand taller than the children, Daddy tallest.
	public static Character Chr(string name, float x, float y = Floor, Transform parent = null) {
		var c = Ent<Character>(name, x, y, h: name == "daddy" ? 3 : name == "mummy" ? 2.6f : 2, parent: parent);
		c.seatbelt = Item("seatbelt", "on body");
		c.gravity = c.collides = c.shadow.enabled = parent == null;
		var v = parent != null ? parent.GetComponent<Entity>() : null;
		if (v != null && v.GetComponent<Vehicle>() == null) v.gameObject.AddComponent<Vehicle>().passengers = new List<PassengerInfo>();
		return c;
	}
	public static void Chars(float x, float dx, params string[] names) {
		foreach (var n in names) { Chr(n, x); x += dx; }
	}
	public static void Ride(Entity v, (string, float, float)[] seats) {
		foreach (var (n, x, y) in seats) Chr(n, x, y, v.transform);
	}

	// A plane or car: a prop whose legacy Animation holds the clips the scene plays (the first is the default);
	// a clip with an event ends by calling Broadcast(event) on the entity.
	public static Entity Plane(string name, float x, float y, params (string, float, string)[] clips) {
		var e = Ent<Entity>(name, x, y, 5, 2);
		Clips(e.gameObject, clips);
		return e;
	}
	public static void Clips(GameObject g, params (string, float, string)[] clips) {
		var a = g.AddComponent<Animation>();
		foreach (var (n, length, ev) in clips) {
			var c = new AnimationClip { name = n, length = length };
			if (ev != null) c.AddEvent(new AnimationEvent { time = length, functionName = "Broadcast", stringParameter = ev });
			a.AddClip(c, n);
			if (a.clip == null) a.clip = c;
		}
	}

	public static void Perch(string name, float x, float y, Transform parent = null) => Obj(name, x, y, parent).tag = "Perch";

	// Its field name as text (or the STORIES line for it), and a narration of 3 s.
	public static StoryData Story(string field) {
		stories.TryGetValue(scene + "/" + field, out var text);
		var s = StoryData.Create(text ?? field, Clip(field, 3));
		s.name = field;
		return s;
	}

	public static WearableItemData Item(string name, string slot) {
		var i = WearableItemData.Create(Spr(name), slot);
		i.name = name;
		return i;
	}

	public static OutfitData Outfit(string name) {
		var o = ScriptableObject.CreateInstance<OutfitData>();
		o.name = name;
		o.icon = Spr(name);
		o.items = new[] { Item(name, "body") };
		return o;
	}

	// Fills o's public fields left empty (null, or an empty list) as a scene file would: with the object made
	// for this scene under the field's name, else a placeholder of its type named after it; mainCharacter is
	// Evdavio. Values and strings stay as declared; nested serializable classes are filled in turn.
	public static void Fill(object o, params string[] skip) {
		for (var t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				if (Array.IndexOf(skip, f.Name) >= 0 || f.FieldType.IsValueType || f.FieldType == typeof(string) || f.IsDefined(typeof(HideInInspector)) || f.IsNotSerialized) continue;
				var v = f.GetValue(o);
				if (v == null || v is IList l && l.Count == 0) {
					if ((v = Value(f.FieldType, f.Name)) != null) f.SetValue(o, v);
				} else if (Serial(f.FieldType)) Fill(v);
			}
	}

	static bool Serial(Type t) => t.Assembly == game && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

	static bool Event(Type t) {
		for (; t != null; t = t.BaseType)
			if (t == typeof(UnityEvent) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UnityEvent<>)) return true;
		return false;
	}

	// Lists and arrays get three.
	static object Value(Type t, string field) {
		bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		if (!t.IsArray && !list) return One(t, field);
		var et = list ? t.GetGenericArguments()[0] : t.GetElementType();
		var r = list ? (IList)Activator.CreateInstance(t) : Array.CreateInstance(et, 3);
		for (int i = 0; i < 3; i++) {
			var x = One(et, field + " (" + i + ")");
			if (x == null) return null;
			if (list) r.Add(x); else r[i] = x;
		}
		return r;
	}

	static object One(Type t, string field) {
		var n = field == "mainCharacter" ? "evdavio" : field.TrimStart('_');
		if (named.TryGetValue(n, out var g)) {
			if (t == typeof(GameObject)) return g;
			if (typeof(Component).IsAssignableFrom(t)) return g.GetComponent(t);
		}
		if (field == "mainCharacter") return null;
		if (typeof(Entity).IsAssignableFrom(t)) return Ent(t, n, nextX += 3);
		if (t == typeof(GameObject)) return Obj(n, nextX += 3, Floor);
		if (t == typeof(Transform)) return Obj(n, nextX += 3, Floor).transform;
		if (t == typeof(StoryData)) return Story(field);
		if (t == typeof(AudioClip)) return Clip(n);
		if (t == typeof(Sprite)) return Spr(n);
		if (t == typeof(Texture2D)) return new Texture2D(400, 200) { name = n };
		if (t == typeof(WearableItemData)) return Item(n, "body");
		if (t == typeof(OutfitData)) return Outfit(n);
		if (!Serial(t) && !Event(t)) return null;
		var x = Activator.CreateInstance(t);
		Fill(x);
		return x;
	}

	// UI: an object under parent, anchored at (ax, ay) of its rect, at (x, y) pixels from there, w x h.
	public static RectTransform Box(string name, Transform parent, float ax, float ay, float x, float y, float w, float h) {
		var r = Obj(name).AddComponent<RectTransform>();
		if (parent != null) r.SetParent(parent, false);
		r.anchorMin = r.anchorMax = new Vector2(ax, ay);
		r.anchoredPosition = new Vector2(x, y);
		r.sizeDelta = new Vector2(w, h);
		return r;
	}
	public static Image Img(string name, Transform parent, float ax, float ay, float x, float y, float w, float h) {
		var i = Box(name, parent, ax, ay, x, y, w, h).gameObject.AddComponent<Image>();
		i.sprite = Spr(name);
		return i;
	}
	public static Button Btn(Image i, UnityAction onClick) {
		var b = i.gameObject.AddComponent<Button>();
		b.targetGraphic = i;
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}
	public static RectTransform Overlay(string name) {
		var r = Box(name, null, .5f, .5f, 0, 0, 0, 0);
		r.gameObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		return r;
	}

	// The app object every scene holds: EvdavioWorldApp (tap sound, common clips) beside a GoogleAnalyticsV4.
	public static void App() {
		var g = Obj("App");
		Fill(g.AddComponent<EvdavioWorldApp>());
		g.AddComponent<GoogleAnalyticsV4>();
	}

	public static void Cam() {
		var g = Obj("Main Camera");
		g.tag = "MainCamera";
		g.transform.position = new Vector3(0, 0, -100);
		g.AddComponent<Camera>().orthographic = true;
	}

	// A story scene: the app, the camera, a background of 120 x 24 units, the objects its code finds by name or
	// tag (table), then the scene object with its floor and its component, whose empty fields Fill completes.
	public static void World(string name, string type, Action table, Action<Component> after = null, params string[] skip) => Register(name, () => {
		App();
		Cam();
		var bg = Obj("Background", 10, 4);
		bg.tag = "Background";
		Art(bg, 120, 24, .5f);
		table();
		var g = Obj(type);
		g.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-100, Floor), new Vector2(100, Floor) };
		var s = g.AddComponent(T(type));
		Fill(s, skip);
		after?.Invoke(s);
	});
}
