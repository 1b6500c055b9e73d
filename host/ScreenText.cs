using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// What a player would see, as lines of text: the active texts, the four bars, the year, the map
// and what the stand-ins recorded.
public static partial class ScreenText
{
    public static T Field<T>(object target, string name)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        return default;
    }

    // A text whose centre lies off the screen (a panel slid aside) is not seen.
    static bool OnScreen(Transform t)
    {
        Vector3 p = t.position;
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    public static List<string> Lines()
    {
        var lines = new List<string>();
        var texts = Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Exclude).Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && OnScreen(t.transform)).ToList();
        foreach (TMP_Text t in texts) lines.Add("text " + t.gameObject.name + ": " + t.text.Replace("\n", " / "));
        // The fonts and alignments of the listed texts that have a font, one line for each pair.
        foreach (var g in texts.Where(t => t.font).GroupBy(t => t.font.name + ", " + t.alignment))
            lines.Add("font " + g.Key + ": " + Runs(g.Select(t => t.gameObject.name)));
        CardManager cm = CardManager.instance;
        if (cm != null)
        {
            Image[] fill = Field<Image[]>(cm, "_paritesFiller");
            string[] names = { "land", "silver", "army", "money" };
            lines.Add("bars: " + string.Join(", ", Enumerable.Range(0, 4).Select(i =>
                names[i] + " " + fill[i].fillAmount.ToString("0.00") + (fill[i].gameObject.activeInHierarchy ? "" : " (hidden)"))));
            lines.Add("year " + Field<int>(cm, "_year") + ", in power " + Field<int>(cm, "_yearInPower"));
        }
        MinigameLines(lines);
        MapLines(lines);
        TutorialLines(lines);
        WeatherLines(lines);
        RecordedLines(lines);
        return lines;
    }

    // Names in order, a run of numbered names as one: MenuText0-44.
    static string Runs(IEnumerable<string> names)
    {
        var parts = new List<string>();
        string prefix = null;
        int first = 0, last = 0;
        foreach (string n in names)
        {
            string p = n.TrimEnd("0123456789".ToCharArray());
            int.TryParse(n.Substring(p.Length), out int i);
            if (p == prefix && i == last + 1) parts[^1] = p + first + "-" + (last = i);
            else { parts.Add(n); prefix = p.Length < n.Length ? p : null; first = last = i; }
        }
        return string.Join(", ", parts);
    }
}
