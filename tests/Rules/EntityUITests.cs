// EntityUI: tweens on unscaled time, an instant set cancels its kind.
using UnityEngine;
using Lantevan;
using Xunit;
using static World;

public class EntityUITests {
	[Fact]
	public void TweensRunWhilePausedAndAnInstantSetCancelsItsKind() {
		Make();
		var e = Rect("e").gameObject.AddComponent<EntityUI>();
		int done = 0;
		Time.timeScale = 0;
		e.SetPosition(new Vector2(100, 0), 1, null, 0, () => done++).SetScale(new Vector2(2, 2), 1);
		Run(.5f);
		e.SetScale(new Vector2(3, 3));
		Run(.6f);
		Near(new Vector2(100, 0), e.position);
		Assert.Equal(1, done);
		Assert.Equal(3, e.scale.x);
	}
}
