using UnityEngine;
using System;
using UnityEngine.SceneManagement;

namespace Lantevan {
	public class App : MonoBehaviour {
		public static App instance;
		public static Lantevan.Scene scene = null;

		Action<Scene> _transitionIn;
		bool _paused;

		public bool paused {
			set {
				_paused = value;
				Time.timeScale = _paused ? 0 : 1;
				#if UNITY_IPHONE
				AudioListener.pause = _paused;
				#endif
			}
			get { return _paused; }
		}

		public virtual void LogEvent(string category, string action = null, string label = null, int value = 0) {}

		protected virtual void Awake() {
			//Singleton
			if (instance == null) {
				instance = this;

				SceneManager.sceneLoaded += UnitySceneLoaded;

				//Manually call the unity scene loaded function to catch the intial scene
				UnitySceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);

				DontDestroyOnLoad(gameObject);

				//Catch unhandled exceptions
				AppDomain.CurrentDomain.UnhandledException += UnhandledException;

				Application.logMessageReceived += LogMessage;
			}
			else
			//Currently only one app object allowed
				Destroy(this);
		}

		protected virtual void LogMessage(string message, string stack, LogType type) {
			if (type == LogType.Error || type == LogType.Exception)
				LogError(message, stack);
		}

		void UnhandledException(object sender, UnhandledExceptionEventArgs args) {
			if (args == null || args.ExceptionObject == null)
				return;

			var e = args.ExceptionObject as Exception;
			if (e != null)
				LogError(e.Message, e.StackTrace);
		}

		protected virtual void LogError(string message, string stack) {
		}

		void UnitySceneLoaded(UnityEngine.SceneManagement.Scene unityScene, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				//Scene setup
				scene = FindObjectOfType<Scene>();
				if (scene == null) {
					var go = new GameObject("GenericScene");
					scene = go.AddComponent<Scene>();
				}

				//Set up scene
				SceneLoaded(scene);

				if (_transitionIn != null) {
					_transitionIn(scene);
					_transitionIn = null;
				}
			}
		}

		protected virtual void SceneLoaded(Scene scene) {

		}

		protected virtual void Start() {
		}

		protected virtual void Update() {
		}

		public virtual void LoadScene(string name, Action<Scene> transitionIn = null) {
			paused = false;
			_transitionIn = transitionIn;
			SceneManager.LoadScene(name);
		}

		public virtual void LoadSubScene(string scene) {
			SceneManager.LoadScene(scene, LoadSceneMode.Additive);
			
		}
	}
}
