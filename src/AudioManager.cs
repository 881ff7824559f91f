/*
 * Plays clips on a fixed pool of AudioSource components added to one host object at construction.
 * Play asks GetFreeSource for a channel, which prefers an idle source and otherwise stops the
 * non-looping source furthest through its clip.
 */
using UnityEngine;

public class AudioManager {
	AudioSource[] _sources;

	public AudioManager(GameObject host, int channels) {
		_sources = new AudioSource[channels];
		for (var i = 0; i < channels; i++)
			_sources[i] = host.AddComponent<AudioSource>();
	}

	public AudioSource Play(AudioClip clip, float volume = 1, bool loop = false, bool ignorePause = false) {
		var source = GetFreeSource(true);

		if (source != null) {
			source.clip = clip;
			source.loop = loop;
			source.volume = volume;
			source.ignoreListenerPause = ignorePause;
			source.Play();

			return source;
		}

		return null;
	}

	AudioSource GetFreeSource(bool forceFreeMostComplete) {
		AudioSource source;

		//Search for stopped sources
		for (var i = 0; i < _sources.Length; i++) {
			source = _sources[i];
			// The isPlaying test is skipped while AudioListener.pause is set, so during a pause a
			// source counts as free only if it has no clip.
			if (source.clip == null || (!AudioListener.pause && !source.isPlaying)) {
				source.clip = null;
				return source;
			}
		}

		//Search for the most complete source
		if (!forceFreeMostComplete)
			return null;

		var mostCompleteIndex = -1;
		var mostCompleteTime = 0f;
		for (var i = 0; i < _sources.Length; i++) {
			source = _sources[i];
			if (source.clip == null)
				return source;

			// Looping sources score 0 so they are taken last; for example, with sources at 30% and
			// 90% of their samples, the 90% one is stopped and reused.
			var progress = source.loop ? 0f : ((float)source.timeSamples / source.clip.samples);

			if (mostCompleteIndex == -1 || progress > mostCompleteTime) {
				mostCompleteTime = progress;
				mostCompleteIndex = i;
			}
		}

		//Nothing else so... stop most complete
		source = _sources[mostCompleteIndex];
		if (source != null) {
			source.Stop();
			source.clip = null;
		}

		return source;
	}
}
