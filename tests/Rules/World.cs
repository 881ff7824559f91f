// Test helper: a fresh scene on the stand-in engine (app object, main camera, scene with an optional floor,
// an empty "ui" sub-scene), entities and UI objects on it, frames, the pointer, and near-equality.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Spine.Unity;
using Lantevan;
using Xunit;

static class World {
	public static readonly List<string> lines = new List<string>();   // what was printed

	public static Scene Make(params Vector2[] floor) => Make<Scene>(floor);

	public static T Make<T>(params Vector2[] floor) where T : Scene {
		Engine.Reset();
		lines.Clear();
		Engine.output = lines.Add;
		T s = null;
		Engine.RegisterScene("ui", () => new GameObject("ui").AddComponent<UI>());
		Engine.RegisterScene("test", () => {
			new GameObject("app").AddComponent<EvdavioWorldApp>();
			new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
			var g = new GameObject("scene");
			if (floor.Length > 0) g.AddComponent<EdgeCollider2D>().points = floor;
			s = g.AddComponent<T>();
		});
		Engine.Play("test");
		return s;
	}

	// An entity with a 1x1 box collider; characters (and spine: true) get a skeleton looping "idle".
	public static T Ent<T>(string name, float x = 0, float y = 0, bool spine = false, Transform parent = null) where T : Entity {
		var g = new GameObject(name);
		g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y);
		if (spine || typeof(Character).IsAssignableFrom(typeof(T))) {
			var a = g.AddComponent<SkeletonAnimation>();
			a.Initialize(new Spine.SkeletonData(name));
			a.state.SetAnimation(0, "idle", true);
		}
		g.AddComponent<BoxCollider2D>();
		return g.AddComponent<T>();
	}

	// A UI object of w x h; an inactive one (off) wakes its components when activated, after their fields are set.
	public static RectTransform Rect(string name, Transform parent = null, float w = 100, float h = 100, bool off = false) {
		var g = new GameObject(name);
		g.SetActive(!off);
		var r = g.AddComponent<RectTransform>();
		r.SetParent(parent, false);
		r.sizeDelta = new Vector2(w, h);
		return r;
	}

	public static void Run(float seconds) {
		for (int i = (int)System.Math.Round(seconds * 60); i > 0; i--) Engine.Frame();
	}

	// One frame with the pointer over a world point.
	public static void Pointer(Vector2 p, bool down) {
		Engine.SetPointer(Camera.main.WorldToScreenPoint(p), down);
		Engine.Frame();
	}

	public static void Near(Vector2 want, Vector2 got, float tol = .01f) =>
		Assert.True(Vector2.Distance(want, got) <= tol, $"expected {want}, got {got}");
}
