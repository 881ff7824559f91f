// Camera2D: bounds, zoom, follow, shake, fade.
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Lantevan;
using Xunit;
using static World;

public class Camera2DTests {
	[Fact]
	public void BoundsShrinkTheViewToFitAndKeepItInside() {
		var s = Make();
		var c = Camera.main;
		s.camera2d.bounds = new UnityEngine.Rect(-10, -5, 20, 8);
		// The orthographic size is half the height of the bounds.
		Assert.Equal(4, c.orthographicSize, .001f);   // 8 high
		s.camera2d.position = new Vector2(100, 0);
		Near(new Vector2(10, 0), s.camera2d.position);   // the point is kept in the bounds
		// The centre is pulled left until the view's right edge meets x = 10, so x = 10 minus the
		// half-width of 4 times the aspect. The y of -1 is the middle of the bounds, -5 + 8 / 2.
		Near(new Vector2(10 - 4 * c.aspect, -1), c.transform.position);   // and the view too
	}

	[Fact]
	public void ZoomDividesTheStartingSizeAndTweensFromTheCurrentZoom() {
		var s = Make();
		s.camera2d.SetZoom(2);
		// The starting size is 5, so a zoom of 2 gives 2.5.
		Assert.Equal(2.5f, Camera.main.orthographicSize);
		s.camera2d.SetZoom(1, 1);
		Run(.5f);
		// Tweening from zoom 2 to zoom 1 over one second, the midpoint is 1.5.
		Assert.Equal(1.5f, s.camera2d.zoom, .02f);
		Run(.6f);
		Assert.Equal(5, Camera.main.orthographicSize, .001f);
	}

	[Fact]
	public void FollowChasesTheScriptsTargetUntilAPositionIsSet() {
		var s = Make();
		var e = Ent<Entity>("e", 3, 1);
		e.Run(new Script().CamFollow(.2f));
		Run(2);
		Near(new Vector2(3, 1), Camera.main.transform.position, .05f);
		// Setting a position ends the follow. The entity's move to (6, 0) then leaves the camera
		// at the origin.
		s.camera2d.SetPosition(0, 0);
		e.position = new Vector2(6, 0);
		Run(1);
		Near(Vector2.zero, Camera.main.transform.position);
	}

	[Fact]
	public void ShakeMovesTheViewWithinItsIntensityThenSettles() {
		var s = Make();
		s.camera2d.Shake(.5f, 1);
		float most = 0;
		for (int i = 0; i < 50; i++) {
			Engine.Frame();
			most = Mathf.Max(most, Mathf.Abs(Camera.main.transform.position.y));
		}
		// Over 50 frames the peak offset lands between 0.1 and the 0.5 intensity. A further 0.2
		// seconds returns y to exactly 0.
		Assert.InRange(most, .1f, .5f);
		Run(.2f);
		Assert.Equal(0, Camera.main.transform.position.y);
	}

	[Fact]
	public void AFadeRunsWhilePausedAndOnlyAFadeToClearHidesItsOverlay() {
		var s = Make();
		int done = 0;
		Time.timeScale = 0;
		s.camera2d.FadeIn(1, null, () => done++);
		Assert.NotNull(GameObject.Find("FadeCanvas"));
		Run(1.1f);
		Assert.Null(GameObject.Find("FadeCanvas"));
		// With timeScale at 0, the fade still finishes within 1.1 seconds, so it runs on unscaled
		// time and calls back once.
		Assert.Equal(1, done);
		s.camera2d.FadeOut(.5f);
		Run(1);
		// After fading out, the overlay stays in place and fully opaque.
		Assert.Equal(1, GameObject.Find("FadeOverlay").GetComponent<Image>().color.a);
	}
}
