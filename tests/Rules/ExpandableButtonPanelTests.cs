// ExpandableButtonPanel (internal, reached by reflection): button slots when open, and closing.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;

public class ExpandableButtonPanelTests {
	[Fact]
	public void OpeningStacksActiveButtonsBelowTheIconAndHiddenOnesShareTheLastSlot() {
		Make();
		// Created inactive so the fields below are set before the panel runs its setup, which
		// happens on activation.
		var root = Rect("panel", null, 100, 100, off: true);
		root.gameObject.AddComponent<Image>();
		Image Img(string name) => Rect(name, root, 60, 60).gameObject.AddComponent<Image>();
		var icon = Img("expand");
		icon.rectTransform.anchoredPosition = new Vector2(50, -50);
		var buttons = new[] { Img("b0").gameObject, Img("b1").gameObject, Img("b2").gameObject };
		buttons[1].SetActive(false);
		// The type is looked up by name in the assembly that holds UI, and its fields are set
		// through reflection.
		var p = root.gameObject.AddComponent(typeof(UI).Assembly.GetType("ExpandableButtonPanel"));
		var t = p.GetType();
		bool? open = null;
		var ev = new ExpandEvent();
		ev.AddListener(v => open = v);
		t.GetField("onExpand").SetValue(p, ev);
		t.GetField("expandIcon").SetValue(p, icon);
		t.GetField("closeIcon").SetValue(p, Img("close"));
		t.GetField("buttons").SetValue(p, buttons);
		root.gameObject.SetActive(true);
		StandIn.Engine.Frame();
		// The toggle is a button named ExpandButton that the panel makes when set up.
		var toggle = GameObject.Find("ExpandButton").GetComponent<Button>();
		Vector2 At(int i) => ((RectTransform)buttons[i].transform).anchoredPosition;
		toggle.onClick.Invoke();
		Run(.4f);
		Assert.True(open);
		Near(new Vector2(50, -130), At(0));
		Near(new Vector2(50, -130), At(1));
		// Slots step 80 units down from the icon at -50, giving -130 and then -210. The inactive
		// b1 sits with b0 and takes no slot of its own, so b2 gets the second slot.
		Near(new Vector2(50, -210), At(2));
		Assert.Equal(210 + 30 + 20, root.sizeDelta.y, .01f);   // to the last button's bottom, plus padding
		toggle.onClick.Invoke();
		Run(.4f);
		Assert.False(open);
		Near(new Vector2(50, -50), At(2));
		// Closing moves the buttons back onto the icon at (50, -50) and returns the panel to its
		// 100-unit height.
		Assert.Equal(100, root.sizeDelta.y, .01f);
	}
}
