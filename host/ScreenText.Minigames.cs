using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class ScreenText
{
    // The screen's lines for the mini-games: their buttons, the joust, the clouds and the storm.
    static void MinigameLines(List<string> lines)
    {
        foreach (Button b in new[] { Field<Button>(BlackjackManager.instance, "_blackjackButton"), Field<Button>(Jousting.instance, "_joustingButton") })
            if (b != null) lines.Add("button " + b.name + (OnScreen(b.transform) ? "" : " (hidden)") + (b.interactable ? "" : " (locked)"));
        if (BlackjackManager.instance != null) BlackjackLine(lines, BlackjackManager.instance);
        if (Jousting.instance != null && Field<RectTransform>(Jousting.instance, "_parentRectTransform").gameObject.activeInHierarchy)
        {
            Transform us = Field<RectTransform>(Jousting.instance, "_us"), enemy = Field<RectTransform>(Jousting.instance, "_enemy");
            Transform ourLance = Field<RectTransform>(Jousting.instance, "_ourLance"), enemyLance = Field<RectTransform>(Jousting.instance, "_enemyLance");
            string hits = string.Concat(Field<Toggle[]>(Jousting.instance, "_scoresToggle").Select((t, i) => (i % 9 == 0 && i > 0 ? " | " : i % 3 == 0 && i > 0 ? " " : "") + (t.isOn ? "x" : "-")));
            lines.Add($"joust: us x {us.position.x:0} lance {ourLance.eulerAngles.z:0}°, enemy x {enemy.position.x:0} lance {enemyLance.eulerAngles.z:0}°, hits {hits}");
        }
        CloudSpawner spawner = CloudSpawner.instance;
        if (spawner == null) return;
        // Pool clouds are named after their index, so that `tap CloudN` reaches one.
        Cloud[] pool = Field<Cloud[]>(spawner, "_pool") ?? new Cloud[0];
        foreach (Cloud c in pool) c.name = "Cloud" + c.index;
        lines.Add("clouds: " + string.Join(", ", pool.Where(c => c.gameObject.activeInHierarchy).Select(c => c.name + (c.isStorm ? " (storm)" : ""))));
        Image[] counter = Field<Image[]>(spawner, "_cloudCounter");
        if (counter[0].transform.parent.gameObject.activeInHierarchy)
            lines.Add("cloud counter: " + counter.Count(i => i.color.Equals(Color.white)) + " of " + counter.Length + " lit");
        Slider timer = Field<Slider>(spawner, "_timerSlider");
        if (timer.gameObject.activeInHierarchy) lines.Add("storm timer: " + timer.value.ToString("0.00"));
    }

    // The dealt cards on the blackjack table, the player's row (low) and the dealer's (high); the
    // dealer's face-down card is "?".
    static void BlackjackLine(List<string> lines, BlackjackManager bj)
    {
        Transform box = Field<Transform>(bj, "_cardBox"), back = Field<RectTransform>(bj, "_backCard");
        if (box.childCount == 0 || !box.gameObject.activeInHierarchy) return;
        Sprite[] numbers = Field<Sprite[]>(bj, "_medievalNumbers"), characters = Field<Sprite[]>(bj, "_blackjackCharacters");
        string Name(Transform card)
        {
            Transform face = card.GetChild(1).GetChild(0);
            if (back.gameObject.activeSelf && back.parent == card.GetChild(1)) return "?";
            if (face.GetChild(3).gameObject.activeSelf) return "JQK"[System.Array.IndexOf(characters, face.GetChild(3).GetComponent<Image>().sprite)].ToString();
            int n = System.Array.IndexOf(numbers, face.GetChild(1).GetComponent<Image>().sprite);
            return n == 1 ? "A" : n.ToString();
        }
        var cards = box.Cast<Transform>().Where(c => c != null).ToList();
        lines.Add("blackjack: you " + string.Join(" ", cards.Where(c => ((RectTransform)c).anchorMin.y < 0.5f).Select(Name))
            + ", dealer " + string.Join(" ", cards.Where(c => ((RectTransform)c).anchorMin.y >= 0.5f).Select(Name)));
    }
}
