using System;
using System.Collections.Generic;
using System.IO;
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
        Set(ui, "_leftBar", Stretched("LeftBar", 0, 0.12f));
        Set(ui, "_rightBar", Stretched("RightBar", 0.88f, 1));
        Set(ui, "_leftMinigame", Stretched("LeftMinigame", 0, 0.12f));
        Set(ui, "_rightMinigame", Stretched("RightMinigame", 0.88f, 1));
        Set(ui, "_blackScreens", new[] { Stretched("BlackScreen0", 0, 0), Stretched("BlackScreen1", 1, 1) });
        // Closed, the menu lies left of the screen.
        RectTransform menu = Stretched("Menu", -1, 0);
        Set(ui, "_menu", menu);
        var menuButton = Button("MenuButton", _canvas, ui.StartMenuAnimation);
        Rect(menuButton.gameObject, 480, 880, 100, 100);
        Set(ui, "_menuButton", (RectTransform)menuButton.transform);
        Button("BarsButton", _canvas, ui.StartBarsAnimation);
        // Play again: back to the main menu's map cards.
        Button("MainMenuButton", menu, () => GameManager.instance.LoadMainMenu());

        RTLTextMeshPro[] texts = Many<RTLTextMeshPro>("MenuText", 45, menu);
        Set(mm, "_textMeshProsHaveText", texts);
        // The labels whose alignment follows the language.
        Set(mm, "_textMeshPros", texts);
        Set(mm, "_textMeshProsNumbers", Many<RTLTextMeshPro>("MenuNumber", 15, menu));
        Set(mm, "_menuSliders", Many<Slider>("MenuSlider", 4, menu));
        Set(mm, "handButtonBorders", Many<Image>("HandButtonBorder", 2, menu).Select(i => i.gameObject).ToArray());
        var toggle = Add<Toggle>("MedievalFontToggle", menu);
        toggle.onValueChanged.AddListener(mm.SetMedievalFont);
        Set(mm, "_medievalFontToggles", new[] { toggle });

        // The custom dropdowns: 0 the languages, 1 the fonts; a click opens or closes its list.
        var lists = new Image[2];
        var arrows = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            int index = i;
            Button(i == 0 ? "LanguageDropDown" : "FontDropDown", menu, () => mm.DropDownClicked(index));
            arrows[i] = UI((i == 0 ? "Language" : "Font") + "Arrow", menu).transform;
            lists[i] = Add<Image>((i == 0 ? "Language" : "Font") + "List", menu);
            lists[i].gameObject.SetActive(false);
        }
        Set(mm, "_dropDownBackground", lists);
        Set(mm, "_arrow", arrows);
        Button("EnglishButton", lists[0].transform, () => AssetBundleManager.instance.ChangeLanguage(0));
        Button("PersianButton", lists[0].transform, () => AssetBundleManager.instance.ChangeLanguage(1));
        Button("MedievalFontButton", lists[1].transform, mm.MedievalFontActive);

        BuildTooltips(ui);
        BuildSettings(menu, texts);
        Add<SteamManager>("SteamManager");
        BuildRegionBuilder();
    }

    // A panel stretched over the screen's height between two horizontal anchors.
    static RectTransform Stretched(string name, float xMin, float xMax)
    {
        var rt = (RectTransform)UI(name, _canvas).transform;
        rt.anchorMin = new Vector2(xMin, 0);
        rt.anchorMax = new Vector2(xMax, 1);
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    // The icons that show a tooltip: 0-3 the inventory, 4-7 the parties, 8 year, 9 years in power, 10 map.
    static void BuildTooltips(UIManager ui)
    {
        string[] names = { "Inventory0", "Inventory1", "Inventory2", "Inventory3", "LandIcon", "SilverIcon",
            "ArmyIcon", "MoneyIcon", "YearIcon", "YearInPowerIcon", "MapIcon" };
        var icons = new RectTransform[names.Length];
        var items = new GameObject[4];
        for (int i = 0; i < names.Length; i++)
        {
            GameObject icon = UI(names[i], _canvas, typeof(Image), typeof(TooltipTrigger));
            icons[i] = Rect(icon, -400 + 80 * i, -700, 60, 60);
            Set(icon.GetComponent<TooltipTrigger>(), "_tooltipIndex", (byte)i);
            if (i >= 4) continue;
            // The slot's item shows once it is won.
            items[i] = UI("InventoryItem" + i, icon.transform, typeof(Image));
            items[i].SetActive(false);
        }
        AfterPlaceholders += () => Set(_canvas.GetComponentInChildren<CardManager>(), "_inventories", items);
        Set(ui, "_tooltipsRectTransforms", icons);
        GameObject panel = UI("Tooltip", _canvas, typeof(Image));
        Set(ui, "_tooltipText", Add<RTLTextMeshPro>("TooltipText", panel.transform));
        panel.SetActive(false);
    }

    // Frame rate and sound settings in the menu.
    static void BuildSettings(Transform menu, RTLTextMeshPro[] texts)
    {
        var frameRate = Add<FrameRateSettingsUI>("FrameRateSettingsUI", menu);
        GameObject vSync = UI("VSync", menu);
        Set(frameRate, "_vSyncRoot", vSync);
        Set(frameRate, "_vSyncToggle", Add<Toggle>("VSyncToggle", vSync.transform));
        Set(frameRate, "_maxFpsValue", Add<RTLTextMeshPro>("MaxFpsValue", menu));
        Set(frameRate, "_maxFpsPrevButton", Button("MaxFpsPrev", menu));
        Set(frameRate, "_maxFpsNextButton", Button("MaxFpsNext", menu));
        // The note is the menu's "synced to screen" text.
        GameObject note = UI("VSyncOnlyNote", menu);
        texts[27].transform.SetParent(note.transform, false);
        Set(frameRate, "_vSyncOnlyNote", note);

        var audio = _canvas.GetComponentInChildren<AudioManager>();
        Set(audio, "_musicSource", Add<AudioSource>("MusicSource", audio.transform));
        Set(audio, "_sfxSource", Add<AudioSource>("SFXSource", audio.transform));
        Set(audio, "_musicTracks", Enumerable.Range(0, 3).Select(i => AudioClip.CreateBlank("Music" + i)).ToArray());
        Set(audio, "_sfxTracks", new[] { AudioClip.CreateBlank("Eyes") });
        // Full volume at first; a press along a slider sets it.
        foreach (string name in new[] { "MusicSlider", "SFXSlider" })
        {
            var slider = Add<Slider>(name, menu);
            Rect(slider.gameObject, 0, 0, 400, 40).GetComponent<Slider>().value = 1;
            Set(audio, name == "MusicSlider" ? "musicSlider" : "sfxSlider", slider);
        }
    }

    // The editor tool that lays out the map's regions from a JSON file and the region sprites.
    static void BuildRegionBuilder()
    {
        var builder = Add<RegionFromAtlasBuilder>("RegionFromAtlasBuilder");
        builder.canvasRect = Rect(UI("RegionMap", _canvas), 0, 0, 1000, 1000);
        builder.regionPrefab = UI("Region", Prefabs, typeof(Image));
        builder.jsonAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "regions.json")));
    }
}
