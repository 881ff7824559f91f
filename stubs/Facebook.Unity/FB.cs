// Stand-in for the Facebook SDK for Unity: initialisation and app activation, printed.
namespace Facebook.Unity {
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public static class FB {
		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
			IsInitialized = true;
			StandIn.Engine.Print("[facebook] init");
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { StandIn.Engine.Print("[facebook] activate app"); }
	}
}
