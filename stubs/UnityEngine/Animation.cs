// Stand-in for Unity's engine API (UnityEngine): the legacy Animation component, its clips, states and events (clips move nothing). Draws nothing; prints what would be seen or heard.
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;

namespace UnityEngine {
	/// <summary>
	/// Only Default, Once and Loop exist in this stub; Unity's WrapMode also has Clamp, PingPong
	/// and ClampForever.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

	public sealed class AnimationEvent {
		public float time;
		/// <summary>
		/// Only a string parameter is carried here; Unity's AnimationEvent also has float, int and
		/// object parameters.
		/// </summary>
		public string functionName, stringParameter;
	}

	public sealed class AnimationClip : Object {
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public float length;
		public WrapMode wrapMode;
		public void AddEvent(AnimationEvent e) => events.Add(e);
	}

	public sealed class AnimationState {
		internal bool on, fresh;
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float time;
		public WrapMode wrapMode;
		public float length => clip.length;
	}

	public sealed class Animation : Behaviour {
		List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public WrapMode wrapMode;

		public AnimationState this[string name] => states.Find(s => s.name == name);
		public void AddClip(AnimationClip clip, string name) => states.Add(new AnimationState { clip = clip, name = name, wrapMode = clip.wrapMode });
		public bool isPlaying => states.Exists(s => s.on);
		public bool IsPlaying(string name) => this[name]?.on == true;

		// Plays the default clip.
		public bool Play() {
			if (clip is null) return false;
			var s = states.Find(x => x.clip == clip);
			if (s is null) AddClip(clip, clip.name);
			return Play(s?.name ?? clip.name);
		}
		public bool Play(string name) {
			var s = this[name];
			if (s is null) return false;
			foreach (var x in states) x.on = false;
			s.on = s.fresh = true;
			s.time = 0;
			Engine.Print("[anim] " + go.name + ": " + name + (Loops(s) ? " (loop)" : ""));
			return true;
		}
		bool Loops(AnimationState s) => (s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode) == WrapMode.Loop;

		internal override void Step(float dt) {
			foreach (var s in states.ToArray()) {
				if (!s.on) continue;
				float a = s.fresh ? -1 : s.time, len = s.length;
				s.fresh = false;
				s.time += dt;
				if (s.time < len) Fire(s, a, s.time);
				else if (Loops(s) && len > 0) { Fire(s, a, len); s.time %= len; Fire(s, -1, s.time); }
				else { s.on = false; s.time = 0; Fire(s, a, len); }
			}
		}

		// Events in (from, to]: the named method on each behaviour of the object, given the string if it takes one.
		void Fire(AnimationState s, float from, float to) {
			foreach (var e in s.clip.events.ToArray())
				if (e.time > from && e.time <= to)
					foreach (var m in go.GetComponents<MonoBehaviour>())
						for (var t = m.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
							const BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
							var mi = t.GetMethod(e.functionName, f, null, new[] { typeof(string) }, null);
							if (mi != null) { Engine.Invoke(mi, m, new object[] { e.stringParameter }); break; }
							if ((mi = t.GetMethod(e.functionName, f, null, Type.EmptyTypes, null)) != null) { Engine.Invoke(mi, m, null); break; }
						}
		}
	}
}
