// DressingUp: icons over a half circle, chosen outfits, closing.
using UnityEngine;
using UnityEngine.UI;
using Lantevan;
using Xunit;
using static World;

public class DressingUpTests {
	[Fact]
	public void IconsSpreadOverAHalfCircleGrowInDressWithTheirOwnOutfitAndCloseReleasingTheCharacter() {
		Make();
		var c = Ent<Character>("c");
		Sprite Spr() => Sprite.Create(new Texture2D(50, 50), new UnityEngine.Rect(0, 0, 50, 50), Vector2.zero);
		OutfitData Outfit(Sprite icon, params WearableItemData[] items) {
			var o = ScriptableObject.CreateInstance<OutfitData>();
			o.icon = icon;
			o.items = items;
			return o;
		}
		var hat = WearableItemData.Create(Spr(), "body");
		var outfits = new[] { Outfit(Spr()), Outfit(null), Outfit(null, hat), Outfit(Spr()) };   // the second has no icon
		var d = Rect("dressing").gameObject.AddComponent<DressingUp>();
		OutfitData chosen = null;
		d.onOutfitChosen = (ch, o) => chosen = o;
		StandIn.Engine.Frame();
		d.Activate(c, outfits);
		var icons = d.GetComponentsInChildren<Button>();
		// The outfit without an icon gets no button, so four outfits give three icons.
		Assert.Equal(3, icons.Length);
		Vector2 At(int i) => ((RectTransform)icons[i].transform).anchoredPosition;
		Near(new Vector2(250, -100), At(0));
		Near(new Vector2(0, 150), At(1));
		// The icons lie on a circle of radius 250 centred at (0, -100). They run from the right
		// end, over the top, to the left end.
		Near(new Vector2(-250, -100), At(2));
		Assert.Equal(0, icons[0].transform.localScale.x);
		Run(.5f);
		// Icons grow from scale 0 to 1 within half a second.
		Assert.Equal(1, icons[0].transform.localScale.x);
		Assert.True(c.busy);
		icons[1].onClick.Invoke();
		// Because the icon-less outfit is skipped, button 1 belongs to outfit 2, the one with the
		// hat.
		Assert.Same(outfits[2], chosen);
		// Choosing an outfit puts exactly its items on the character.
		Assert.Equal(new[] { hat }, c.wornItems);
		d.Deactivate();
		Run(.4f);
		Assert.False(d.gameObject.activeSelf);
		// Closing hides the panel within 0.4 seconds and releases the character from busy.
		Assert.False(c.busy);
		var one = Rect("one").gameObject.AddComponent<DressingUp>();
		StandIn.Engine.Frame();
		one.Activate(c, new[] { Outfit(Spr()) });   // a single icon: at the start of the half circle
		Near(new Vector2(250, -100), ((RectTransform)Assert.Single(one.GetComponentsInChildren<Button>()).transform).anchoredPosition);
	}
}
