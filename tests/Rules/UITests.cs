// UI: story promises, layout of the top-left buttons.
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Lantevan;
using Xunit;
using static World;

public class UITests {
	/// <summary>
	/// The root is inactive so that UI's fields are set before it wakes; the menu is 50 x 50 at
	/// (10, -10), and the back button is 40 x 40.
	/// </summary>
	static UI Ui(out RectTransform back) {
		Make();
		var root = Rect("ui", off: true);
		var ui = root.gameObject.AddComponent<UI>();
		ui.storyView = Rect("story", root, 200, 60).gameObject.AddComponent<StoryView>();
		ui.menu = Rect("menu", root, 50, 50).gameObject;
		ui.menu.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -10);
		back = Rect("back", root, 40, 40);
		ui.backButton = back.gameObject.AddComponent<Button>();
		root.gameObject.SetActive(true);
		Engine.Frame();
		return ui;
	}

	[Fact]
	public void AStoryPromiseResolvesWhenANewStoryReplacesItOrWhenItEnds() {
		var ui = Ui(out _);
		StoryData a = StoryData.Create("one"), b = StoryData.Create("two");
		var pa = ui.PresentStory(a, false);
		Engine.Frame();
		Assert.False(pa.complete);
		// Presenting b resolves pa with a, the story it replaced.
		var pb = ui.PresentStory(b, false);
		Assert.Same(a, pa.resolvedValue);
		Engine.Frame();
		Assert.False(pb.complete);
		// Going past b's only chunk completes it, which resolves pb with b.
		ui.storyView.NextButtonActivated();
		Engine.Frame();
		Assert.Same(b, pb.resolvedValue);
	}

	[Fact]
	public void TopLeftButtonsLineUpFromTheMenuSkippingHiddenOnes() {
		var ui = Ui(out var back);
		ui.SetBackButtonVisible(true);
		// 10 for the menu's left edge, plus 50 for its width, plus a gap of 10, gives 70.
		Near(new Vector2(70, -10), back.anchoredPosition);   // menu 50 wide, gaps of 10
		ui.SetMenuButtonVisible(false);
		// With the menu hidden, back takes the menu's place at 10.
		Near(new Vector2(10, -10), back.anchoredPosition);
	}
}
