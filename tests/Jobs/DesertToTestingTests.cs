using System.Linq;
using UnityEngine;
using Lantevan;
using Xunit;

public class DesertToTestingTests {
	[Fact]
	public void Scratch() {
		Play.Start("mountain", "wait 2", "tap daddydog");
		var m = Object.FindObjectOfType<MountainScene>();
		for (int i = 0; i < 8; i++) { Play.Run("wait 0.5"); System.Console.WriteLine("S " + string.Join(" ", m._rocks.Select(r => r.activeSelf + "" + r.transform.position))); }
		Play.Run("drag draggableClouds (2) 8 9", "wait 0.5");
		System.Console.WriteLine("S " + m.darkenSceneOverlay.color.a + " " + GameObject.Find("draggableClouds (2)").transform.position);
	}
}
