using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class ScreenText
{
    // The screen's lines for the tutorial's step, text, the hand's target and what is locked.
    static void TutorialLines(List<string> lines)
    {
        TutorialManager tm = TutorialManager.instance;
        if (tm == null) return;
        var board = Field<RectTransform>(tm, "_textBoard");
        string text = board != null && board.gameObject.activeInHierarchy ? Field<TMPro.TMP_Text>(tm, "_toturialText").text : "(none)";
        lines.Add("tutorial step " + tm.NextTutorialState + ", text: " + text);
        PointerHand hand = PointerHand.instance;
        var target = hand != null ? Field<RectTransform>(hand, "_target") : null;
        lines.Add("hand: " + (hand != null && hand.gameObject.activeInHierarchy && target != null
            ? "on " + target.name + (Field<bool>(hand, "_isTargetInMap") ? " (map)" : "") : "hidden"));
        string[] buttons = { "_mapButton", "_cardButton", "_plusButton", "_confirmButton", "_crossButton" };
        var locked = buttons.Where(f => Field<Button>(tm, f) is Button b && !b.interactable).Select(f => Field<Button>(tm, f).name).ToList();
        if (Field<GameObject>(tm, "_mapLock") is GameObject l && l.activeInHierarchy) locked.Add("map lock shown");
        lines.Add("locked: " + (locked.Count > 0 ? string.Join(", ", locked) : "nothing") + (Field<GameObject>(tm, "_OkButton") is GameObject ok && ok.activeInHierarchy ? "; OK shown" : ""));
    }
}
