// Jobs 1-6 and 16 played through the host's scene set-up: start, title, garden story, more apps, bedroom,
// home, the in-game UI.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lantevan;
using Xunit;
using Object = UnityEngine.Object;

public class StartToHomeTests {
	static EvdavioWorldSave Save => ((EvdavioWorldApp)App.instance).save;
	static GameObject Find(string name) => GameObject.Find(name);
	/// <summary>
	/// Returns null when the object has no Character, so later member access throws.
	/// </summary>
	static Character Chr(string name) => Find(name).GetComponent<Character>();
	/// <summary>
	/// Gives the index of the first printed line containing the text, or -1 when there is none. The
	/// order checks below compare these indices.
	/// </summary>
	static int Line(string text) => Play.lines.FindIndex(l => l.Contains(text));
	/// <summary>
	/// A view counts as shown once its anchored y is below zero, that is, slid down from its
	/// anchor. Zero or above counts as hidden.
	/// </summary>
	static bool Shown(string name) => ((RectTransform)Find(name).transform).anchoredPosition.y < 0;

	[Fact]
	public void StartShowsTheSplashMovieAndImageThenLoadsTheGarden() {
		Play.Start("splash", "wait 1");
		Assert.NotNull(Find("SplashImage"));
		Assert.NotNull(Save);
		Assert.True(Play.Saw("[movie] splash.mp4") && Play.Saw("[analytics] screen splash") && Play.Saw("[facebook] activate app"));
		// One second in, the splash is still up. After 2.5 more (3.5 in all), the garden has
		// loaded in Single mode.
		Assert.False(Play.Saw("[scene] load garden"));
		Play.Run("wait 2.5");
		Assert.True(Play.Saw("[scene] load garden (Single)") && Play.Saw("[analytics] screen garden"));
	}

	[Fact]
	public void TitleDropsInWavesSwitchesInfoPagesAndStartDismissesIt() {
		Play.Start("garden", "wait 0.2");
		// Sampled early so the later reading can show the logo has dropped from where it started.
		float logoY = Find("Logo").transform.position.y;
		Play.Run("wait 4.5", "tap -26 3");   // a tap on nothing
		Assert.True(Find("Logo").transform.position.y < logoY);
		Assert.Equal(1, Find("StartButton").transform.localScale.x, 3);
		// These counts use ==, not Contains, so exactly two copies of each line are expected: one
		// per wave.
		Assert.Equal(2, Play.lines.Count(l => l == "[anim] evdavio: attention"));
		Assert.Equal(2, Play.lines.Count(l => l == "[anim] george: jump"));
		Play.Run("click InfoButton");
		Assert.False(Object.FindObjectOfType<EventSystem>().enabled);   // no clicks while the panel slides in
		Play.Run("wait 0.5", "click MoreAppsButton");
		Assert.NotNull(Find("UnlockPage"));
		Play.Run("click InfoBackButton", "click HowToUseButton");
		// Opening How-to-use replaces the About page rather than stacking on it.
		Assert.True(Find("HowToUsePage") != null && Find("AboutPage") == null);
		Play.Run("click InfoBackButton");
		// Back from How-to-use returns to About, and back from About closes the panel. The panel
		// then sits above the 768-high screen.
		Assert.NotNull(Find("AboutPage"));
		Play.Run("click InfoBackButton", "wait 0.5");
		Assert.True(Find("InfoPanel").transform.position.y > 768);
		// Fetched before Start is clicked so the source can still be checked after the Title
		// object is gone.
		var music = Object.FindObjectsOfType<AudioSource>().First(a => a.clip?.name == "titleMusic");
		Play.Run("click StartButton", "wait 1.5");
		Assert.Null(Find("Title"));
		Assert.True(music.volume < 1 && music.clip.name == "titleMusic");   // fading till the title goes
	}

	[Fact]
	public void GardenSpeakersTellTheirStoriesWendyFirstThenTheEndingFadesToTheBedroom() {
		Play.Start("garden", "wait 2", "click StartButton", "wait 6", "tap evdavio", "tap pedro", "wait 1");
		// Six seconds after Start, Evdavio and Pedro say nothing because Wendy has not spoken yet.
		Assert.False(Play.Saw("evdavioData01") || Play.Saw("pedroData01"));
		Play.Run("tap wendy", "wait 0.5", "tap wendy", "wait 4");   // the second tap: she is busy
		Assert.Single(Play.lines, "[text] StoryText: wendyData01");
		foreach (var n in new[] { "evdavio", "pedro", "emily", "danny", "suzy" }) Play.Run("tap " + n, "wait 4");
		// The chain shows the intro, then Wendy, then the others in the order they were tapped.
		Assert.True(Line("intro") < Line("wendyData01") && Line("wendyData01") < Line("evdavioData01") && Line("evdavioData01") < Line("suzyData01"));
		Assert.True(Line("suzyData01") < Line("[anim] wendy: oooh"));
		Play.Run("wait 10");
		Assert.True(Line("[text] StoryText: ending") < Line("[scene] load bedroom"));
	}

	static byte[] Png(int w, int h) {
		var b = new byte[24];
		// Everything after the copied bytes stays zero apart from the two sizes written below.
		new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(b, 0);
		// Each size is stored in one byte through an unchecked cast, so the values must stay under
		// 256 or they wrap.
		b[19] = (byte)w;
		b[23] = (byte)h;
		return b;
	}

	/// <summary>
	/// The images under the ScrollRect's content, in hierarchy order, which is top to bottom.
	/// </summary>
	static Image[] Adverts() => Find("AdvertList").GetComponent<ScrollRect>().content.GetComponentsInChildren<Image>();

	/// <summary>
	/// The path from the garden title to the advert list. The waits give the title and the info
	/// panel time to finish moving in.
	/// </summary>
	static void Unlock() => Play.Run("wait 2", "click InfoButton", "wait 0.5", "click MoreAppsButton", "click UnlockButton", "wait 1.5");

	[Fact]
	public void MoreAppsShowsTheBundledAdvertsOrTheDownloadedOnesOpensTheTappedOneAndGoesBack() {
		var dir = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllBytes(dir + "/a.png", Png(80, 30));
		File.WriteAllBytes(dir + "/b.png", Png(80, 20));
		// Cut off mid-object, so this manifest cannot be parsed. The list then shows the bundled
		// adverts checked below.
		File.WriteAllText(dir + "/bad.json", "{\"cross_sell_assets\":[{\"image\":");
		File.WriteAllText(dir + "/m.json", "{\"cross_sell_assets\":[{\"image\":\"file://" + dir + "/a.png\",\"url\":\"https://a.test\"}," +
			"{\"image\":\"file://" + dir + "/b.png\",\"url\":\"https://b.test\"}]}");
		try {
			Environment.SetEnvironmentVariable("ADVERTS_MANIFEST_URL", "file://" + dir + "/bad.json");
			Play.Start("garden");
			Unlock();
			var ads = Adverts();
			Assert.Equal(new[] { "advert-1", "advert-2" }, ads.Select(i => i.sprite.texture.name));
			Assert.Equal(new Vector2(800, 300), ads[0].rectTransform.sizeDelta);
			// The second bundled advert starts directly below the first one's 300-unit height.
			Assert.Equal(new Vector2(0, -300), ads[1].rectTransform.anchoredPosition);
			Play.Run("click MoreAppsBackButton", "wait 0.1");
			Environment.SetEnvironmentVariable("ADVERTS_MANIFEST_URL", "file://" + dir + "/m.json");
			Unlock();
			ads = Adverts();
			// Both downloaded images are 80 wide and are scaled to the 800-wide content, so 80 x
			// 30 becomes 800 x 300 and 80 x 20 becomes 800 x 200.
			Assert.Equal(new[] { 300f, 200 }, ads.Select(i => i.rectTransform.sizeDelta.y));
			ads[1].GetComponent<Button>().onClick.Invoke();
			Assert.True(Play.Saw("[url] https://b.test"));
			Play.Run("click MoreAppsBackButton", "wait 0.1");
			// Three garden loads in all: the one from Play.Start and one for each of the two back
			// clicks.
			Assert.Equal(3, Play.lines.Count(l => l == "[scene] load garden (Single)"));
		} finally {
			// Environment variables are process-wide, so this is cleared in finally, even when an
			// assertion fails, to keep later tests from picking up the manifest.
			Environment.SetEnvironmentVariable("ADVERTS_MANIFEST_URL", null);
		}
	}

	[Fact]
	public void BedroomWardrobeDressesEvdavioTheOutfitIsSavedAndWornAtHome() {
		Play.Start("bedroom", "wait 4", "tap wardrobe", "wait 3", "tap wardrobe", "wait 1");   // the second tap: he is busy dressing
		var icons = Find("dressingUp").GetComponentsInChildren<Button>().Select(b => b.transform.position).ToArray();
		Assert.Equal(4, icons.Length);
		// Icon 1 sits above icon 0, while icons 0 and 3 share a height with 0 on the right. This
		// is the half circle laid out from right to left.
		Assert.True(icons[1].y > icons[0].y && System.Math.Abs(icons[0].y - icons[3].y) < .01f && icons[0].x > icons[3].x);
		Play.Run("click Outfit (outfit-snow)", "wait 1");
		// The saved outfit holds copies, so the comparison goes by item name rather than by
		// instance.
		Assert.Equal(new[] { "outfit-snow" }, Save.evdavioOutfit.Select(i => i.name));
		Assert.Equal("body", Chr("evdavio").wornItems.Single().slot);
		Play.Run("wait 8");
		Assert.True(Line("warmDress") < Line("letsGo") && Line("letsGo") < Line("[sound] beepBeep"));
		Play.Run("tap bed", "wait 4");
		Assert.True(Play.Saw("[text] StoryText: notBedTime"));
		Play.Run("tap doorOpen", "wait 3");
		Assert.True(Play.Saw("[scene] load home"));
		// The outfit picked in the bedroom is put back on when the home scene is set up.
		Assert.Equal(new[] { "outfit-snow" }, Chr("evdavio").wornItems.Select(i => i.name));
	}

	[Fact]
	public void HomeGeorgeFollowsBothBoardTheCarAndItDrivesToTheRoad() {
		Play.Start("home", "wait 1", "tap car", "wait 3");   // the tap during the intro: nothing
		// Had the intro tap taken effect, Evdavio would be parented to the car. Instead he has no
		// parent.
		Assert.Null(Chr("evdavio").transform.parent);
		var car = Find("car").GetComponent<Entity>();
		// Kept so the scale can be shown to change once Evdavio has walked over.
		var scale = car.scale;
		Play.Run("tap -4 -2", "wait 3");   // Evdavio stops beside George, who steps aside
		Assert.True(System.Math.Abs(Chr("george").x - Chr("evdavio").x) > 3);
		Assert.NotEqual(scale, car.scale);
		Play.Run("tap car", "wait 4");
		foreach (var n in new[] { "evdavio", "george" }) {
			// Boarding shows as the car's transform becoming each rider's parent, and each rider
			// also wears a seatbelt.
			Assert.Same(car.transform, Chr(n).transform.parent);
			Assert.Contains(Chr(n).wornItems, i => i.name == "seatbelt");
		}
		Play.Run("wait 6");
		Assert.True(Line("narrToThePark") < Line("[anim] car: drive-away") && Play.Saw("[scene] load road"));
	}

	[Fact]
	public void InGameUIStoryTagsChunksMenuPauseAndHome() {
		// Two speak tags split this story into two chunks, "Pick some clothes" and "for the day.",
		// which the later steps move through.
		Make.stories["bedroom/pickClothes"] = "[speak:evdavio] Pick some clothes [speak:evdavio] for the day.";
		try {
			Play.Start("bedroom", "wait 0.5");
		} finally {
			// Cleared as soon as Start returns, so the override only reaches the scene set up
			// here.
			Make.stories.Clear();
		}
		Assert.True(Shown("StoryView") && Play.Saw("[anim] evdavio: talk"));
		// a tap on the story box's left end walks nobody
		var box = (RectTransform)Find("StoryView").transform;
		// The point 300 units left of the box's centre is turned into world coordinates, which the
		// tap command takes.
		var p = Camera.main.ScreenToWorldPoint(box.TransformPoint(new Vector3(-300, 0)));
		Play.Run($"tap {p.x} {p.y}", "wait 1", "click NarrationToggle");
		// Still at -4, his starting x, so the tap on the box did not send him walking.
		Assert.Equal(-4, Chr("evdavio").x);
		Assert.False(Save.narrationEnabled);
		Assert.True(Play.Saw("[text] StoryText: for the day.") && Shown("StoryView"));
		Play.Run("click NextButton", "wait 0.5");
		Assert.False(Shown("StoryView"));
		Play.Run("click ExpandButton", "wait 0.5");
		// Opening the menu sets timeScale to 0, and the Home button slides to 120 units below its
		// anchor.
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(-120, ((RectTransform)Find("HomeButton").transform).anchoredPosition.y);
		Play.Run("click ExpandButton", "click HomeButton", "wait 1");
		// Going home puts timeScale back to 1 before the garden loads.
		Assert.Equal(1, Time.timeScale);
		Assert.True(Play.Saw("[scene] load garden"));
	}
}
