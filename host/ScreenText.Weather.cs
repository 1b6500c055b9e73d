using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class ScreenText
{
    // The screen's lines for the weather step and the weather images and sounds that are on.
    static void WeatherLines(List<string> lines)
    {
        WeatherManager wm = WeatherManager.instance;
        if (wm == null) return;
        // The field, not WeatherState: reading that property moves the step.
        lines.Add("weather step " + Field<int>(wm, "_weatherStep"));
        var on = new List<string>();
        foreach (string name in new[] { "_frozenScreen", "_frozenColorImage", "_stormColorImage", "_thunder" })
        {
            Image im = Field<Image>(wm, name);
            if (im.enabled && im.gameObject.activeInHierarchy && im.color.a > 0) on.Add(im.name + " " + im.color.a.ToString("0.00"));
        }
        foreach (string name in new[] { "_snowNotMuch", "_snowALot", "_rainNotMuch", "_rainALot" })
        {
            RectTransform rt = Field<RectTransform>(wm, name);
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            if (rt.gameObject.activeInHierarchy && corners[0].y < Screen.height && corners[1].y > 0)
                on.Add(rt.name + " y " + rt.anchoredPosition.y.ToString("0") + " on " + rt.parent.name);
        }
        if (on.Count > 0) lines.Add("weather images: " + string.Join(", ", on));
        // A sound is on from its last play until its clip ends.
        var sounds = new[] { "_windSFX", "_blizzardSFX", "_rainSFX", "_thunderSFX" }.Select(n => Field<AudioClip>(wm, n))
            .Where(c => AudioSource.history.LastOrDefault(r => r.clip == c.name) is AudioRecord r && r.time + c.length > Time.time)
            .Select(c => c.name).ToList();
        if (sounds.Count > 0) lines.Add("weather sounds: " + string.Join(", ", sounds));
    }
}
