// Vehicle: seats recorded by name; boarding and leaving (SceneBase).
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Lantevan;
using Xunit;
using static World;

public class VehicleTests {
	/// <summary>
	/// Ride makes SceneBase's boarding and exit methods callable from the test.
	/// </summary>
	public class Ride : SceneBase {
		public void Board(Character c, Entity v, System.Action<Character, Entity> done) => BoardVehicle(c, v, done);
		public void Leave(Character c) => ExitVehicle(c);
	}

	[Fact]
	public void SeatsAreRecordedByNameAndARiderLeavesToTheFloorAndBoardsBackToItsSeat() {
		var s = Make<Ride>(new Vector2(-9, 0), new Vector2(9, 0));
		var car = Ent<Entity>("car", 3, 0);
		var kid = Ent<Character>("kid", .5f, .5f, parent: car.transform);
		kid.depth = 7;
		var v = car.gameObject.AddComponent<Vehicle>();
		// The given position (9, 9) is replaced: after a frame there is one seat entry, at kid's
		// local position (.5, .5).
		v.passengers = new List<PassengerInfo> { new PassengerInfo(kid) { position = new Vector2(9, 9) } };
		Engine.Frame();
		Assert.Single(v.passengers);
		Near(new Vector2(.5f, .5f), v.GetPositionForPassenger(kid));
		s.Leave(kid);
		Run(1);
		Assert.Null(kid.transform.parent);
		// Leaving puts kid on the floor under its seat: car x 3 + .5, y 0.
		Near(new Vector2(3.5f, 0), kid.worldPosition);
		kid.worldPosition = new Vector2(-2, 0);
		int boarded = 0;
		s.Board(kid, car, (c, car2) => boarded++);
		Run(.3f);
		Assert.Null(kid.transform.parent);   // walking to the floor under its seat first
		Run(2);
		Assert.Same(car.transform, kid.transform.parent);
		Near(new Vector2(.5f, .5f), kid.position);
		// Boarding keeps kid's depth of 7, and the callback runs once.
		Assert.Equal(7, kid.depth);
		Assert.Equal(1, boarded);
	}
}
