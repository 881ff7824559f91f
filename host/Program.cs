// The example host: does Unity's player part for the game on the stand-in engine. It registers a loader for
// each scene (Scenes.cs), starts at "splash" or at the scene named by the first argument, and runs frames of
// 1/60 s as the commands on standard input ask: wait SECONDS, tap NAME | tap X Y, drag NAME X Y, click NAME,
// look, quit. Settings: ADVERTS_MANIFEST_URL, STORIES (a file of "scene/field: text" lines).
using System;
using System.Globalization;
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Lantevan;
using Object = UnityEngine.Object;

static class Program {
	static void Main(string[] args) {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		var stories = Environment.GetEnvironmentVariable("STORIES");
		if (!string.IsNullOrEmpty(stories))
			foreach (var l in File.ReadAllLines(stories)) {
				int i = l.IndexOf(':');
				if (i > 0) Make.stories[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
			}
		Scenes.Register();
		Do(() => Engine.Play(args.Length > 0 ? args[0] : "splash"));
		for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";) Do(() => Command(line.Trim()));
	}

	static void Do(Action a) {
		try { a(); } catch (Exception e) { Engine.Print("Exception: " + e); }
	}

	internal static void Command(string line) {
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return;
		var rest = line.Substring(w[0].Length).Trim();
		switch (w[0]) {
			case "wait":
				for (int i = (int)System.Math.Round(float.Parse(w[1]) * 60); i > 0; i--) Frame();
				break;
			case "tap": {
				var p = w.Length == 3 && float.TryParse(w[1], out var x) && float.TryParse(w[2], out var y) ? new Vector2(x, y) : Where(rest);
				if (OffScreen(line, p)) break;
				Pointer(p, true);
				Pointer(p, false);
				break;
			}
			case "drag": {
				var a = Where(string.Join(" ", w, 1, w.Length - 3));
				var b = new Vector2(float.Parse(w[w.Length - 2]), float.Parse(w[w.Length - 1]));
				if (OffScreen(line, a, b)) break;
				for (int i = 0; i <= 30; i++) Pointer(Vector2.Lerp(a, b, i / 30f), true);
				Pointer(b, false);
				break;
			}
			case "click": Click(rest); break;
			case "look": Look(); break;
			default: Engine.Print("[host] unknown command: " + line); break;
		}
	}

	// A finger is on the screen only: a command at a world point outside the main camera's view does nothing.
	static bool OffScreen(string line, params Vector2[] world) {
		foreach (var p in world)
			if (!OnScreen(p)) {
				Engine.Print("[host] off screen: " + line);
				return true;
			}
		return false;
	}

	static Vector2 Screen(Vector2 world) => Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(world) : world;

	static bool OnScreen(Vector2 world) {
		var s = Screen(world);
		return s.x >= 0 && s.y >= 0 && s.x <= Engine.screenWidth && s.y <= Engine.screenHeight;
	}

	// A point of the named object's collider on screen where it is the entity on top (its centre first, then
	// a grid over it), as a finger taps the part that shows; else its centre or position; a UI object's under it.
	static Vector2 Where(string name) {
		var g = GameObject.Find(name);
		if (g == null) throw new ArgumentException("no active object named " + name);
		return Where(g);
	}

	internal static Vector2 Where(GameObject g) {
		var c = g.GetComponent<Collider2D>();
		if (g.transform is RectTransform && Camera.main != null) return Camera.main.ScreenToWorldPoint(g.transform.position);   // on screen
		if (c == null) return g.transform.position;
		var b = c.bounds;
		var hits = new Collider2D[30];
		for (int i = -1; i < 25; i++) {
			var p = i < 0 ? (Vector2)b.center : new Vector2(b.min.x + b.size.x * (i % 5 * 2 + 1) / 10, b.min.y + b.size.y * (i / 5 * 2 + 1) / 10);
			Entity top = null;
			for (int k = 0, n = Physics2D.OverlapPointNonAlloc(p, hits); k < n; k++) {
				var e = hits[k].GetComponent<Entity>();
				if (e != null && (top == null || top.depth < e.depth)) top = e;
			}
			if (top != null && top.gameObject == g && OnScreen(p)) return p;
		}
		return b.center;
	}

	// One frame with the pointer down (or up) over a world point, through the main camera.
	static void Pointer(Vector2 world, bool down) {
		Engine.SetPointer(Screen(world), down);
		Frame();
	}

	static GameObject _fade;

	// One frame; a fade the camera starts (its overlay appearing) is printed, as it would be seen.
	static void Frame() {
		Engine.Frame();
		var f = GameObject.Find("FadeOverlay");
		if (f != null && f != _fade) Engine.Print("[fade] " + (f.GetComponent<Image>().color.a < 0.5f ? "out" : "in"));
		_fade = f;
	}

	// Clicks come from the EventSystem, and none while it is off (or missing).
	static void Click(string name) {
		var es = Object.FindObjectOfType<EventSystem>();
		if (es == null || !es.enabled) {
			Engine.Print("[host] input off: click " + name);
			return;
		}
		var g = GameObject.Find(name);
		var b = g != null ? g.GetComponent<Button>() : null;
		var t = g != null ? g.GetComponent<Toggle>() : null;
		if (b != null) b.onClick.Invoke();
		else if (t != null) t.OnPointerClick(new PointerEventData());
		else throw new ArgumentException("no active button or toggle named " + name);
	}

	static string V(Vector2 v) => "(" + v.x.ToString("0.00") + ", " + v.y.ToString("0.00") + ")";

	// The scene, the camera, the story box, each active entity (name, position, animation, busy) and the buttons.
	static void Look() {
		Engine.Print("[look] scene " + SceneManager.GetActiveScene().name);
		var cam = Camera.main;
		if (cam != null) Engine.Print("[look] camera " + V(cam.transform.position) + " size " + cam.orthographicSize.ToString("0.00"));
		var ui = Object.FindObjectOfType<UI>();
		if (ui != null && ui.storyView != null) {
			var text = GameObject.Find("StoryText")?.GetComponent<Text>();
			bool shown = ui.storyView.GetComponent<RectTransform>().anchoredPosition.y < 0;
			Engine.Print("[look] story " + (shown ? "" : "(hidden) ") + (text != null ? text.text.Replace('\n', ' ') : ""));
		}
		foreach (var e in Object.FindObjectsOfType<Entity>())
			Engine.Print("[look] " + e.name + " " + V(e.worldPosition) + " " + (e.currentAnimation ?? "-") + (e.busy ? " busy" : ""));
		// Each button on screen: its centre in screen pixels, its size as scaled, and "clear" when its image is transparent.
		foreach (var b in Object.FindObjectsOfType<Selectable>()) {
			var r = (RectTransform)b.transform;
			var s = r.rect;
			var c = (Vector2)r.TransformPoint(new Vector2(s.x + s.width / 2, s.y + s.height / 2));
			if (c.x > 0 && c.y > 0 && c.x < Engine.screenWidth && c.y < Engine.screenHeight && RectTransformUtility.RectangleContainsScreenPoint(r, c))
				Engine.Print("[look] button " + b.name + " " + V(c) + " " + V(new Vector2(s.width * r.lossyScale.x, s.height * r.lossyScale.y)) + (b.image != null && b.image.color.a == 0 ? " clear" : ""));
		}
	}
}
