// Title (internal, reached by reflection): input waits for the intro; Back returns to About, then closes.
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Lantevan;
using Xunit;
using static World;

public class TitleTests {
	[Fact]
	public void InputWaitsForTheLogoToLandAndBackGoesToAboutBeforeClosingTheInfoPanel() {
		Make();
		var events = new GameObject("events").AddComponent<EventSystem>();
		// The root is inactive so that Title's fields can be set by reflection before it wakes,
		// when the root is activated below.
		var root = Rect("title", off: true);
		var pages = Rect("pages", root);
		for (int i = 0; i < 3; i++) Rect("page" + i, pages);
		var title = root.gameObject.AddComponent(typeof(UI).Assembly.GetType("Title"));
		var t = title.GetType();
		EntityUI panel = null;
		foreach (var f in new[] { "logo", "startButton", "infoButton", "backButton", "infoPanel" })
			t.GetField(f).SetValue(title, panel = Rect(f, root).gameObject.AddComponent<EntityUI>());
		t.GetField("infoPanelPages").SetValue(title, pages);
		root.gameObject.SetActive(true);
		void Call(string m) => t.GetMethod(m).Invoke(title, null);
		Run(1.4f);
		// The event system is still off at 1.4 s and on by 1.6 s, so input waits until the logo
		// lands.
		Assert.False(events.enabled);
		Run(.2f);
		Assert.True(events.enabled);
		Call("InfoActivated");
		Run(.4f);
		Near(Vector2.zero, panel.position);
		Call("MoreAppsActivated");
		// MoreApps shows the second page.
		Assert.True(pages.GetChild(1).gameObject.activeSelf);
		Call("BackActivated");
		// The first Back goes back to page 0 and hides page 1, while the panel stays open at zero.
		Assert.True(pages.GetChild(0).gameObject.activeSelf);
		Assert.False(pages.GetChild(1).gameObject.activeSelf);
		Run(.4f);
		Near(Vector2.zero, panel.position);
		Call("BackActivated");
		Run(.4f);
		// The second Back moves the panel up to (0, 768), closing it.
		Near(new Vector2(0, 768), panel.position);
	}
}
