/*
 * Drives the game through GameHost text commands and checks the menu, settings and main-menu flows
 * by reading shown text, scene indexes, component state and recorded audio, mixer and achievement
 * calls. Most tests start a fresh game with StartPlaying, or with StartAfterTutorial when a card
 * or mini-game past the tutorial is needed. Statistics are injected through LoadStatistics, which
 * calls SetupStatistics directly instead of loading a save. Settings tests restart the program
 * with StartGame to check that a value survives: a saved game, the frame-rate choice and VSync.
 */
using System;
using System.Linq;
using RTLTMPro;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Menus and settings: main menu, in-game menu, statistics, language, fonts, tooltips, frame rate,
// sound, achievements and the region builder.
public class MenuTests : GameTest
{
    static GameObject Find(string name) => GameHost.Find(name);
    static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;
    static MenuManager Menu => MenuManager.instance;

    /// <summary>
    /// Starts the game and leaves the first card showing: the start button, then four seconds for
    /// the card to come in.
    /// </summary>
    void StartPlaying() { StartGame(); Run("click StartButton", "wait 4"); }

    // The statistics a loaded save restores (the mini-games are played in their own area).
    static void LoadStatistics(Action<PlayerData.DataMenuManager> set)
    {
        var data = new PlayerData.DataMenuManager();
        // Every public field is set to 0 before the lambda runs, so only the fields a test names
        // differ from zero, whatever initial values the type has.
        foreach (var f in typeof(PlayerData.DataMenuManager).GetFields()) f.SetValue(data, 0);
        set(data);
        // The statistics go in by the same call a loaded save makes, with no file involved.
        Menu.SetupStatistics(data);
    }

    [Fact]
    public void MainMenuSwipesMapCardsAndLoadsTheChosenMap()
    {
        StartPlaying();
        // Leaving through the main menu button returns to scene 0, where the map cards are swiped.
        string screen = Run("click MenuButton", "wait 1", "click MainMenuButton", "wait 1");
        Assert.Contains("text MapName: First Kingdom", screen);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        screen = Run("swipe left", "wait 1");
        Assert.Contains("text MapName: Second Kingdom", screen);
        Assert.Contains("text MapIntroduction: A king of the cold north", screen);
        // On the second card there is no next card but there is a previous one; swiping left once
        // more shows no map name.
        Assert.False(Find("NextMapCard").activeSelf);
        Assert.True(Find("ExMapCard").activeSelf);
        Assert.Contains("text MapName: First Kingdom", Run("swipe right", "wait 1"));
        Assert.Contains("text MapName: Second Kingdom", Run("swipe left", "wait 1"));
        Assert.DoesNotContain("MapName", Run("swipe left", "wait 1"));
        // Swiping up picks the card on show, so the build index is that card's scene.
        Run("swipe up", "wait 1");
        // The second card's map is scene 2; it starts anew with its bundles loaded again.
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("You wake as the new king", Run("click StartButton", "wait 4"));
        // No logged line may start with Error here, a stricter check than the one in Dispose.
        Assert.DoesNotContain(GameHost.log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void MenuOpensWithButtonAndClosesWithEscPausingTheCard()
    {
        StartPlaying();
        var menu = (RectTransform)Find("Menu").transform;
        string screen = Run("click MenuButton", "wait 1");
        Assert.Contains("text MenuText0: Menu", screen);
        // The open menu has anchorMin.x at 0; a closed one has anchorMax.x at 0.
        Assert.Equal(0, menu.anchorMin.x);
        Assert.False(CardController.instance.enabled);
        // With the card controller disabled, the swipe shows no new question.
        Assert.DoesNotContain("text Question", Run("swipe right", "wait 2"));
        Run("key esc", "wait 1");
        Assert.Equal(0, menu.anchorMax.x);
        Assert.True(CardController.instance.enabled);
        Assert.Contains("text Question: Thank you", Run("swipe right", "wait 2"));
        Run("click BarsButton", "wait 1");
        // The bars button moves the left bar off screen to -0.12.
        Assert.Equal(-0.12f, ((RectTransform)Find("LeftBar").transform).anchorMin.x, 3);
        // The menu cannot open while the bars move.
        Run("click BarsButton", "click MenuButton", "wait 1");
        Assert.Equal(0.12f, ((RectTransform)Find("LeftBar").transform).anchorMax.x, 3);
        Assert.Equal(0, menu.anchorMax.x, 3);
        Assert.True(CardController.instance.enabled);
    }

    [Fact]
    public void StatisticsShowInTheMenuAndComeBackAfterALoad()
    {
        StartPlaying();
        // One card is answered first, so the save below holds a game in progress.
        Run("swipe right", "wait 2");
        LoadStatistics(d => { d.blackJackPlayedCount = 5; d.blackJackWins = 3; d.blackJackLosts = 2; d.joustingPlayedCount = 2;
            d.joustingWins = 2; d.choasCloudPlayedCount = 4; d.chaosClousWin = 1; d.chaosCloudLost = 3; d.numberOfTrainedSoldier = 7; d.longestYearInPower = 4; });
        // The save is written and the game restarted, so the values on show come from the loaded
        // file.
        GameManager.instance.SaveTheGame();
        StartGame();
        string screen = Run("wait 4", "click MenuButton", "wait 1");
        // Slot numbers pair with the values set above; 1.5 and 0.3 match 3/2 and 1/3 for the win
        // and loss pairs.
        foreach (var (slot, value) in new[] { (9, "5"), (10, "1.5"), (11, "2"), (12, "2.0"), (13, "4"), (14, "0.3"), (6, "7"), (5, "4"), (1, "2"), (2, "2") })
            Assert.Contains("text MenuNumber" + slot + ": " + value, screen);
        // The second slider shows the jousting count of 2 over a range of 500.
        Assert.Equal(2 / 500f, SceneBuilder.Get<Slider[]>(Menu, "_menuSliders")[1].value);
    }

    [Fact]
    public void LanguageSwitchesMenuFontsAndCardsBeforeAndDuringTheGame()
    {
        StartGame();
        // Before any game starts, this click alone switches the menu to Persian: font 1, right
        // alignment and RTL fixing.
        Run("click LanguageDropdown");
        var fonts = SceneBuilder.Get<TMP_FontAsset[]>(Menu, "_fontAssets");
        TMP_Text label = Find("MenuText0").GetComponent<TMP_Text>();
        Assert.Equal("منو", label.text);
        Assert.Same(fonts[1], label.font);
        Assert.Equal(TextAlignmentOptions.Right, label.alignment);
        Assert.True(Find("MenuNumber1").GetComponent<RTLTextMeshPro>().ForceFix);
        // The first card is already in Persian.
        Assert.Contains("تاج", Run("click StartButton", "wait 4"));
        // The open menu shows its labels right-aligned in the Persian font.
        string screen = Run("click MenuButton", "wait 1");
        Assert.Contains("text MenuText0: منو", screen);
        // The show line names the font asset, the alignment and the label with its size.
        Assert.Contains("font _fontAssets1, Right: MenuText0-44", screen);
        // During a fresh game the cards reload in the new language (a resumed game is mended in the core loop).
        screen = Run("click LanguageDropDown", "click EnglishButton", "wait 2");
        Assert.Contains("text Question: You wake as the new king", screen);
        Assert.Contains("text MenuText0: Menu", screen);
        Assert.Contains("font _fontAssets0, Left: MenuText0-44", screen);
        Assert.Same(fonts[0], label.font);
        Assert.Equal(TextAlignmentOptions.Left, label.alignment);
        // After the menu closes, play goes on from the reloaded card.
        Assert.Contains("text Question: Thank you, my king", Run("key esc", "wait 1", "swipe right", "wait 2"));
    }

    [Fact]
    public void LanguageSwitchDuringAMiniGameKeepsItsCardsAndGoesOn()
    {
        StartAfterTutorial();
        // The invitation waits in the deck through the reload, then comes as it was.
        Run("click GetReadyBlackJack", "click MenuButton", "wait 1", "click LanguageDropDown", "click PersianButton", "wait 2", "key esc", "wait 1");
        Run("swipe left", "wait 2");
        // The invitation comes up in English, as it was drawn before the switch.
        Assert.Equal("A stranger invites you to play cards for money.", Text("Question"));
        Run("swipe right", "wait 3", "swipe right", "wait 3");
        // The mini-game cards after it come in Persian.
        Assert.Equal("برای گرفتن ورق به راست بکش و برای ایستادن به چپ.", Text("Question"));
        // A mini-game card stays as it is, and the game goes on in the new language.
        // The language list is still open from the first change.
        Run("click MenuButton", "wait 1", "click EnglishButton", "wait 2", "key esc", "wait 1");
        // Going back to English leaves the card on show as it is and no bundle load in progress.
        Assert.Equal("برای گرفتن ورق به راست بکش و برای ایستادن به چپ.", Text("Question"));
        Assert.False(SceneBuilder.Get<bool>(AssetBundleManager.instance, "_isLoading"));
        Run("swipe right", "wait 3");
        // The next card swiped to is in English.
        Assert.Equal("Beat the dealer's score to win money.", Text("Question"));
    }

    [Fact]
    public void MedievalFontTogglesAndDropDownsOpenAndClose()
    {
        StartPlaying();
        var fonts = SceneBuilder.Get<TMP_FontAsset[]>(Menu, "_fontAssets");
        TMP_Text text = Find("MenuText0").GetComponent<TMP_Text>();
        Run("click MenuButton", "wait 1", "click FontDropDown");
        Assert.True(Find("FontList").activeSelf);
        // The open menu's labels show in the medieval font.
        Assert.Contains("font _fontAssets2, Left: MenuText0-44", Run("click MedievalFontButton"));
        Assert.Same(fonts[2], text.font);
        Assert.True(Find("MedievalFontToggle").GetComponent<Toggle>().isOn);
        // Turning the toggle off returns to the default font 0.
        Run("click MedievalFontToggle");
        Assert.Same(fonts[0], text.font);
        Run("click FontDropDown");
        Assert.False(Find("FontList").activeSelf);
        // Closing the list turns its arrow back to 0 degrees.
        Assert.Equal(0, Find("FontArrow").transform.eulerAngles.z, 3);
        // Persian drops the medieval font.
        Run("click MedievalFontToggle", "click LanguageDropDown", "click PersianButton", "wait 2");
        Assert.Same(fonts[1], text.font);
        Assert.False(Find("MedievalFontToggle").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void HoveringAnIconShowsItsTooltip()
    {
        StartPlaying();
        Assert.Contains("text TooltipText: Empty slot", Run("hover Inventory0"));
        Run("unhover Inventory0");
        Assert.False(Find("Tooltip").activeSelf);
        Assert.Contains("text TooltipText: Army", Run("hover ArmyIcon"));
        // The slot only shows its item's tooltip once the item object is active.
        Find("InventoryItem2").SetActive(true);
        Assert.Contains("text TooltipText: Holy grail", Run("hover Inventory2"));
    }

    [Fact]
    public void FrameRateSettingChangesAndIsKeptAcrossARestart()
    {
        StartPlaying();
        Assert.Contains("text MaxFpsValue: 60", Run("click MenuButton", "wait 1"));
        // The first Next step from the default 60 is 30.
        Assert.Contains("text MaxFpsValue: 30", Run("click MaxFpsNext"));
        // Turning VSync off shows 60 again and hides the VSync-only note.
        Assert.Contains("text MaxFpsValue: 60", Run("click VSyncToggle"));
        Assert.False(Find("VSyncOnlyNote").activeSelf);
        Run("click MaxFpsNext", "click MaxFpsNext", "click MaxFpsNext");
        Assert.Equal("Unlimited", Text("MaxFpsValue"));
        // This walk through the list ends on 144, which becomes the target frame rate.
        Run("click MaxFpsNext", "click MaxFpsPrev", "click MaxFpsPrev");
        Assert.Equal(144, Application.targetFrameRate);
        // After a restart the settings come back: VSync off and 144.
        StartGame();
        Assert.False(FrameRateSettings.VSync);
        Assert.Equal(144, Application.targetFrameRate);
        Assert.Contains("text MaxFpsValue: 144", Run("click StartButton", "wait 4", "click MenuButton", "wait 1"));
    }

    [Fact]
    public void SlidersSetTheMixerAndPlayedSoundsAreShown()
    {
        StartPlaying();
        // Tapping each slider gives -6.02 dB, which matches 20·log10(0.5).
        Run("tap MusicSlider", "tap SFXSlider");
        var mixer = SceneBuilder.Get<AudioMixer>(AudioManager.instance, "_audioMixer");
        Assert.True(mixer.GetFloat("MusicVolume", out float music));
        Assert.Equal(-6.02f, music, 2);
        Assert.True(mixer.GetFloat("SFXVolume", out float sfx));
        Assert.Equal(-6.02f, sfx, 2);
        // The show output lists the one-shot SFX of the swipe and the mixer value rounded to one
        // decimal.
        string screen = Run("swipe right", "show");
        Assert.Contains("SFXSource: PlayOneShot _rightSFX", screen);
        Assert.Contains("mixer MusicVolume: -6.0 dB", screen);
    }

    [Fact]
    public void MusicStoppedByACardPlaysAgainWhenACardAsksForIt()
    {
        StartAfterTutorial();
        // Card 202 plays the main music on its right answer and stops the music on its left one.
        EventHandler.instance.PlayEvent((byte)SFXEvents.MainMusic);
        EventHandler.instance.PlayEvent((byte)SFXEvents.PlayMusicLess);
        SceneBuilder.Set(AssetBundleManager.instance, "_currentCardInABundleIndex", 14);  // bundle 2's fifth card next
        // Answering the card on show brings up card 202.
        Run("swipe left", "wait 3");
        Assert.Equal(202, SceneBuilder.Get<CardNumberData>(CardManager.instance, "_showCardNumbers").id);
        Run("swipe right", "wait 3");
        // Its right answer starts the main music again on the music source.
        Assert.Equal("MusicSource: Play Music0", AudioSource.history.Last(r => r.source == "MusicSource").ToString());
    }

    [Fact]
    public void ReachingATargetSetsTheAchievementOnce()
    {
        StartPlaying();
        // 9 wins and 49 years set no achievement.
        LoadStatistics(d => { d.blackJackWins = 9; d.longestYearInPower = 49; });
        Assert.Empty(SteamUserStats.achievements);
        LoadStatistics(d => d.blackJackWins = 1);
        // Setting 1 win a second time does not add BLACKJACK_WINS again, and 50 years sets
        // LONG_REIGN, so each name is listed once.
        LoadStatistics(d => { d.blackJackWins = 1; d.longestYearInPower = 50; });
        Assert.Equal(new[] { "BLACKJACK_WINS", "LONG_REIGN" }, SteamUserStats.achievements);
        Assert.Contains("achievement: LONG_REIGN", Run("show"));
    }

    [Fact]
    public void RegionBuilderCreatesARegionPerSpriteAtItsPlace()
    {
        StartGame();
        // The editor context-menu command builds one child for each sprite, named and placed from
        // that sprite.
        Run("contextmenu CreateMap");
        Transform map = Find("RegionMap").transform;
        Assert.Equal(new[] { "North", "West", "East" }, Enumerable.Range(0, map.childCount).Select(i => map.GetChild(i).name));
        Assert.Equal(new Vector2(250, -600), ((RectTransform)map.GetChild(1)).anchoredPosition);
        Assert.Equal("west", map.GetChild(1).GetComponent<Image>().sprite.name);
    }
}
