/*
 * Holds a set of assignable clips and plays any one of them through App.scene.audio on request,
 * handing back the AudioSource that call returns.
 */
using System;
using UnityEngine;
using Lantevan;

[Serializable]
public class CommonAudio
{
    public AudioClip snortClip;
    public AudioClip laughEvdavioClip;
    public AudioClip ohhGroupClip;
    public AudioClip giggleGroupClip;
    public AudioClip tapClip;
    public AudioClip pokeClip;

    public AudioSource Snort()
    {
        return Play(snortClip);
    }

    public AudioSource LaughEvdavio()
    {
        return Play(laughEvdavioClip);
    }

    public AudioSource OhhGroup()
    {
        return Play(ohhGroupClip);
    }

    public AudioSource GiggleGroup()
    {
        return Play(giggleGroupClip);
    }

    public AudioSource Tap()
    {
        return Play(tapClip);
    }

    public AudioSource Poke()
    {
        return Play(pokeClip);
    }

    /// <summary>
    /// Returns null without playing when the clip is unassigned or no scene is loaded, so callers
    /// must check the result before using it.
    /// </summary>
    AudioSource Play(AudioClip clip)
    {
        if (clip != null && App.scene != null)
            return App.scene.audio.Play(clip, 1f, false, false);
        return null;
    }
}
