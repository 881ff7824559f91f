// Tweens: cancel by type, the list, keyframes, eases (delay and easing are shown through Entity).
using System;
using System.Collections.Generic;
using UnityEngine;
using Lantevan;
using Xunit;
using static World;

public class TweenTests {
	[Fact]
	public void AddingATweenCancelsThoseOfItsTypeWhichEndWithoutCallingBack() {
		var got = new List<string>();
		// Each tween goes from 0 to 1 with an empty value callback, and its completion logs its
		// name; the call returns the new list head.
		Tween Add(Tween list, int type, float duration, string name) =>
			Tween.AddTweenedValue(list, new TweenedFloat(), 0f, 1f, duration, null, 0, type, v => { }, () => got.Add(name));
		var list = Add(null, 2, 2, "d");
		list = Add(list, 1, 1, "a");
		list = Add(list, 0, 1, "b");   // type 0 cancels nothing
		list = Add(list, 1, 2, "c");   // cancels a
		// After 1 s only b has ended; a was cancelled and never calls back.
		list = Tween.UpdateTweenList(list, 1);
		Assert.Equal(new[] { "b" }, got);
		list = Tween.UpdateTweenList(list, 1);
		Assert.Equal(new[] { "b", "c", "d" }, got);
		// Once every tween has ended, the list is null.
		Assert.Null(list);
	}

	[Fact]
	public void KeyframesAreSpacedByDistance() {
		Vector2 at = default;
		var frames = new[] { new Vector2(0, 0), new Vector2(3, 0), new Vector2(3, 4) };
		// The legs are 3 and 4 long, 7 in all, so over a duration of 1 the first leg ends at 3/7.
		var list = Tween.AddKeyframedValue(null, new KeyframedVec2(), frames, 1, null, 0, 0, v => at = v, null);
		Tween.UpdateTweenList(list, 3 / 7f);
		Near(frames[1], at);
		Tween.UpdateTweenList(list, .5f - 3 / 7f);
		// At .5, the point is 3.5 along the path, which is .5 into the second leg.
		Near(new Vector2(3, .5f), at);
		// Running past the end leaves the value at the last frame.
		Tween.UpdateTweenList(list, 1);
		Near(frames[2], at);
	}

	[Fact]
	public void EasesRunFromZeroToOneInTheirShapes() {
		foreach (var f in new Func<float, float>[] { Ease.None, Ease.In, Ease.Out, Ease.InOut, Ease.BounceIn, Ease.BounceOut, Ease.BounceInOut }) {
			Assert.Equal(0, f(0), .0001f);
			Assert.Equal(1, f(1), .0001f);
		}
		Assert.Equal(.25f, Ease.In(.5f));
		Assert.Equal(.75f, Ease.Out(.5f));
		// InOut is symmetric: .125 at .25 and 1 - .125 at .75.
		Assert.Equal(.125f, Ease.InOut(.25f));
		Assert.Equal(.875f, Ease.InOut(.75f));
		Assert.Equal(.75f, Ease.BounceOut(1.5f / 2.75f), .0001f);
		// At the mirrored point BounceIn gives .25, one minus BounceOut's .75.
		Assert.Equal(.25f, Ease.BounceIn(1 - 1.5f / 2.75f), .0001f);
	}
}
