// The scenes: what each scene file would hold and no more. Story scenes get the generic set-up (Make.World,
// which fills the scene component's fields); each table adds what the scene's code finds by name or tag and
// the Inspector values it expects (positions, who can be tapped and from how far, who rides in what).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Lantevan;
using static Make;

static class Scenes {
	static readonly Type DepthSort = T("EntityAutoDepthSort");

	public static void Register() {
		Make.Register("splash", () => {
			App();
			Cam();
			var s = Obj("Splash").AddComponent<Splash>();
			s.videoFile = "splash.mp4";
			s.image = Art(Obj("SplashImage"), 10, 7.5f, .5f).gameObject;
		});
		Make.Register("ui", BuildUI);
		Make.Register("ui-title", BuildTitle);
		Make.Register("ui-more-apps", BuildMoreApps);

		// no main character: taps in the garden pick speakers, they walk nobody; all stand in the story's view
		// (the camera beside Evdavio), Pedro on his swing
		World("garden", "GardenScene", () => {
			Chars(-17.5f, 1.5f, "pedro", "emily", "danny", "evdavio", "george", "wendy", "suzy", "edward");
			Get("pedro").GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "on-swing", true);
		}, null, "mainCharacter");

		World("bedroom", "BedroomScene", () => {
			Chr("evdavio", -4);
			var w = Tappable(Ent<Wardrobe>("wardrobe", .5f, Floor, 2, 3), 1.5f);   // in view of Evdavio, the door in view of the wardrobe
			w.openDoors = Art(Obj("openDoors", 0, 0, w.transform), 2, 3).gameObject;
			w.openDoors.SetActive(false);
			w.closedDoors = Art(Obj("closedDoors", 0, 0, w.transform), 2, 3).gameObject;
			w.outfits = new[] { Outfit("outfit-basic"), Outfit("outfit-jungle"), Outfit("outfit-snow"), Outfit("outfit-desert") };
			Tappable(Ent<Entity>("doorOpen", 3.5f, Floor, 2, 3), 1.5f);
			Tappable(Ent<Entity>("bed", -5, Floor, 3, 1), 1.5f);
			var d = Overlay("dressingUp");
			d.gameObject.AddComponent<DressingUp>();
			d.gameObject.SetActive(false);
		});

		World("home", "HomeScene", () => {
			Chars(-8, 3, "evdavio", "george");
			var car = Tappable(Ent<Car>("car", -1, Floor, 4, 2), 2.5f);   // in view of Evdavio
			Clips(car.gameObject, ("drive-away", 2f, null));
		});

		World("road", "RoadScene", () => {
			var car = Ent<Car>("car", -2, -1, 4, 2);
			car.bonnet = Art(Obj("bonnet", 1.5f, .8f, car.transform), 1, .4f).gameObject;
			Ride(car, CarSeats);
			Chr("rabbit", 0, .5f, Plane("plane", 4, Floor, ("plane-landing", 3f, "plane_landed"), ("plane-takeoff", 3f, null)).transform);
			for (int i = 0; i < 2; i++) Ent<Entity>("smoke (" + i + ")", -3.5f + i, -.5f, .5f, .5f).gameObject.tag = "Smoke";
			Art(Obj("background", 0, 4), 40, 10, .5f);
			Art(Obj("foreground", 0, -3), 40, 3, .5f);
			Obj("missRabbitFixCarPosition", -4.5f, -1);
		}, s => {
			var r = (RoadScene)s;
			r.mainCharacter = null;   // taps steer the car, not Evdavio in it
			r.phoneItem = new List<WearableItemData> { Item("phone", "holding back arm") };
		}, "phoneItem");

		World("road-fly-by", "RoadFlyByScene", () => {
			Chars(-3, 5, "evdavio", "rabbit");
			Plane("plane", 0, 3, ("fly-by", 3f, null));
		});

		World("road-end", "RoadEndScene", () => {
			Ride(Plane("plane", 3, Floor, ("plane-landing", 3f, "plane_landed")), PlaneSeats);
			Tappable(Chr("rabbit", -1.5f), 0);
			Ent<Car>("car", -5, Floor, 4, 2);
		});

		World("map", "MapScene", () => {
			var map = Ent<Map>("map", 0, -4, 12, 8);   // map-local space: the map's box from (-6, 0) to (6, 8)
			map.gameObject.AddComponent<LineRenderer>();   // the trail
			map.cross = Ent<Entity>("cross", 0, 0, .5f, .5f, map.transform);
			map.plane = Ent<Entity>("plane", 0, 0, 1, 1, map.transform);
			var d = new List<MapDestination>();
			foreach (var (n, x, y) in new[] { ("road-end", -4f, 2f), ("desert", -4f, 6f), ("jungle", 0f, 1.5f), ("mountain", 1f, 6.5f), ("snow", 4.5f, 3f) }) {
				var c = Obj(n, x, y, map.transform).AddComponent<BoxCollider2D>();
				c.size = new Vector2(1.5f, 1.5f);
				d.Add(new MapDestination { collider = c, scene = n });
			}
			map.destinations = d.ToArray();
			Ent<Entity>("hands", 0, -5, 3, 1);
		});

		World("muddy", "MuddyScene", () => {
			var car = Ent<Car>("car", -30, -1.5f, 4, 2);
			car.speed = 8;   // the car comes in braking
			Ride(car, CarSeats);
			foreach (var (n, _, _) in CarSeats) ((Behaviour)Get(n).AddComponent(DepthSort)).enabled = false;
			foreach (var n in new[] { "evdavioSplat", "daddySplat", "mummySplat", "georgeSplat" }) Ent<Entity>(n, -12, Floor, spine: true);
			// each animal comes out in view of its puddle's camera and of the next one's
			Ent<Entity>("lizard", -7, Floor, 1, .5f, spine: true);
			Ent<Entity>("monkey", 14, 3, spine: true);
			Ent<Entity>("penguin", 31.5f, Floor, spine: true);
			Ent<Bird>("bird", 2, 4).perch = Obj("perch", 2, 4);
			Obj("birdPerch", 7, 1);
			for (int i = 0; i < 5; i++) Ent<Entity>("muddy puddle (" + i + ")", -12 + 8 * i, Floor, 3, .5f).gameObject.tag = "Puddle";
			var end = Overlay("EndCard");
			end.gameObject.AddComponent<CanvasGroup>();
			Img("TheEnd", end, .5f, .5f, 0, 0, 600, 300);
			Alias("endCanvasGroup", end.gameObject);
		}, s => {
			// a camera place for each puddle after the first; the last is where everyone falls down laughing
			var m = (MuddyScene)s;
			for (int i = 1; i <= 5; i++) m.camPositions.Add(Obj("camPosition (" + i + ")", -12 + 8 * System.Math.Min(i, 4), 0).transform);
		}, "_puddles", "_puddleJumpInPuddles", "camPositions");

		World("desert", "DesertScene", () => {
			Ride(Plane("plane", -8, Floor, ("desert-landing", 3f, "landed"), ("desert-take-off", 3f, null)), PlaneSeats);
			Tappable(Chr("emily", 2), 0);
			Tappable(Chr("edmond", 0), 0);   // tapped, not walked to: the tap makes the scene busy before its pointer-up
			Ent<Entity>("lizard", 4, Floor, 1, .5f, spine: true).GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.Data.AddAnimation("startle", .25f);   // the hop is over before it runs off
			Ent<Entity>("spider", 20, 20, spine: true).inputEnabled = false;   // shown on a wrong rock, not tapped
			for (int i = 0; i < 5; i++) Tappable(Ent<Entity>("rock (" + i + ")", 6.2f + .9f * i, Floor, .8f, .7f), 1.5f).gameObject.tag = "Rock";   // between where Emily and Edmond stand
			Alias("lizardAppearRock", Get("rock (0)"));   // in view of the reveal's camera (4.15, -1.4)
			for (int i = 0; i < 3; i++) Ent<Entity>("steam (" + i + ")", 0, 0, .5f, .5f).gameObject.tag = "Smoke";
			Obj("walkToPoint", -2, Floor);
			Obj("defaultPoint", 5.5f, Floor);   // Emily's place in the missions; Evdavio's, 3.5 to her left, in the camera's view
			Obj("camPositionMeeting", 1, 0);
		});

		World("jungle", "JungleScene", () => {
			var plane = Plane("plane", -14, Floor, ("plane-crash", 2f, "plane_crash"), ("Exit", 2f, null));
			plane.GetComponent<Animation>().Play();   // the crash plays as the scene starts
			Ride(plane, PlaneSeats);
			var pedro = Tappable(Chr("pedro", 12, 4), 2);
			pedro.gravity = pedro.collides = false;   // he swings in on his vine
			Perch("perch on Pedro", 0, 2.2f, pedro.transform);
			Perch("perch on Daddy", 0, 2.2f, Get("daddy").transform);
			Perch("perch on plane", 1, 2, plane.transform);
			// the free perches and the monkey's hides low, in the camera's view of Evdavio beside Pedro
			Perch("PerchLocation", -2, .5f);
			Perch("Perch (1)", 2, .5f);
			Perch("Perch (2)", 8, .5f);
			for (int i = 0; i < 4; i++) {
				// each vine hangs from its pivot; lowered (14 down) it reaches the floor; Pedro, held 8.2 under his
				// and let 5 down, lands on it; the first of the others is in view of Evdavio beside Pedro
				var v = Ent<Vine>("vine (" + i + ")", 0, 0, .6f, 8, Obj(i == 0 ? "PedrosVine" : "VinePivot (" + i + ")", i == 0 ? 8 : 1 + 5 * i, i == 0 ? 11.2f : 20).transform);
				v.GetComponent<BoxCollider2D>().offset = new Vector2(0, -4);
			}
			Perch("Perch (3)", 5, .5f);
			for (int i = 1; i <= 3; i++) {
				var b = Ent<Bird>("Polly (" + i + ")", 0, 5);
				b.gameObject.tag = "Bird";
				b.perch = Get("Perch (" + i + ")");   // PerchLocation stays free for the intro bird
			}
			for (int i = 0; i < 2; i++) {
				var f = Ent<Flower>("flower (" + i + ")", -10 + 26 * i, Floor, 1, 1);   // the first in view of the plane
				f._petals = new List<Petal>();
				for (int j = 0; j < 3; j++) Ent<Petal>("petal (" + i + "." + j + ")", 0, 0, .5f, 1, f.transform);
				Art(Obj("Rose", 0, 0, f.transform), .5f, .5f);
			}
			for (int i = 0; i < 2; i++) Ent<Butterfly>("butterfly (" + i + ")", 4 * i, 3);
			Ent<Monkey>("HidingMonkey", -6, 5);
			Obj("MonkeyHangPosition", -8, 8);   // clear of the intro perch
			for (int i = 0; i < 4; i++) Obj(i == 0 ? "MonkeyHide" : "MonkeyHide (" + i + ")", -1 + 2 * i, -.5f).tag = "MonkeyHide";
		});

		World("mountain", "MountainScene", () => {
			Ride(Plane("plane", 9, Floor, ("mountain-landing", 3f, null), ("mountain-parked", 1f, null), ("mountain-take-off", 3f, null)), PlaneSeats);
			var dog = Chr("daddydog", -8, -1);
			dog.gravity = dog.collides = false;   // on the cliff
			Chr("danny", 0, 0, Obj("DannyPivot", -1, Floor).transform);
			Obj("walkToPoint", 3, Floor);
			var clouds = Obj("cloudRoot", 0, 8);
			for (int i = 0; i < 3; i++) Art(Obj("cloud (" + i + ")", -20 + 15 * i, 0, clouds.transform), 3, 1.5f);
			Art(Obj("sun", 8.5f, 3.5f), 1.5f, 1.5f, .5f);   // the sun, the clouds, the perches and the birds in view of the bird watching
			var dark = Img("Darken", Overlay("DarkenOverlay"), .5f, .5f, 0, 0, 1024, 768);
			dark.color = new Color(0, 0, 0, 0);
			Alias("darkenSceneOverlay", dark.gameObject);
			for (int i = 0; i < 2; i++) Art(Obj("tree (" + i + ")", -12 + 26 * i, Floor), 2, 4).gameObject.tag = "TreePivot";
			for (int i = 0; i < 3; i++) Perch("Perch (" + i + ")", -3 + 5 * i, 4);
			for (int i = 0; i < 2; i++) Ent<Bird>("bird (" + i + ")", -4 + 8 * i, 3.5f).perchingBird = false;   // flying until tapped
		}, s => {
			var m = (MountainScene)s;
			m.mainCharacter = null;   // set by the scene once the family is out of the plane
			for (int i = 0; i < 3; i++) {
				m.draggableClouds[i].draggable = true;
				m.draggableClouds[i].position = new Vector2(-6 + 6 * i, 5.5f);
				m._hikePositions[i].transform.position = new Vector3(-8, .5f + 1.5f * i);
				m._rocks[i].AddComponent<Rigidbody2D>();
				Art(m._rocks[i], .3f, .3f, .5f);
				m._rocks[i].SetActive(false);
			}
			m.mountainEvdavio01.gameObject.SetActive(false);
			m.mountainEvdavio02.gameObject.SetActive(false);
		});

		World("snow", "SnowScene", () => {
			var plane = Plane("plane", -10, Floor, ("plane landing", 3f, null), ("plane leave", 3f, null));
			var ev = Chr("evdavio", -1.46f, .63f, plane.transform);
			((Behaviour)ev.gameObject.AddComponent(DepthSort)).enabled = false;
			Alias("evdavioDepthSort", ev.gameObject);
			Chr("suzy", 5);   // in the zoomed view of the camera's follow object, as is her intro place
			Tappable(Ent<Entity>("hole", 6.5f, Floor, 3, 1), 0);
			for (int i = 0; i < 3; i++) Tappable(Ent(T("Penguin"), i == 0 ? "Penguin" : "Penguin (" + i + ")", new[] { 1, 3, 11.5f }[i], -2.5f - .3f * i), 0);   // away from the hole
			Ent<Entity>("waterSplash", 0, 0, spine: true);
			Obj("suzyIntroPos", 2, Floor);
			Obj("cameraFollowObject", 4, 0);
			Obj("evdavioAtHolePosition", 4, Floor);
		}, s => Set(s, "suzyClothes", new List<WearableItemData> { Item("suzyHat", "headwear") }), "suzyClothes");

		World("testing", "TestingScene", () => {
			var g = Obj("SpineTesting", 6, Floor);
			Skel(g);
			var t = g.AddComponent<SpineTesting>();
			Fill(t);
			t.bodySlot = "body";
			Btn(Img("ChangeOutfitButton", Overlay("TestingUI"), 1, 0, -100, 100, 80, 80), () => t.ChangeOutfit(t.bodySlot, t.bodysprite));
		});
	}

	// The in-game UI: the story box with its next button, the narration toggle, the back button, the menu with
	// the home button, and an EventSystem.
	static void BuildUI() {
		App();
		var cv = Overlay("UI");
		var ui = cv.gameObject.AddComponent<UI>();
		var box = Img("StoryView", cv, .5f, 1, 0, -90, 700, 140).rectTransform;
		ui.storyView = box.gameObject.AddComponent<StoryView>();
		ui.storyView.nextButton = Btn(Img("NextButton", box, 1, .5f, 40, 0, 60, 60), null);
		Fill(ui.storyView);
		var ti = Img("NarrationToggle", cv, 1, 1, -60, -60, 80, 80);
		var toggle = ui.narrationToggleButton = ti.gameObject.AddComponent<ToggleButton>();
		toggle.targetGraphic = ti;
		toggle.isOn = true;
		toggle.onValueChanged.AddListener(ui.NarrationToggled);
		Fill(toggle);
		ui.backButton = Btn(Img("BackButton", cv, 0, 1, 150, -60, 80, 80), ui.BackButtonActivated);
		ui.backButton.image.rectTransform.pivot = new Vector2(0, 1);   // laid out from its top left, as the menu
		var menu = Img("Menu", cv, 0, 1, 20, -20, 80, 80).rectTransform;
		var panel = menu.gameObject.AddComponent(T("ExpandableButtonPanel"));
		Set(panel, "useUnscaledTime", true);   // it opens while the game is paused
		Set(panel, "expandIcon", Img("ExpandIcon", menu, 0, 1, 40, -40, 60, 60));
		Set(panel, "closeIcon", Img("CloseIcon", menu, 0, 1, 40, -40, 60, 60));
		Set(panel, "buttons", new[] { Btn(Img("HomeButton", menu, 0, 1, 40, -40, 60, 60), ui.HomeButtonActivated).gameObject });
		var expand = new ExpandEvent();
		expand.AddListener(ui.MenuExpanded);
		Set(panel, "onExpand", expand);
		ui.menu = menu.gameObject;
		Obj("EventSystem").AddComponent<EventSystem>();
	}

	// The title: logo, start and info buttons, the info panel with its back button and three pages (About with
	// the more-apps and how-to-use buttons, Unlock with the unlock button, How to use).
	static void BuildTitle() {
		App();
		var cv = Overlay("Title");
		var t = cv.gameObject.AddComponent(T("Title"));
		Set(t, "logo", Part("Logo", cv, .5f, 1, 0, -200, 500, 250, null));
		Set(t, "startButton", Part("StartButton", cv, .5f, 0, 0, 150, 200, 100, Call(t, "StartActivated")));
		Set(t, "infoButton", Part("InfoButton", cv, 1, 1, -60, -60, 80, 80, Call(t, "InfoActivated")));
		Set(t, "backButton", Part("InfoBackButton", cv, 0, 1, 60, -60, 80, 80, Call(t, "BackActivated")));
		var panel = Part("InfoPanel", cv, .5f, .5f, 0, 0, 800, 600, null);
		Set(t, "infoPanel", panel);
		var pages = Box("InfoPanelPages", panel.transform, .5f, .5f, 0, 0, 800, 600);
		Set(t, "infoPanelPages", pages);
		var about = Box("AboutPage", pages, .5f, .5f, 0, 0, 800, 600);
		Btn(Img("MoreAppsButton", about, .5f, .5f, -150, -200, 200, 80), Call(t, "MoreAppsActivated"));
		Btn(Img("HowToUseButton", about, .5f, .5f, 150, -200, 200, 80), Call(t, "HowToUseActivated"));
		Btn(Img("UnlockButton", Box("UnlockPage", pages, .5f, .5f, 0, 0, 800, 600), .5f, .5f, 0, 0, 200, 80), Call(t, "UnlockSuccess"));
		Box("HowToUsePage", pages, .5f, .5f, 0, 0, 800, 600);
		Set(t, "titleMusic", Clip("titleMusic", 60));   // lasts till start is pressed
		Fill(t);
	}

	static EntityUI Part(string name, Transform parent, float ax, float ay, float x, float y, float w, float h, UnityEngine.Events.UnityAction onClick) {
		var i = Img(name, parent, ax, ay, x, y, w, h);
		if (onClick != null) Btn(i, onClick);
		return i.gameObject.AddComponent<EntityUI>();
	}

	// More apps (loaded on its own): the back button, the advert list with two bundled adverts (the manifest
	// URL comes from ADVERTS_MANIFEST_URL) and an EventSystem.
	static void BuildMoreApps() {
		App();
		Cam();
		var cv = Overlay("MoreApps");
		var m = cv.gameObject.AddComponent(T("MoreApps"));
		Btn(Img("MoreAppsBackButton", cv, 0, 1, 60, -60, 80, 80), Call(m, "BackButtonActivated"));
		var list = Box("AdvertList", cv, .5f, .5f, 0, -40, 800, 600);
		var content = Box("Content", list, .5f, 1, 0, 0, 800, 0);
		content.pivot = new Vector2(.5f, 1);   // grows down from the list's top
		list.gameObject.AddComponent<ScrollRect>().content = content;
		var a = list.gameObject.AddComponent<AdvertList>();
		a.manifestURL = Environment.GetEnvironmentVariable("ADVERTS_MANIFEST_URL") ?? "";
		a.loading = Box("Loading", list, .5f, .5f, 0, 0, 100, 100).gameObject;
		a.loading.SetActive(false);
		a.defaultAdverts = new[] { Advert(1), Advert(2) };
		Obj("EventSystem").AddComponent<EventSystem>();
	}

	static AdvertList.Advert Advert(int i) => new AdvertList.Advert {
		texture = new Texture2D(800, 300) { name = "advert-" + i },
		urls = new[] { new AdvertList.URLInfo(AdvertList.URLPlatform.Any, "https://example.com/advert-" + i) }
	};
}
