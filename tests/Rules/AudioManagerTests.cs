// AudioManager: a full pool steals the most complete source, looping ones last.
using UnityEngine;
using Xunit;
using static World;

public class AudioManagerTests {
	[Fact]
	public void AFullPoolStealsTheMostCompleteSourceCountingLoopsAsNotBegun() {
		Make();
		var m = new AudioManager(new GameObject("audio"), 3);
		AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 100), 1, 100, false);
		var loop = m.Play(Clip("loop", 1), 1, true);
		var b = m.Play(Clip("b", 10));
		var c = m.Play(Clip("c", 2));
		Run(.9f);
		Assert.Same(c, m.Play(Clip("d", 5)));   // c 45% through, b 9%, the loop 90% but counted 0
		Assert.Same(b, m.Play(Clip("e", 5)));
		Assert.Equal("loop", loop.clip.name);
	}
}
