using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public static partial class ScreenText
{
    // The screen's lines for what the stand-ins recorded: music and sounds played, achievements set.
    static void RecordedLines(List<string> lines)
    {
        // The last few, numbered, so that each new one shows as a change.
        int count = AudioSource.history.Count;
        for (int i = System.Math.Max(0, count - 5); i < count; i++) lines.Add("sound " + (i + 1) + ": " + AudioSource.history[i]);
        if (AudioManager.instance != null && Field<AudioMixer>(AudioManager.instance, "_audioMixer") is AudioMixer mixer)
            foreach (string p in new[] { "MusicVolume", "SFXVolume" })
                if (mixer.GetFloat(p, out float db)) lines.Add("mixer " + p + ": " + db.ToString("0.0") + " dB");
        foreach (string id in Steamworks.SteamUserStats.achievements) lines.Add("achievement: " + id);
    }
}
