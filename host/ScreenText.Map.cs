using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class ScreenText
{
    // The screen's lines for each state of the map: its owner and soldiers; then the zoom and the
    // battle lines (ours, the enemy's; "shown" when their Button shows them); the hand side, from
    // the map tool's mirroring, and each drawn country outline's position and size.
    static void MapLines(List<string> lines)
    {
        WarsManager wars = WarsManager.instance;
        if (wars == null || Field<Dictionary<Transform, byte>>(wars, "_countryTransformToByteDictionary") == null) return;
        foreach (StateButton s in Field<List<StateButton>>(wars, "_stateButtonsList"))
            lines.Add("state " + s.name + ": " + s.transform.parent.name + ", " + wars.GetSoldiersNumberInState(s) + " soldiers");
        if (WorldMap.instance != null && WorldMap.instance.gameObject.activeInHierarchy)
            lines.Add("map scale " + WorldMap.instance.CurrentMapScale.ToString("0.00") + (Field<bool>(WorldMap.instance, "_warRoomShow") ? ", war room" : ""));
        string Box(string records, string box) => Field<System.Collections.IList>(wars, records).Count + (Field<Transform>(wars, box).gameObject.activeSelf ? " shown" : "");
        lines.Add("battle lines: ours " + Box("_ourActiveLineHelpers", "_ourLineHelperBox") + ", enemy's " + Box("_enemyActiveLineHelpers", "_enemyLineHelperBox"));
        IEnumerable<RectTransform> outlines = Object.FindObjectsByType<RawImage>(FindObjectsInactive.Exclude).Where(r => r.enabled && r.name.StartsWith("Outline_")).Select(r => r.rectTransform);
        lines.Add("hand " + (Field<RectTransform>(wars, "_mapTool").parent.lossyScale.x < 0 ? "left" : "right") + string.Concat(outlines.Select(r => "; " + r.name + " at " + r.anchoredPosition + " size " + r.sizeDelta)));
    }
}
