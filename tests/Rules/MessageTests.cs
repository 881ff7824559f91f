// MessageListener and PendingMessage (the message a script waits for).
using System.Collections.Generic;
using Lantevan;
using Xunit;

public class MessageTests {
	[Fact]
	public void ListenersOfTheMessageRunInOrderAddedEvenWhileHandling() {
		var l = new MessageListener();
		var got = new List<string>();
		// This listener adds a third listener for "m" while "m" is being handled; the assert shows
		// the new one still runs in this same Handle call, after the second.
		l.AddListener("m", (s, d) => { got.Add("1" + d); l.AddListener("m", (s2, d2) => got.Add("late")); });
		l.AddListener("m", (s, d) => got.Add("2" + d));
		// A listener for "n" is not called by an "m" message.
		l.AddListener("n", (s, d) => got.Add("n"));
		l.Handle("m", null, "!");
		Assert.Equal(new[] { "1!", "2!", "late" }, got);
	}

	[Fact]
	public void AWaitedMessageMatchesExactlyOnlyOnceTheWaitHasBegun() {
		bool done = false;
		var s = new ScriptState(new Script().Wait("Go").Run(() => done = true), null);
		s.ReceivedMessage("Go");   // before the wait: missed
		s.Update(0);
		// "go" differs from "Go" only in case, and it still does not end the wait.
		s.ReceivedMessage("go");
		s.Update(0);
		Assert.False(done);
		s.ReceivedMessage("Go");
		s.Update(0);
		Assert.True(done);
	}
}
