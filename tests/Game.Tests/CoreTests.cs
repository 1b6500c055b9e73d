/*
 * Drives the game through its host with scripted commands passed to Run (clicks, taps, keys,
 * swipes and waits), then checks scene texts, party bar fills and the slot "0" save file. Text
 * reads the text of a named object's TMP_Text, and Bar reads one entry of CardManager's
 * _paritesFiller images by party index. Most tests call Begin for a fresh game, and PlayFirstYear
 * to reach a year end, which writes a save. A second StartGame in the same test is expected to
 * load that save, so resume is checked against values read before it.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// The core loop from the host: start, swipes, years with tax and save, resume, new game, error log.
public class CoreTests : GameTest
{
    static string Text(string name) => GameHost.Find(name).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Index 0 is the land bar and 3 the money bar, as the swipe and tax tests use them; fillAmount
    /// stays between 0 and 1.
    /// </summary>
    static float Bar(int party) => SceneBuilder.Get<Image[]>(CardManager.instance, "_paritesFiller")[party].fillAmount;
    /// <summary>
    /// The same slot that SaveSystem.LoadPlayer("0") reads back, so tests can check, delete or
    /// corrupt the save on disk directly.
    /// </summary>
    string SavePath => Path.Combine(DataDir, "SaveData", "0.sav");

    /// <summary>
    /// Leaves the first card of a new game on screen in year 106, the state the start test checks.
    /// </summary>
    void Begin()
    {
        StartGame();
        Run("click StartButton", "wait 4");
    }

    // Card 1 right, its follow-up, card 2 left (queues card 1002), card 3: the first year ends.
    void PlayFirstYear() => Run("swipe right", "wait 1", "swipe right", "wait 1", "swipe left", "wait 1", "swipe right", "wait 4");

    [Fact]
    public void StartShowsEnglishMenuThenTheFirstCard()
    {
        StartGame();
        Assert.Equal("Menu", Text("MenuText0"));
        Assert.Contains("text StartLabel: Start", Run("show"));
        Run("click StartButton", "wait 4");
        Assert.Equal("You wake as the new king. Will you take the crown?", Text("Question"));
        Assert.Equal("Take it", Text("RightAnswer"));
        Assert.Equal("106", Text("_yearText"));
        Assert.False(GameHost.Find("StartButton").activeInHierarchy);
    }

    [Fact]
    public void SwipeAppliesTheEffectsAndShowsTheFollowUp()
    {
        Begin();
        // Bars are read before the swipe, so the check holds for any starting fill: the first
        // card's right answer adds 0.05 to both land and money, compared to three decimals.
        float land = Bar(0), money = Bar(3);
        Run("swipe right", "wait 1");
        Assert.Equal(land + 0.05f, Bar(0), 3);
        Assert.Equal(money + 0.05f, Bar(3), 3);
        Assert.Equal("Thank you, my king. The crown suits you.", Text("Question"));
    }

    [Fact]
    public void AssistButtonsPlayOrCancelTheCard()
    {
        Begin();
        // The trigger buttons begin the assist tilt to one side; cancel puts the card back
        // unplayed, while confirm plays it and brings up the same follow-up as a right swipe.
        Run("click LeftTriggerButton", "wait 1", "click LeftCancelButton", "wait 1");
        Assert.Equal("You wake as the new king. Will you take the crown?", Text("Question"));
        Run("click RightTriggerButton", "wait 1", "click RightConfirmButton", "wait 2");
        Assert.Equal("Thank you, my king. The crown suits you.", Text("Question"));
    }

    [Fact]
    public void CardHeldWhenTheMenuOpensIsLetGoAndALaterTapPlaysNothing()
    {
        Begin();
        Run("swipe right", "wait 1");
        // Pointer on the card and pressed for two frames, so the card is held before Escape opens
        // the menu.
        InputState.SetPointer(SceneBuilder.SwipeTarget().position);
        InputState.SetPressed(true);
        GameHost.Frames(2);
        Run("key esc", "wait 1");                    // the menu opens while the card is held
        InputState.SetPressed(false);
        // The press ends while the menu is open; the second Escape closes it before the tap.
        Run("wait 1", "key esc", "wait 2");
        Run("tap LeftTriggerButton", "wait 2");      // a press beside the card, on its assist Button
        // The shown card is still the one left after the first swipe, and a z angle of 0 means the
        // card was let go rather than tilted.
        Assert.Equal(12111, SceneBuilder.Get<CardNumberData>(CardManager.instance, "_showCardNumbers").id);  // still card 1001
        Assert.Equal(0, GameHost.Find("Card").transform.eulerAngles.z, 3);
    }

    [Fact]
    public void AssistTiltStopsWhileTheMenuIsOpen()
    {
        Begin();
        // No wait comes between the trigger click and Escape, so the menu opens in the middle of
        // the tilt.
        Run("swipe right", "wait 1", "click RightTriggerButton", "key esc");
        Transform card = GameHost.Find("Card").transform;
        float tilt = card.eulerAngles.z;
        Run("wait 1");
        Assert.False(CardController.instance.enabled);
        // After a further wait the angle has not moved, because CardController is disabled while
        // the menu is open.
        Assert.Equal(tilt, card.eulerAngles.z, 3);
    }

    [Fact]
    public void ThirdMainCardEndsTheYearWithTaxAndSave()
    {
        Begin();
        // Card 1, its follow-up and card 2 are played; money is read just before card 3, so the
        // year-end tax shows alone as +0.1.
        Run("swipe right", "wait 1", "swipe right", "wait 1", "swipe left", "wait 1");
        float money = Bar(3);
        Run("swipe right", "wait 4");
        Assert.Equal("107", Text("_yearText"));
        Assert.Equal(money + 0.1f, Bar(3), 3);
        // The save holds one year past the shown one: 108 stored, minus 1 gives 107.
        Assert.Equal(107, SaveSystem.LoadPlayer("0").dataCardManager.year - 1);
    }

    [Fact]
    public void RestartResumesTheSavedGame()
    {
        Begin();
        PlayFirstYear();
        // Read before the restart, so the expected bars come from the file and not from the new
        // session.
        PlayerData saved = SaveSystem.LoadPlayer("0");
        StartGame();
        Run("wait 4");
        Assert.Equal("107", Text("_yearText"));
        Assert.Equal("1", Text("_yearInPowerText"));
        // The bars come back as saved; the start of a session taxes the money bar once more.
        for (int i = 0; i < 3; i++) Assert.Equal(saved.dataCardManager.partysValue[i], Bar(i), 3);
        Assert.Equal(saved.dataCardManager.partysValue[3] + 0.1f, Bar(3), 3);
        Assert.False(GameHost.Find("StartButton").activeInHierarchy);
        // Only checks that some question is shown after the resume, not which one.
        Assert.False(string.IsNullOrEmpty(Text("Question")));
        // Two characters were met before the save (the advisor and the steward).
        Assert.Equal("2", Text("MenuNumber2"));
    }

    [Fact]
    public void NewGameErasesTheSaveAndStartsFresh()
    {
        Begin();
        PlayFirstYear();
        Assert.True(File.Exists(SavePath));
        Run("click NewGameButton", "wait 1");
        // New game removes the file at once, before Start is clicked again.
        Assert.False(File.Exists(SavePath));
        Assert.True(GameHost.Find("StartButton").activeInHierarchy);
        Run("click StartButton", "wait 4");
        Assert.Equal("106", Text("_yearText"));
        Assert.Equal("You wake as the new king. Will you take the crown?", Text("Question"));
    }

    [Fact]
    public void ErrorsAreAppendedToTheErrorLog()
    {
        // A file that is not a save, written at the slot path (SaveData made first), makes the
        // load at start fail.
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllText(SavePath, "not a save");
        StartGame();
        Assert.Contains("LOAD FAILED", File.ReadAllText(Path.Combine(DataDir, "error_log.txt")));
        ExpectError("LOAD FAILED");
        // After the failed load the start menu is still offered.
        Assert.True(GameHost.Find("StartButton").activeInHierarchy);
    }

    [Fact]
    public void LanguageSwitchAfterAResumeReloadsTheCards()
    {
        Begin();
        PlayFirstYear();
        StartGame();
        // The language is switched only after a resumed save, and the Persian question shows the
        // cards were reloaded in the new language.
        Run("wait 4", "click MenuButton", "wait 1", "click LanguageDropDown", "wait 1", "click PersianButton", "wait 3");
        Assert.Equal("مردم پیش از زمستان نان می‌خواهند.", Text("Question"));
    }

    [Fact]
    public void LongPlayDrawsEveryBundleKeepsTheQueueInStepAndResumes()
    {
        ResumeAfterTutorial();
        CardManager cm = CardManager.instance;
        List<CardNumberData> queue = null;
        List<int> years = null;
        // At most 60 swipes; a death menu met on the way is left through RuleAsNewKing so play
        // continues.
        for (int i = 0; i < 60; i++)
        {
            int year = cm.GetYear();
            Run("swipe right", "wait 3");
            if (GameHost.Find("DeathMenu").activeSelf) Run("click RuleAsNewKing", "wait 2");
            queue = SceneBuilder.Get<List<CardNumberData>>(cm, "_inQueueCardsList");
            years = SceneBuilder.Get<List<int>>(cm, "_inQueueCardsYears");
            // The queued cards and their years are parallel lists, so their counts must match
            // after every swipe.
            Assert.Equal(queue.Count, years.Count);
            // Stops on the save of a year in the third pass with a card queued.
            if (cm.GetYear() > year && AssetBundleManager.instance.CurrentBundleIndex >= 2 * SceneBuilder.BundleCount && queue.Count > 0) break;
        }
        // The save resumes on the card it was on, and the queued card shows in its year.
        string question = Text("Question");
        (int id, int year) queued = (queue[0].id, years[0]);
        // A new session over the same data, loading the save made at the year end the loop stopped
        // on.
        StartGame();
        Run("wait 4");
        Assert.Equal(question, Text("Question"));
        // Taken again so the checks below read the manager of the resumed session.
        cm = CardManager.instance;
        // Up to four right swipes until the queued id is shown; none if it is already showing.
        for (int i = 0; i < 4 && SceneBuilder.Get<CardNumberData>(cm, "_showCardNumbers").id != queued.id; i++)
            Run("swipe right", "wait 3");
        // The queued card must come up in the year it was queued for, compared as one id and year
        // pair.
        Assert.Equal(queued, (SceneBuilder.Get<CardNumberData>(cm, "_showCardNumbers").id, SceneBuilder.Get<int>(cm, "_year")));
    }
}
