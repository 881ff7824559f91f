// Plays a scene through the host's set-up on the stand-in engine, as the start command does, and keeps
// what it printed.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Xunit;

static class Play {
	public static List<string> lines = new List<string>();

	public static List<string> Start(string scene, params string[] commands) {
		Engine.Reset();
		lines = new List<string>();
		Engine.output = lines.Add;
		Scenes.Register();
		Engine.Play(scene);
		return Run(commands);
	}

	public static List<string> Run(params string[] commands) {
		foreach (var c in commands) Program.Command(c);
		Assert.DoesNotContain(lines, l => l.StartsWith("Exception") || l.StartsWith("[host]"));   // every command as a finger makes it
		return lines;
	}

	public static bool Saw(string text) => lines.Any(l => l.Contains(text));
}
