// Jobs 12-15 and 17 played through the host's scene set-up: desert, jungle, mountain, snow, testing.
using System.Linq;
using UnityEngine;
using Spine.Unity;
using Lantevan;
using Xunit;

public class DesertToTestingTests {
	static Entity E(string name) => GameObject.Find(name).GetComponent<Entity>();
	static int Count(string text) => Play.lines.Count(l => l.Contains(text));
	static Entity[] Penguins => Object.FindObjectsOfType<Entity>().Where(e => e.GetType().Name == "Penguin").ToArray();
	static Spine.Attachment Hat(Component c) => c.GetComponent<SkeletonAnimation>().skeleton.FindSlot("headwear").attachment;

	// On the part of e that shows (the pool's penguins share a name).
	static void Tap(Entity e) {
		var p = Program.Where(e.gameObject);
		Play.Run("tap " + p.x + " " + p.y, "wait 0.1");
	}

	static bool Seen(Component c) {
		var s = Camera.main.WorldToScreenPoint(c.GetComponent<Collider2D>().bounds.center);
		return s.x > 50 && s.y > 50 && s.x < 974 && s.y < 718;   // well in view
	}

	// As a finger would: waits till the middle of the named entity shows, then taps it.
	static void TapSeen(string name) {
		for (int i = 0; i < 60 && !Seen(E(name)); i++) Play.Run("wait 0.1");
		Play.Run("tap " + name);
	}

	static void Until(string text, params string[] each) {
		for (int i = 0; i < 20 && !Play.Saw(text); i++) Play.Run(each);
		Assert.True(Play.Saw(text));
	}

	[Fact]
	public void DesertFindsTheLizardThreeTimesDancesAndFliesToTheMap() {
		Play.Start("desert", "wait 20", "tap emily", "wait 4", "tap edmond", "wait 8", "tap lizard", "wait 13");
		var lizard = E("lizard");
		var rocks = GameObject.FindGameObjectsWithTag("Rock").Select(g => g.GetComponent<Entity>()).ToArray();
		var wrong = rocks.First(r => r.x != lizard.x);
		Tap(wrong);
		Tap(wrong);   // lifted: the second tap does nothing more
		Play.Run("wait 7");
		Assert.Equal(wrong.x, E("spider").x);
		Assert.Equal(1, Count("[text] StoryText: narrNoLizards"));
		for (int i = 0; i < 3; i++) {   // each find: the rock the lizard hides under
			Tap(rocks.First(k => k.x == lizard.x));
			Play.Run("wait 10");
		}
		Assert.True(Play.Saw("narrfoundLizards"));
		Play.Run("wait 6");
		for (int i = 0; i < 3; i++) Play.Run("tap evdavio", "wait 0.5", "tap evdavio", "wait 10");
		Assert.Equal(3, Count("[sound] steamSFX"));
		Play.Run("wait 2", "tap plane", "wait 12");
		Assert.True(Play.Saw("[anim] plane: desert-take-off") && Play.Saw("[scene] load map"));
	}

	[Fact]
	public void JungleDoesPedrosThreeMissionsAndLeavesToTheMap() {
		Play.Start("jungle", "wait 20", "tap pedro", "wait 8", "tap pedro", "wait 8");
		Until("pedrosMonkeyComplete", "tap HidingMonkey", "wait 4");
		Assert.True(Play.Saw("pedrosMonkeyGotTwo"));
		Play.Run("wait 4", "tap pedro", "wait 8", "tap Polly (2)", "wait 0.3", "tap Polly (2)", "wait 4");   // the second tap: a busy bird
		Assert.Equal(1, Count("[anim] Polly (2): flap"));
		for (int i = 0; i < 20 && !Play.Saw("pedrosParrotComplete"); i++) {   // a bird in view, else a walk left to the plane's perches
			var bird = Object.FindObjectsOfType<Bird>().FirstOrDefault(b => !b.busy && Seen(b));
			Play.Run(bird != null ? "tap " + bird.name : "tap " + (Camera.main.transform.position.x - 6) + " -2", "wait 4");
		}
		Assert.True(Play.Saw("pedrosParrotComplete"));
		Play.Run("wait 4", "tap pedro", "wait 8", "tap vine (1)", "wait 4");
		TapSeen("vine (2)");
		Play.Run("wait 2");
		Assert.Same(E("vine (2)").transform, E("evdavio").transform.parent);
		TapSeen("evdavio");   // lets go
		Play.Run("wait 16", "tap petal (0.1)", "wait 4");   // a petal bursts on the way, then is a bud again
		Assert.True(Play.Saw("pedrosVineComplete") && Play.Saw("[sound] puffSFX"));
		Assert.Equal(3, E("flower (0)").GetComponent<Flower>()._petals.Count);
		Play.Run("tap plane", "wait 20");
		Assert.True(Play.Saw("[anim] plane: Exit") && Play.Saw("[scene] load map"));
	}

	[Fact]
	public void MountainClimbsEchoesWatchesBirdsAndFliesAllFourToTheMap() {
		Play.Start("mountain", "wait 2", "tap daddydog", "wait 0.3", "tap daddydog", "wait 0.5");   // the second: busy
		var m = Object.FindObjectOfType<MountainScene>();
		Assert.Equal(1, Count("[sound] icePickAudio"));
		Assert.True(m._rocks.All(r => r.activeSelf && r.GetComponent<Rigidbody2D>().velocity.y != 0));
		Play.Run("wait 1.5", "tap daddydog", "wait 1.5", "tap daddydog", "wait 20", "tap danny", "wait 8", "tap evdavio", "wait 10");
		Assert.True(Play.Saw("narrEvdavioEcho") && Play.Saw("narrBirdIntro"));
		TapSeen("bird (0)");
		Play.Run("wait 0.2", "tap bird (0)", "wait 4");   // the second: a busy bird
		TapSeen("bird (1)");
		Play.Run("wait 4");
		TapSeen("bird (0)");
		Play.Run("wait 6");
		Assert.Equal(3, Count("[sound] squawkSFX"));   // one loop each
		Assert.True(Play.Saw("narrBirdThree"));
		Play.Run("drag draggableClouds (2) 8.5 4.5");
		Assert.True(m.darkenSceneOverlay.color.a > .2f);
		Play.Run("tap daddy", "wait 6", "tap plane", "wait 4");
		Assert.Equal(4, E("plane").GetComponentsInChildren<Character>().Length);
		Play.Run("wait 8");
		Assert.True(Play.Saw("[anim] plane: mountain-take-off") && Play.Saw("[scene] load map"));
	}

	[Fact]
	public void MountainPlaysWithItsCloudRootLeftUnassigned() {
		Play.Start("mountain");
		Object.FindObjectOfType<MountainScene>().cloudRoot = null;   // before its first frame
		Play.Run("wait 2", "tap daddydog", "wait 1");
		Assert.Equal(1, Count("[sound] icePickAudio"));
	}

	[Fact]
	public void SnowBringsUpEightPenguinsSendsThreeBackSwapsHatsAndLeaves() {
		void Suzy(string story, string then) {   // a penguin waddling in front of her takes a tap: again
			Until(story, "tap suzy", "wait 0.5");
			Play.Run(then);
		}
		Play.Start("snow", "wait 12");
		Suzy("meetingOne", "wait 4.5");
		Suzy("meetingTwo", "wait 7.5");
		Suzy("findPenguins", "wait 4.5");
		Until("narrThree", "tap hole", "wait 0.3");
		Play.Run("tap hole", "wait 2");
		Assert.Equal(4, Penguins.Length);   // the second tap came while the first was jumping
		Until("enoughPenguins", "tap hole", "wait 2");
		Assert.Equal(8, Penguins.Length);
		Play.Run("wait 9");
		Suzy("tooManyPenguins", "wait 4.5");
		for (int i = 0; i < 9 && !Play.Saw("perfectNumberOfPenguins"); i++) {   // a penguin in view
			var seen = Penguins.FirstOrDefault(e => !e.busy && Seen(e));
			if (seen != null) Tap(seen);
			Play.Run("wait 2");
		}
		Assert.Equal(5, Penguins.Length);
		Play.Run("wait 3");
		Suzy("PenguinHat", "wait 4.5");
		var p = Penguins.Single(e => Hat(e) != null);
		Tap(p);
		Play.Run("wait 2");
		Assert.Null(Hat(p));
		Assert.Contains(E("suzy").GetComponent<Character>().wornItems, i => i.name == "suzyHat");
		Play.Run("wait 16", "tap plane", "wait 9");
		Assert.Equal(8, Count(": fallover"));
		Assert.True(Play.Saw("[scene] load map"));
	}

	[Fact]
	public void TestingSnortsTwiceAndPutsTheSpriteIntoTheSlot() {
		Play.Start("testing", "wait 1", "tap evdavioNew", "wait 0.15");
		Assert.Equal(1, Count("[anim] evdavioNew: snort"));
		Play.Run("wait 0.1");   // 0.2 s after the first, to the frame
		Assert.Equal(2, Count("[anim] evdavioNew: snort"));
		Play.Run("click ChangeOutfitButton");
		var t = Object.FindObjectOfType<SpineTesting>();
		Assert.Equal(t.bodysprite.name, t.GetComponent<SkeletonAnimation>().skeleton.FindSlot("body").attachment.Name);
		Assert.Equal("jump", t.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Name);
	}
}
