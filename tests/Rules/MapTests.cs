// Map: destinations, landing spots, the plane's flight.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Lantevan;
using Xunit;
using static World;

public class MapTests {
	// A map at (2, 0); the desert spot is a 1 x 1 box at world (6, 3) landing half a unit below its centre.
	static Map MakeMap(out MapDestination desert) {
		Make();
		var map = Ent<Map>("map", 2, 0);
		map.plane = Ent<Entity>("plane", 0, 0, parent: map.transform);
		map.cross = Ent<Entity>("cross", 0, 0, parent: map.transform);
		var spot = new GameObject("spot");
		spot.transform.position = new Vector3(6, 3);
		desert = new MapDestination { collider = spot.AddComponent<BoxCollider2D>(), scene = "Desert", landingOffset = new Vector2(0, -.5f) };
		// The snow spot is a default box at the world origin, away from the points tested below.
		map.destinations = new[] { new MapDestination { collider = new GameObject("x").AddComponent<BoxCollider2D>(), scene = "snow" }, desert };
		Engine.Frame();
		return map;
	}

	[Fact]
	public void DestinationsAreFoundByCaseFreeSceneNameOrUnderAMapPoint() {
		var map = MakeMap(out var desert);
		// Scene names are matched without regard to case.
		Assert.Same(desert, map.GetDestinationForScene("DESERT"));
		Assert.Null(map.GetDestinationForScene("jungle"));
		Assert.Same(desert, map.GetDestinationUnderPoint(new Vector2(4, 3.3f)));   // world (6, 3.3)
		// Map point (6, 3) is world (8, 3), outside the desert box, which spans 5.5 to 6.5 across.
		Assert.Null(map.GetDestinationUnderPoint(new Vector2(6, 3)));
		// The landing spot at world (6, 2.5) minus the map's origin at (2, 0) gives map point (4,
		// 2.5).
		Near(new Vector2(4, 2.5f), map.GetLandingPositionForDestination(desert));
	}

	[Fact]
	public void ThePlaneFliesToTheLandingSpotGlidesOntoItAndCallsBackOnce() {
		var map = MakeMap(out var desert);
		map.plane.position = Vector2.zero;
		var arrived = new List<MapDestination>();
		map.FlyTo(desert, arrived.Add);
		Run(1);
		// After one second the plane is still flying.
		Assert.Empty(arrived);
		Run(5);
		Assert.Equal(new[] { desert }, arrived);
		Near(new Vector2(4, 2.5f), map.plane.position);
		// Six seconds in, the callback has fired exactly once, and the plane sits on the landing
		// point at three-quarter scale.
		Assert.Equal(.75f, map.plane.scale.x, .001f);
	}
}
