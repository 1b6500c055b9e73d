using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The in-game menu, UIManager's panels and the settings.
public static partial class SceneBuilder
{
    // The in-game menu: its texts (the menu bundle's slots), statistics numbers and sliders.
    static void BuildMenu(UIManager ui, MenuManager mm)
    {
        Set(ui, "_canvas", _canvas.GetComponent<Canvas>());
        // Anchors of the side bars and minigame buttons: [0] shown, [1] slid out of the screen.
        Set(ui, "_leftBarAnchors", new[] { new Vector2(0, 0.12f), new Vector2(-0.12f, 0) });
        Set(ui, "_rightBarAnchors", new[] { new Vector2(0.88f, 1), new Vector2(1, 1.12f) });
        Set(ui, "_leftMinigameAnchors", new[] { new Vector2(0, 0.12f), new Vector2(-0.12f, 0) });
        Set(ui, "_rightMinigameAnchors", new[] { new Vector2(0.88f, 1), new Vector2(1, 1.12f) });
        Set(ui, "_minigamesVerticalAnchors", new[] { 0.1f, 0.2f });
        Transform menu = UI("Menu", _canvas).transform;
        // Closed, the menu lies left of the screen.
        ((RectTransform)menu).anchorMin = new Vector2(-1, 0);
        ((RectTransform)menu).anchorMax = new Vector2(0, 1);
        ((RectTransform)menu).sizeDelta = Vector2.zero;
        Set(ui, "_menu", (RectTransform)menu);
        Set(mm, "_textMeshProsHaveText", Many<RTLTextMeshPro>("MenuText", 45, menu));
        Set(mm, "_textMeshProsNumbers", Many<RTLTextMeshPro>("MenuNumber", 15, menu));
        Set(mm, "_menuSliders", Many<Slider>("MenuSlider", 4, menu));
        Set(mm, "handButtonBorders", Many<Image>("HandButtonBorder", 2, menu).Select(i => i.gameObject).ToArray());
        var toggle = Add<Toggle>("MedievalFontToggle", menu);
        toggle.onValueChanged.AddListener(mm.SetMedievalFont);
        Set(mm, "_medievalFontToggles", new[] { toggle });
    }
}
