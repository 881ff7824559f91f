// Stand-in for Unity's engine API (UnityEngine): Time, Input, Application, Debug, Resources, Handheld and the scene-independent bits. Draws nothing; prints what would be seen or heard.
using System;
using StandIn;

namespace UnityEngine {
	public static class Time {
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float timeScale { get; set; } = 1;
		internal static void Advance(float dt) {
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}
		internal static void Reset() { deltaTime = unscaledDeltaTime = time = timeSinceLevelLoad = 0; timeScale = 1; }
	}

	// Mouse button 0 as the host sets it (Engine.SetPointer); Down and Up hold for the frame of the change.
	public static class Input {
		static bool now, was;
		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int b) => b == 0 && now;
		public static bool GetMouseButtonDown(int b) => b == 0 && now && !was;
		public static bool GetMouseButtonUp(int b) => b == 0 && !now && was;
		internal static void Advance() { was = now; now = Engine.pointer; mousePosition = Engine.pointerPos; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Report(string m, string stack, LogType t) => logMessageReceived?.Invoke(m, stack, t);
		internal static void Reset() => logMessageReceived = null;
		public static string bundleIdentifier { get; set; } = "com.example.evdavioworld";
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "EvdavioWorld";
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static void OpenURL(string url) => Engine.Print("[url] " + url);
	}

	public static class Debug {
		public static void Log(object m) { Engine.Print("[log] " + m); Application.Report(m + "", "", LogType.Log); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void Break() { }
	}

	public static class Resources {
		// Built-in resources are made on request: an object of the asked type with that name.
		public static Object GetBuiltinResource(Type t, string path) { var o = (Object)Activator.CreateInstance(t, true); o.name = path; return o; }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
	public static class Handheld {
		public static bool PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode c, FullScreenMovieScalingMode s) { Engine.Print("[movie] " + path); return true; }
	}
}
