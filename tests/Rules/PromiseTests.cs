// Promise: chaining onto a settled promise, rejections caught or passed on, All.
using System;
using Lantevan;
using Xunit;

public class PromiseTests {
	[Fact]
	public void ChainingOntoASettledPromiseSettlesTheChainAtOnce() {
		var p = new Promise<int>();
		p.Resolve(3);
		int got = 0;
		// p is already resolved with 3, so 3 * 2 = 6 reaches got during this call, with no later
		// Resolve.
		p.ThenFunc(v => v * 2).Then(v => got = v);
		Assert.Equal(6, got);
		var r = new Promise<int>();
		r.Reject("no");
		object why = null;
		r.Then(v => got = -1).ThenFunc(null, e => { why = e; return 0; });   // passed on through a step without a handler
		Assert.Equal("no", why);
		// got is still 6 because the rejection skipped the step that would set it to -1.
		Assert.Equal(6, got);
	}

	[Fact]
	public void AHandlerCatchesARejectOrAThrowAndTheNextResolvesWithItsValue() {
		var p = new Promise<int>();
		int got = 0;
		// The reject handler's return value, 7, becomes the value the next step resolves with.
		p.ThenFunc(v => v, e => 7).Then(v => got = v);
		p.Reject("x");
		Assert.Equal(7, got);
		var q = new Promise<int>();
		// The fulfil handler throws, so the reject handler runs instead and gives 9.
		q.ThenFunc(v => throw new Exception(), e => 9).Then(v => got = v);
		q.Resolve(1);
		Assert.Equal(9, got);
	}

	[Fact]
	public void AllResolvesWhenEverySettledWithTheFulfilledValuesInSettleOrder() {
		var ps = new[] { new Promise<int>(), new Promise<int>(), new Promise<int>() };
		var all = Promise<int>.All(ps);
		// ps[2] settles first, so its 3 comes first in the result.
		ps[2].Resolve(3);
		ps[0].Reject("x");
		// The rejected ps[0] counts as settled but adds no value; all stays incomplete while ps[1]
		// is pending.
		Assert.False(all.complete);
		ps[1].Resolve(2);
		Assert.Equal(new[] { 3, 2 }, all.resolvedValue);
	}
}
