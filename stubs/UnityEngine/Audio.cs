// Stand-in for Unity's engine API (UnityEngine): audio clips and sources; a source's time runs with the frames. Draws nothing; prints what would be seen or heard.
using StandIn;

namespace UnityEngine {
	public class AudioClip : Object {
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { n = name, samples = lengthSamples, frequency = frequency };
	}

	public sealed class AudioSource : Behaviour {
		float t;
		public AudioClip clip;
		public bool loop, ignoreListenerPause;
		public float volume = 1;
		public bool isPlaying { get; private set; }
		public float time { get => t; set => t = value; }
		public int timeSamples => clip is null ? 0 : (int)(t * clip.frequency);

		public void Play() {
			if (clip is null) return;
			t = 0;
			isPlaying = true;
			Engine.Print("[sound] " + clip.name + (loop ? " (loop)" : ""));
		}
		public void Stop() { isPlaying = false; t = 0; }

		internal override void Step(float dt) {
			if (!isPlaying || AudioListener.pause && !ignoreListenerPause) return;
			if (clip is null) { Stop(); return; }
			t += Time.unscaledDeltaTime; // sound runs on while time is scaled to 0, as in Unity
			if (t >= clip.length) {
				if (loop && clip.length > 0) t %= clip.length;
				else Stop();
			}
		}
	}

	public static class AudioListener {
		public static bool pause;
	}
}
