// The script engine: deferred waits, message waits, Anim blocks, runs over several targets, Append, busy, filters.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Spine.Unity;
using Lantevan;
using Xunit;
using static World;

public class ScriptTests {
	[Fact]
	public void DeferredWaitsLetTheScriptGoOnAndWaitAllWaitsForTheLatestEndOrTheirTasks() {
		var s = Make();
		var story = new Promise<int>();
		var log = new List<string>();
		// The two deferred waits do not hold the script, so "a" logs at once; WaitAll then holds
		// until the later end, at 2 s, before "b".
		s.Run(new Script().DeferWait(2).Run(() => log.Add("a")).DeferWait(1).WaitAll().Run(() => log.Add("b")));
		// DeferWait() with no time defers a wait on the task from RunWaitable, so "c" logs at once
		// and "d" waits until story resolves.
		s.Run(new Script().RunWaitable(() => story).DeferWait().Run(() => log.Add("c")).WaitAll().Run(() => log.Add("d")));
		Run(1.5f);
		// The order between the two scripts is not asserted, so the log is sorted before
		// comparing.
		Assert.Equal(new[] { "a", "c" }, log.OrderBy(l => l));
		// The total is now 2.1 s, past the 2 s deferred wait.
		Run(.6f);
		Assert.Equal("b", log[2]);
		story.Resolve(1);
		Engine.Frame();
		Assert.Equal("d", log[3]);
	}

	[Fact]
	public void MessageWaitsEndWhenTheMessageReachesTheEntityOrTheScene() {
		var s = Make();
		var e = Ent<Entity>("e");
		var other = Ent<Entity>("other");
		var log = new List<string>();
		e.Run(new Script().Wait("go").Run(() => log.Add("entity")));
		s.Run(new Script().Wait("go").Run(() => log.Add("scene")));
		// "stop" matches neither wait; "go" is broadcast .5 s later, between the first .3 s run
		// and the end of the second.
		other.Run(new Script().Broadcast("stop").Wait(.5f).Broadcast("go"));
		Run(.3f);
		Assert.Empty(log);
		Run(.3f);
		// One broadcast from another entity ends both the entity's wait and the scene's wait.
		Assert.Equal(2, log.Count);
	}

	[Fact]
	public void AnAnimBlockTweensTheTransformsAfterItUntilAWaitHoldsForIt() {
		Make();
		var e = Ent<Entity>("e");
		// The block lasts 1 s after a .5 s delay; at 1.2 s, which is .7 s into the tween, x is
		// about 2 × .7 = 1.4.
		e.Run(new Script().Anim(1, null, .5f).Position(2, 0).Wait().Position(5, 0));
		Run(.4f);
		Assert.Equal(0, e.x, .01f);
		Run(.8f);
		Assert.Equal(1.4f, e.x, .1f);   // .7 s after its delay
		Run(.4f);
		Assert.Equal(5, e.x);   // after the wait, no block: set at once
	}

	[Fact]
	public void RunsOverSeveralTargetsHoldForTheLongestAnimationAndForEveryTask() {
		var s = Make();
		// Both entities are tagged "pig", but only b's skeleton is given a "wave" animation, 2 s
		// long.
		var a = Ent<Entity>("a", spine: true);
		var b = Ent<Entity>("b", spine: true);
		a.gameObject.tag = b.gameObject.tag = "pig";
		b.GetComponent<SkeletonAnimation>().skeleton.Data.AddAnimation("wave", 2);
		var tasks = new Dictionary<Entity, Promise<int>>();
		var log = new List<string>();
		s.Run(new Script().TargetTag("pig").PlayAnim("wave").Wait().Run(() => log.Add("waved"))
			.RunWaitable(e => tasks[e] = new Promise<int>()).Wait().Run(() => log.Add("done")));
		Run(1.5f);
		Assert.Empty(log);
		Run(.6f);
		Assert.Equal(new[] { "waved" }, log);
		tasks[b].Resolve(1);
		Engine.Frame();
		// Resolving only b's task does not end the wait.
		Assert.Single(log);
		tasks[a].Resolve(1);
		Engine.Frame();
		Assert.Equal(new[] { "waved", "done" }, log);
	}

	[Fact]
	public void AppendAddsTheOtherScriptsStepsAfterItsOwn() {
		var log = new List<int>();
		var tail = new Script().Run(() => log.Add(2));
		// A single Update(0) runs both Run steps, the own one first and then the appended one.
		new ScriptState(new Script().Run(() => log.Add(1)).Append(tail), null).Update(0);
		Assert.Equal(new[] { 1, 2 }, log);
	}

	[Fact]
	public void SetBusyMarksTheCurrentTargetsAndTargetReplacesThem() {
		Make();
		var e = Ent<Entity>("e");
		var f = Ent<Entity>("f");
		// The first SetBusy marks e, the entity running the script; Target(f) replaces the
		// targets, so the later SetBusy calls change only f.
		e.Run(new Script().SetBusy(true).Target(f).SetBusy(true).Wait(1).SetBusy(false));
		Engine.Frame();
		Assert.True(e.busy && f.busy);
		Run(1.1f);
		Assert.True(e.busy);
		Assert.False(f.busy);
	}

	[Fact]
	public void FilterKeepsTheMatchingTargetsAndAMissingNameLeavesNone() {
		Make();
		var a = Ent<Entity>("a", -1);
		var b = Ent<Entity>("b", 1);
		a.gameObject.tag = b.gameObject.tag = "pig";
		// The filter keeps only b (x 1 > 0), so a is not moved; Target("nobody") leaves no
		// targets, so Move(0, 5) changes nothing and b stays at y 1.
		a.Run(new Script().TargetTag("pig").Filter(e => e.x > 0).Move(0, 1).Target("nobody").Move(0, 5));
		Engine.Frame();
		Assert.Equal(0, a.y);
		Assert.Equal(1, b.y);
	}
}
