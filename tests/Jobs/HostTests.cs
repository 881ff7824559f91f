using Lantevan;
using Xunit;
using Object = UnityEngine.Object;

public class HostTests {
	[Fact]
	public void AStartedSceneRunsItsStartOnTheHostsSetUp() {
		Play.Start("home", "wait 0.5");
		var home = Object.FindObjectOfType<HomeScene>();
		Assert.Same(home, App.scene);
		Assert.True(home.busy);
		Assert.True(Play.Saw("[text] StoryText: narrIntoCar"));
		Assert.True(Play.Saw("[scene] load ui (Additive)"));
	}
}
