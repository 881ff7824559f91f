/*
 * A ScriptableObject holding a passage's text with an optional narration clip and timing array;
 * Create builds an in-memory instance through CreateInstance and fills it.
 */
using System;
using UnityEngine;

namespace Lantevan
{
[System.Serializable]
public class StoryData : ScriptableObject
{
 [TextArea]
    public string text;
    public AudioClip narration;
    public float[] timings;

    public StoryData ()
    {
        
    }

    static public StoryData Create(string text, AudioClip narration = null, float[] timings = null)
    {
        StoryData instance = ScriptableObject.CreateInstance<StoryData>();
        instance.text = text;
        instance.narration = narration;
        instance.timings = timings;
        return instance;
    }
}
}
