// Jobs 7-11 played through the host's scene set-up: road, map, road fly-by, road end, muddy puddles.
using UnityEngine;
using Lantevan;
using Xunit;

public class RoadToMuddyTests {
	/// <summary>
	/// The cast runs on every read, so it throws InvalidCastException if the running app is not an
	/// EvdavioWorldApp.
	/// </summary>
	static EvdavioWorldSave Save => ((EvdavioWorldApp)App.instance).save;
	/// <summary>
	/// GameObject.Find returns null when no active object has that name, so a missing object fails
	/// here with a NullReferenceException.
	/// </summary>
	static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

	// The map with the plane at `at` and these places visited, before its first frame.
	static void Map(string at, params string[] visited) {
		Play.Start("map");
		Save.lastDestinationId = at;
		// The save counts distinct names, so listing the landing place again among the visited
		// ones does not raise the count.
		foreach (var v in visited) Save.AddVisitedLocation(v);
	}

	static void Until(string scene) {
		// Each pass plays a tenth of a second, so the wait is capped at 200 passes, or 20 seconds
		// of play. The trailing space in the pattern makes "load road " match "load road (Single)"
		// but not "load road-end".
		for (int i = 0; i < 200 && !Play.Saw("[scene] load " + scene + " "); i++) Play.Run("wait 0.1");
		// Checked again after the loop so that a scene that never loads fails the test rather than
		// simply ending the wait.
		Assert.True(Play.Saw("[scene] load " + scene + " "));
	}

	[Fact]
	public void RoadBreaksDownTheRabbitFixesTheCarAndAllFourFlyToTheMap() {
		Play.Start("road", "wait 0.5", "drag car 0 3");
		Assert.True(Find<Entity>("car").y > -.2f);   // steered up to the road's top
		Assert.Equal(GameObject.Find("foreground").transform.position.x, 2 * GameObject.Find("background").transform.position.x, 2);   // the back at half speed
		Play.Run("wait 8", "tap car", "wait 20", "tap rabbit", "wait 10", "tap plane", "wait 1", "tap plane", "wait 4");
		Assert.True(Play.Saw("[sound] bonnetOpenSFX"));
		// Four Character components under the plane means all four riders are parented to it
		// before take-off.
		Assert.Equal(4, Find<Entity>("plane").GetComponentsInChildren<Character>().Length);
		Play.Run("wait 10");
		// Assert.Single with an expected value counts only the equal lines. It fails if the sound
		// was logged twice or never, whatever else was printed.
		Assert.Single(Play.lines, "[sound] roadEnding");   // told once
		Assert.True(Play.Saw("[anim] plane: plane-takeoff") && Play.Saw("[scene] load map"));
	}

	[Fact]
	public void MapFliesToATappedPlaceSavesItAsVisitedAndLoadsIt() {
		Play.Start("map", "wait 1", "tap road-end", "wait 1");   // the plane's own place: nothing
		Assert.False(Play.Saw("pokeClip"));
		Play.Run("tap desert", "wait 1");
		Assert.True(Find<LineRenderer>("map").enabled);   // the trail
		Until("desert");
		Assert.True(Play.Saw("[text] StoryText: introStory"));
		// Desert is the only place added, so the count is 1 and it is also the saved landing
		// place.
		Assert.Equal(("desert", 1), (Save.lastDestinationId, Save.visitedLocationsCount));
	}

	[Fact]
	public void TheRoadBeforeTheOthersAreVisitedIsTheFlyByWhichReturnsToTheMap() {
		// Only the desert is visited, which is the case that turns the road-end tap into the
		// fly-by.
		Map("desert", "desert");
		Play.Run("wait 1", "tap road-end");
		Until("road-fly-by");
		Assert.True(Play.Saw("whereNextStory"));
		Play.Run("wait 5");
		Assert.True(Play.Saw("[anim] rabbit: jump") && Play.Saw("[scene] load map"));
		// Still 1 after the fly-by, so flying over the road does not record a visit.
		Assert.Equal(1, Save.visitedLocationsCount);
	}

	[Fact]
	public void RoadEndAfterAllFourPlacesFixesTheCarAndDrivesToMuddy() {
		// With all four places visited, the same road-end tap loads the road-end scene instead of
		// the fly-by.
		Map("snow", "desert", "jungle", "mountain", "snow");
		Play.Run("wait 1", "tap road-end");
		Until("road-end");
		Play.Run("wait 1", "tap evdavio", "wait 4");   // a tap while the plane lands: nothing
		// Nothing about the trip around the world is said before the rabbit is tapped.
		Assert.True(Play.Saw("goHomeStory") && !Play.Saw("fly-by") && !Play.Saw("Around"));
		Play.Run("tap rabbit", "wait 6", "tap mummy", "wait 8", "tap car", "wait 3");
		Assert.True(Play.Saw("narrAroundTheWorld") && Play.Saw("narrFixed") && Play.Saw("[anim] rabbit: wave"));
		Assert.Equal(4, Find<Car>("car").GetComponentsInChildren<Character>().Length);
		Play.Run("wait 5");
		Assert.True(Play.Saw("[scene] load muddy"));
	}

	[Fact]
	public void MuddyPuddlesBringOutTheAnimalsThenTheEndCardAndHome() {
		Play.Start("muddy", "wait 9", "tap evdavio", "wait 1");   // Evdavio before Daddy: nothing
		Assert.False(Play.Saw("MuddyPuddles"));
		Play.Run("tap daddy", "wait 4", "tap evdavio", "wait 0.5", "tap muddy puddle (0)", "wait 8");   // the walk's own puddle: no early jump
		Assert.Single(Play.lines, "[anim] evdavio: jump");
		var animals = new[] { "lizard", "bird", "monkey" };
		// Puddles 1 to 4 are tapped in turn, and after each of the first three the animal it
		// brought out is tapped. For example, i = 2 taps "muddy puddle (2)" and then "bird", while
		// i = 4 taps the last puddle and only waits a second.
		for (int i = 1; i < 5; i++) Play.Run("tap muddy puddle (" + i + ")", "wait 5", i < 4 ? "tap " + animals[i - 1] : "wait 1");
		// An alpha of exactly 1 means the end card has faded fully in.
		Assert.Equal(1, Find<CanvasGroup>("EndCard").alpha);
		Assert.True(Play.Saw("lizardSFX") && Play.Saw("squawkSFX") && Play.Saw("monkeySFX") && Play.Saw("[anim] penguin: squawk"));
		Assert.True(Play.Saw("[anim] evdavio: laugh-fall"));
		Play.Run("wait 5");
		Assert.True(Play.Saw("[scene] load garden"));
	}
}
