// Scene: pointer input (hit test by depth, drag, enter/exit), the floor, broadcasts by range, shadows.
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using Lantevan;
using Xunit;
using static World;

public class SceneTests {
	/// <summary>
	/// Each pointer callback is written as "name event" to one shared static log, so the order
	/// across entities can be compared; Make does not clear this log, so each test clears it
	/// itself.
	/// </summary>
	public class Probe : Entity {
		public static List<string> log = new List<string>();
		public override void InputEnter(InputState i) => log.Add(name + " enter");
		public override void InputExit(InputState i) => log.Add(name + " exit");
		public override void InputDown(InputState i) => log.Add(name + " down");
		public override void InputUp(InputState i) => log.Add(name + " up");
	}

	[Fact]
	public void PointerHitsTheDeepestEntityAndEntersTheNewOneBeforeLeavingTheOld() {
		Make();
		Probe.log.Clear();
		Ent<Probe>("low");
		// With 1x1 boxes, low spans -.5 to .5 and high spans 0 to 1, so x .3 is inside both; only
		// high, with depth 5, gets the events.
		Ent<Probe>("high", .5f).depth = 5;
		Ent<Probe>("far", 3);
		Pointer(new Vector2(.3f, 0), true);   // over low and high
		Pointer(new Vector2(3, 0), true);     // moved onto far while held
		Pointer(new Vector2(3, 0), false);    // released: far is let go of, then left
		Assert.Equal(new[] { "high enter", "high down", "far enter", "high exit", "far up", "far exit" }, Probe.log);
	}

	[Fact]
	public void DragMovesTheEntityKeepingWhereItWasGrabbed() {
		Make();
		var e = Ent<Entity>("e");
		e.draggable = true;
		// The grab point (.3, .2) is offset from the entity's origin at (0, 0).
		Pointer(new Vector2(.3f, .2f), true);
		Pointer(new Vector2(3, 2), true);
		// The offset is kept, so moving the pointer to (3, 2) puts the entity at (3 - .3, 2 - .2).
		Near(new Vector2(2.7f, 1.8f), e.worldPosition);
	}

	[Fact]
	public void TheFloorGivesThePointUnderTheClosestPointAndCrossings() {
		var s = Make(new Vector2(-4, 0), new Vector2(0, 4), new Vector2(4, 0));   // a tent
		Engine.Frame();
		float angle = 0;
		// A vertical line from (2, 9) meets the right slope of the tent at (2, 2); that slope
		// falls 1 for each 1 across, which gives the angle -π/4.
		Near(new Vector2(2, 2), s.GetFloorPointUnderPoint(new Vector2(2, 9), ref angle));
		Assert.Equal(-Mathf.PI / 4, angle, .001f);
		Near(new Vector2(-4, 0), s.GetFloorPointUnderPoint(new Vector2(-9, 9)));   // beyond an end: that end
		Near(new Vector2(4, 0), s.GetFloorPointUnderPoint(new Vector2(9, 9)));
		// Projecting (-3, 3) onto the left slope from (-4, 0) along (1, 1) gives (-4, 0) + (2, 2).
		Near(new Vector2(-2, 2), s.GetFloorPointClosestToPoint(new Vector2(-3, 3)));
		// The line y = 2 crosses the left slope at x -2 and the right slope at x 2.
		Vector2 a = new Vector2(5, 2), b = new Vector2(-5, 2);
		Assert.True(s.GetFloorPointIntersectingLine(a, b, false, out var first));
		Near(new Vector2(-2, 2), first);   // the first in floor order
		Assert.True(s.GetFloorPointIntersectingLine(a, b, true, out var closest));
		Near(new Vector2(2, 2), closest);   // the closest to the line's start
		// With start and end swapped, the crossing closest to the start is now the left one.
		s.GetFloorPointIntersectingLine(b, a, true, out closest);
		Near(new Vector2(-2, 2), closest);
		// y = 5 is above the peak at 4, so there is no crossing.
		Assert.False(s.GetFloorPointIntersectingLine(new Vector2(-5, 5), new Vector2(5, 5), true, out _));
	}

	[Fact]
	public void BroadcastReachesEntitiesInRangeAndSceneListenersButNotTheSender() {
		var s = Make();
		var from = Ent<Entity>("from");
		var got = new List<string>();
		// Each listener logs the entity's name followed by the message data.
		void Hear(Entity e) => e.Listen("hi", (sender, data) => got.Add(e.name + data));
		Hear(from);
		Hear(Ent<Entity>("near", 2));
		Hear(Ent<Entity>("far", 5));
		s.Listen("hi", (sender, data) => got.Add("scene " + sender.name));
		// With range 3, near at 2 hears, far at 5 does not, and from does not hear its own
		// message; the scene listener gets from as the sender.
		from.Broadcast("hi", "!", 3);
		Hear(Ent<Entity>("late", 1));   // made after the scene listed its entities
		from.Broadcast("hi", "?", 3);
		// The second broadcast reaches late as well as near.
		Assert.Equal(new[] { "scene from", "near!", "scene from", "near?", "late?" }, got);
	}

	[Fact]
	public void ShadowsAreDrawnForEnabledShadowsFadingWithHeight() {
		var s = Make(new Vector2(-9, 0), new Vector2(9, 0));
		var sr = s.GetComponent<ShadowRenderer>();
		sr.shadowLayer = 256;
		// The floor is at y 0, and e sits at y 1 with a collider half a unit high on each side.
		var e = Ent<Entity>("e", 0, 1);   // its collider's bottom is .5 above the floor
		Engine.Frame();
		const BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
		// Reads private fields by reflection: the renderer's property block, then that block's
		// colors dictionary, which holds the colors set on it.
		var props = typeof(ShadowRenderer).GetField("_shadowMaterialProperties", f).GetValue(sr);
		var drawn = (Dictionary<string, Color>)typeof(MaterialPropertyBlock).GetField("colors", f).GetValue(props);
		// No shadow color is set while e's shadow is disabled.
		Assert.Empty(drawn);
		e.shadow.enabled = true;
		Engine.Frame();
		Assert.Equal(.2f * .75f, drawn["_Color"].a, .001f);   // falloff 2: at .5 up, three quarters
	}
}
