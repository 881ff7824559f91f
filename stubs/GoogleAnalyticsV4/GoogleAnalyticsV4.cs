// Stand-in for the Google Analytics plug-in for Unity: screens, events and exceptions, printed.
using UnityEngine;
using StandIn;

public class GoogleAnalyticsV4 : MonoBehaviour {
	public string bundleIdentifier, bundleVersion, productName;

	public void LogScreen(string title) { Engine.Print("[analytics] screen " + title); }

	public void LogEvent(string category, string action, string label, long value) {
		Engine.Print("[analytics] event " + category + "/" + action + "/" + label + "/" + value);
	}

	public void LogException(string description, bool isFatal) {
		Engine.Print("[analytics] exception " + description.Replace('\n', ' ') + (isFatal ? " (fatal)" : ""));
	}
}
