// Stand-in for Unity's engine API (UnityEngine.SceneManagement): scenes are built by loaders the host registers. Draws nothing; prints what would be seen or heard.
using UnityEngine.Events;
using StandIn;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		public string name { get; }
		internal Scene(string name) { this.name = name; }
	}

	public static class SceneManager {
		internal static Scene active;
		// The scene new GameObjects belong to: the one being built, else the active one.
		internal static Scene current => Engine.building ?? active;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void Loaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
		internal static void Reset() { active = default; sceneLoaded = null; }

		public static Scene GetActiveScene() => active;
		public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
		// Deferred to the end of the frame; an additive load asked for while a scene awakes is done at once.
		public static void LoadScene(string name, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Additive && Engine.awakening > 0) Engine.Load(name, mode);
			else Engine.pending.Add((name, mode));
		}
	}
}
