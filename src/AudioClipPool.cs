/*
 * Holds a serializable set of clips and returns a random one per call, rerolling until it differs
 * from the previous pick whenever two or more exist.
 */
using UnityEngine;

[System.Serializable]
public class AudioClipPool
{
    public AudioClip[] clips;
    private int _lastIndex = -1;

    public AudioClip PickRandom()
    {
        if (clips == null || clips.Length == 0) return null;

        // Avoid repeating the same clip
        if (clips.Length == 1) return clips[0];

        int index;
        do { index = Random.Range(0, clips.Length); }
        while (index == _lastIndex);

        _lastIndex = index;
        return clips[index];
    }
}
