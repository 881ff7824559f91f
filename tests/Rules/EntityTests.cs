// Entity and Character: physics on the floor, walking to waypoints, tweens, own scripts, animations, wearing.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Spine.Unity;
using Lantevan;
using Xunit;
using static World;

public class EntityTests {
	[Fact]
	public void CharacterWalksUpASlopeToItsWaypointAndCallsBackOnce() {
		Make(new Vector2(-10, -2), new Vector2(10, 2));   // the floor is y = x / 5
		var c = Ent<Character>("c", -5, -1);
		c.gravity = c.collides = c.orientateToFloor = true;
		int calls = 0;
		Run(.1f);
		// The target's y of 5 is not used: the walk ends on the floor at x = 3, where y = 3 / 5 =
		// 0.6.
		c.WalkTo(new Vector2(3, 5), 5, 0, _ => calls++);
		Run(.5f);
		Assert.InRange(c.x, -3f, -2f);   // walking at 5 units a second, not there at once
		// While walking, the character stays on the floor line y = x / 5.
		Assert.Equal(c.x / 5, c.y, .02f);
		Assert.Equal(Mathf.Atan2(1, 5), c.rotation, .001f);   // turned to the slope
		Run(2);
		Near(new Vector2(3, .6f), c.worldPosition, .21f);
		// After 2.5 seconds the character stands at (3, 0.6), and the callback has fired exactly
		// once.
		Assert.Equal(1, calls);
	}

	[Fact]
	public void GravityLandsAnEntityOnTheFloor() {
		Make(new Vector2(-10, 0), new Vector2(10, 0));
		var e = Ent<Entity>("e", 0, 5);
		e.gravity = e.collides = true;
		Run(.5f);
		// Half a second after starting at y = 5 it is still falling, between 2.5 and 4.
		Assert.InRange(e.y, 2.5f, 4);
		Run(1);
		Assert.Equal(0, e.y);
		// On landing, both the height and the vertical speed are set to exactly 0.
		Assert.Equal(0, e.velocity.y);
	}

	[Fact]
	public void TweenWaitsItsDelayFollowsItsEasingOnScaledTimeAndEndsOnItsValue() {
		Make();
		var e = Ent<Entity>("e");
		int done = 0;
		// The arguments are the target, the duration of 1 second, the easing, a 0.5-second delay
		// and the completion callback.
		e.SetPosition(new Vector2(4, 0), 1, Ease.In, .5f, () => done++);
		Run(.5f);
		// Nothing moves during the delay.
		Assert.Equal(0, e.x, .01f);
		Run(.5f);
		Assert.Equal(1, e.x, .1f);   // half the time, a quarter of the way with Ease.In
		Time.timeScale = 0;
		Run(1);
		// With timeScale at 0, a further second of play leaves it at 1, so tweens run on scaled
		// time.
		Assert.Equal(1, e.x, .1f);
		Time.timeScale = 1;
		Run(.6f);
		// The tween ends exactly on its target and calls back once.
		Assert.Equal(4, e.x);
		Assert.Equal(1, done);
	}

	[Fact]
	public void AnInstantSetCancelsRunningTweensOfItsKindOnly() {
		Make();
		var e = Ent<Entity>("e");
		// SetPosition returns the entity, which lets the scale tween be chained onto it.
		e.SetPosition(new Vector2(4, 0), 1).SetScale(new Vector2(3, 3), 1);
		Run(.5f);
		e.SetPosition(new Vector2(-1, 0));
		Run(.6f);
		Assert.Equal(-1, e.x);
		// The instant move stopped the position tween, but the scale tween still reached 3.
		Assert.Equal(3, e.scale.x);
	}

	[Fact]
	public void AnEntitysOwnScriptActsOnItWithoutATarget() {
		Make();
		var e = Ent<Entity>("e");
		var other = Ent<Entity>("other");
		e.Run(new Script().Move(1, 2));
		Engine.Frame();
		Near(new Vector2(1, 2), e.position);
		// The script moves only its owner. The other entity stays at the origin.
		Near(Vector2.zero, other.position);
	}

	[Fact]
	public void PlayAnimCallsBackOnceWhenThatAnimationCompletes() {
		Make();
		var e = Ent<Entity>("e", spine: true);
		var got = new List<string>();
		Engine.Frame();
		e.PlayAnim("jump", false, got.Add);
		e.PlayAnim("wave", false, got.Add);   // replaces jump and its callback
		Run(.5f);
		Assert.Empty(got);
		Run(.6f);
		// The wave one-shot ends between 0.5 and 1.1 seconds after it starts, and only its own
		// callback runs.
		Assert.Equal(new[] { "wave" }, got);
		Assert.Equal("idle", e.currentAnimation);   // a finished one-shot returns to the loop
		e.PlayAnim("run", true, got.Add);
		Run(2.5f);
		// Within 2.5 seconds the looping run calls back once and keeps playing.
		Assert.Equal(new[] { "wave", "run" }, got);
		Assert.Equal("run", e.currentAnimation);
	}

	[Fact]
	public void AnimationEventsReachTheSceneAndALegacyClipCallsBackWhenItStops() {
		var s = Make();
		var spine = Ent<Entity>("bird", spine: true);
		// A Spine event at 0.5 seconds named "landed" reaches the listener registered on the scene
		// below.
		spine.GetComponent<SkeletonAnimation>().skeleton.Data.AddEvent("land", .5f, "landed");
		var g = new GameObject("plane");
		var clip = new AnimationClip { name = "crash", length = 1 };
		// The legacy clip's event calls Broadcast at 1 second with "plane_crash", which reaches
		// the listener under that name.
		clip.AddEvent(new AnimationEvent { time = 1, functionName = "Broadcast", stringParameter = "plane_crash" });
		g.AddComponent<Animation>().AddClip(clip, "crash");
		var plane = g.AddComponent<Entity>();
		var got = new List<string>();
		s.Listen("landed", (from, d) => got.Add(from.name + " landed"));
		s.Listen("plane_crash", (from, d) => got.Add(from.name + " crashed"));
		spine.PlayAnim("land");
		plane.PlayAnim("crash", false, got.Add);
		Run(1.1f);
		// The order follows time: the bird's event at 0.5 seconds, then the plane's event at 1,
		// then the clip's completion callback.
		Assert.Equal(new[] { "bird landed", "plane crashed", "crash" }, got);
	}

	[Fact]
	public void WearingReplacesTheSlotsItemAndFootItemsPutOnShoes() {
		Make();
		var c = Ent<Character>("c");
		var sa = c.GetComponent<SkeletonAnimation>();
		var d = sa.skeleton.Data;
		d.AddSlot("hat");
		d.AddSlot("front foot");
		d.AddBone("front foot");
		d.AddBone("back foot");
		// Initialize is called again so the skeleton picks up the slots and bones just added.
		sa.Initialize(d);
		Engine.Frame();
		WearableItemData Item(string name, string slot) {
			var s = Sprite.Create(new Texture2D(10, 10), new UnityEngine.Rect(0, 0, 10, 10), Vector2.zero);
			s.name = name;
			return WearableItemData.Create(s, slot);
		}
		var cap = Item("cap", "hat");
		var crown = Item("crown", "hat");
		var boot = Item("boot", "front foot");
		c.Wear(new[] { cap, crown, boot }, true);
		// Cap and crown share the hat slot, so the later crown replaces the cap.
		Assert.Equal(new[] { crown, boot }, c.wornItems);
		Assert.Equal("crown", sa.skeleton.FindSlot("hat").attachment.Name);
		Engine.Frame();
		// The shoe state and the -90 turn of the back foot show only after a frame has run.
		Assert.True(c.IsWearingShoes());
		Assert.Equal(-90, sa.skeleton.FindBone("back foot").Rotation);
		c.Wear(new[] { cap });   // not appended: the others come off
		Assert.Equal(new[] { cap }, c.wornItems);
		Assert.Null(sa.skeleton.FindSlot("front foot").attachment);
		c.Wear(new[] { boot });   // shoes put on a second time come off with one call
		c.SetWearingShoes(false);
		sa.skeleton.FindBone("back foot").Rotation = 0;
		Engine.Frame();
		// With shoes off, nothing turns the back foot again after it is reset to 0.
		Assert.Equal(0, sa.skeleton.FindBone("back foot").Rotation);
	}
}
