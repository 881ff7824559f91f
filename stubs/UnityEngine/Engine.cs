// Stand-in for Unity's engine API (UnityEngine): the engine loop the host drives (StandIn.Engine): frames, scene loads, the object registry. Draws nothing; prints what would be seen or heard.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn {
	public static class Engine {
		public static Action<string> output = Console.WriteLine;
		public static void Print(string line) => output(line);
		public static int screenWidth = 1024, screenHeight = 768;

		static Dictionary<string, Action> loaders = new Dictionary<string, Action>();
		internal static List<Object> all = new List<Object>(), doomed = new List<Object>();   // all: GameObjects and components, in creation order
		internal static List<(string, LoadSceneMode)> pending = new List<(string, LoadSceneMode)>();
		internal static UnityEngine.SceneManagement.Scene? building;
		internal static int awakening;
		internal static bool pointer;
		internal static Vector2 pointerPos;

		public static bool loading => building != null;
		public static void RegisterScene(string name, Action build) => loaders[name] = build;
		public static void SetPointer(Vector2 screenPos, bool down) { pointerPos = screenPos; pointer = down; }
		public static void Play(string name) { Load(name, LoadSceneMode.Single); Sweep(); }

		/// <summary>
		/// No FixedUpdate, OnGUI or coroutine step is run in a frame here, unlike Unity's player
		/// loop.
		/// </summary>
		public static void Frame(float dt = 1f / 60f) {
			Time.Advance(dt);
			Input.Advance();
			var snap = all.ToArray();
			foreach (var o in snap)
				if (o is MonoBehaviour m && m.awoken && !m.started && !m.dead && m.isActiveAndEnabled) { m.started = true; m.Send("Start"); }
			foreach (var o in snap) if (o is MonoBehaviour m && m.started && !m.dead && m.isActiveAndEnabled) m.Send("Update");
			foreach (var o in all.ToArray())
				if (o is Component c && !c.dead && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled)) c.Step(Time.deltaTime);
			foreach (var o in snap) if (o is MonoBehaviour m && m.started && !m.dead && m.isActiveAndEnabled) m.Send("LateUpdate");
			Sweep();
		}

		// Deferred destroys, then pending scene loads (whose Awakes may destroy more).
		static void Sweep() {
			while (doomed.Count > 0 || pending.Count > 0) {
				while (doomed.Count > 0) {
					var d = doomed.ToArray();
					doomed.Clear();
					foreach (var o in d) Kill(o);
					all.RemoveAll(o => o.dead);
				}
				if (pending.Count > 0) {
					var (n, m) = pending[0];
					pending.RemoveAt(0);
					Load(n, m);
				}
			}
		}

		/// <summary>
		/// Destroying a Transform alone does nothing in this stub; Unity refuses it and logs an
		/// error.
		/// </summary>
		internal static void Kill(Object o) {
			if (o.dead) return;
			if (o is GameObject g) {
				foreach (var k in g.tf.kids.ToArray()) Kill(k.gameObject);
				bool act = g.activeInHierarchy;
				foreach (var c in g.comps.ToArray()) Drop(c, act);
				g.tf.up?.kids.Remove(g.tf);
			} else if (o is Transform) return;
			else if (o is Component c) {
				c.gameObject.comps.Remove(c);
				Drop(c, c.gameObject.activeInHierarchy);
			}
			o.dead = true;
		}

		static void Drop(Component c, bool act) {
			if (c is MonoBehaviour m && m.awoken) {
				if (act && m.enabled) m.Send("OnDisable");
				m.Send("OnDestroy");
			}
			c.dead = true;
		}

		internal static void Load(string name, LoadSceneMode mode) {
			if (!loaders.TryGetValue(name, out var build)) { Print("[scene] no scene " + name); return; }
			Print($"[scene] load {name} ({mode})");
			var s = new UnityEngine.SceneManagement.Scene(name);
			if (mode == LoadSceneMode.Single) {
				foreach (var o in all.ToArray()) if (o is GameObject g && !g.dead && g.tf.up is null && !g.keep) Kill(g);
				all.RemoveAll(o => o.dead);
				SceneManager.active = s;
				Time.timeSinceLevelLoad = 0;
			}
			int from = all.Count;
			var was = building;
			building = s;
			try { build(); } finally { building = was; }
			var made = all.GetRange(from, all.Count - from);
			awakening++;
			foreach (var o in made) if (o is MonoBehaviour m && !m.dead && m.gameObject.activeInHierarchy) m.Awaken();
			awakening--;
			SceneManager.Loaded(s, mode);
		}

		internal static void Invoke(MethodInfo mi, object target, object[] args) {
			try { mi.Invoke(target, args); } catch (TargetInvocationException e) { Fail(e.InnerException); }
		}

		// An exception from game code: printed, reported to Application.logMessageReceived, and the frame goes on.
		internal static void Fail(Exception e) {
			Print("Exception: " + e);
			Application.Report(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
		}

		public static void Reset() {
			foreach (var o in all) o.dead = true;
			all.Clear();
			doomed.Clear();
			pending.Clear();
			building = null;
			awakening = 0;
			pointer = false;
			SceneManager.Reset();
			Time.Reset();
			Input.Advance();
			Application.Reset();
			AudioListener.pause = false;
			UnityEngine.Random.rng = new System.Random();
		}
	}
}
