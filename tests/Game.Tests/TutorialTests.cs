using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The guided tutorial, driven from the kingdom scene: the third main card starts it, the player's
// map actions and the OK, map and card Buttons advance it.
public class TutorialTests : GameTest
{
    static int Step => TutorialManager.instance.NextTutorialState;
    static string Text => SceneBuilder.Get<RTLTMPro.RTLTextMeshPro>(TutorialManager.instance, "_toturialText").text;
    static string Hand => PointerHand.instance.gameObject.activeInHierarchy ? SceneBuilder.Get<RectTransform>(PointerHand.instance, "_target").name : "hidden";
    static bool Interactable(string name) => GameHost.Find(name).GetComponent<Button>().interactable;
    static string TutorialText(int i) => SceneBuilder.Get<CardTextData[]>(TutorialManager.instance, "_cardTexts")[i].question;
    static int Soldiers(string state) => WarsManager.instance.GetSoldiersNumberInState(GameHost.Find(state).GetComponent<StateButton>());

    // Runs frames for this many real seconds, for the steps that await Task.Delay (GameHost.realTime
    // would first sleep until the real clock caught up with the game time of the fast waits).
    void Delay(float seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            System.Threading.Thread.Sleep(20);
            Run("wait 0.02");
        }
    }

    // The first main cards; the third one's event starts the tutorial, and the next draw ends the
    // year and saves.
    void PlayToTutorial(string secondCard = "right")
    {
        StartGame();
        Run("click StartButton", "wait 4", "swipe right", "wait 2", "swipe right", "wait 2", "swipe " + secondCard, "wait 3", "swipe right", "wait 3");
    }

    // Steps 2 to 5: the map dragged and zoomed, the two OKs.
    void MapIntro()
    {
        Run("drag 500 900 600 1000");
        Delay(1.5f);
        Run("scroll 1");
        Delay(1.5f);
        Run("click OkButton");
        Delay(1);
        Run("click OkButton");
        Delay(1.5f);
    }

    // Steps 0 to 18: the map, training two soldiers, three sent from B to A, B and A selected again.
    void PlayToStep19()
    {
        PlayToTutorial();
        Run("click MapButton");
        MapIntro();
        Run("click A", "click PlusButton", "click OkButton", "click OkButton", "click OkButton",
            "click ConfirmButton", "click PlusButton", "click ConfirmButton", "click OkButton", "click CrossButton",
            "click B", "click A", "drag 540 300 540 500", "wait 1", "click ConfirmButton");
        Delay(2.5f);
        Run("click B", "click A", "wait 1");
    }

    // Steps 0 to 22: the second move of one soldier from B to A, back to the cards.
    void PlayToStep22()
    {
        PlayToStep19();
        Run("click ConfirmButton");
        Delay(2.5f);
        Run("click OkButton", "click CardButton", "wait 40");
    }

    // The tutorial finished as a loaded save finishes it (GameManager.SetUpCardManager), then the map.
    void FinishTutorial(string secondCard)
    {
        PlayToTutorial(secondCard);
        TutorialManager.instance.SetNextTutorialState(32);
        Run("click MapButton");
    }

    [Fact]
    public void TutorialRunsFromTheThirdCardToItsEnd()
    {
        // The left answers: no follow-up card, card 1002 queued for a later year.
        StartGame();
        Run("click StartButton", "wait 4", "swipe left", "wait 2", "swipe left", "wait 3", "swipe left", "wait 3");
        Assert.Equal((1, "MapButton"), (Step, Hand));
        Run("click MapButton");
        Assert.Equal((2, TutorialText(0)), (Step, Text));
        MapIntro();
        Assert.Equal((6, "A"), (Step, Hand));
        Run("click B");
        Assert.Equal(6, Step);
        Run("click A", "click PlusButton", "click OkButton", "click OkButton", "click OkButton", "click ConfirmButton",
            "click PlusButton", "click ConfirmButton");
        Assert.Equal((12, 6), (Step, Soldiers("A")));
        Assert.False(Interactable("PlusButton"));
        Run("click OkButton", "click CrossButton");
        Assert.Equal((14, "B"), (Step, Hand));
        Run("click B", "click A", "wait 1", "click ConfirmButton");
        Assert.Equal(16, Step);
        Run("drag 540 300 540 500", "wait 1", "click ConfirmButton");
        Delay(2.5f);
        Assert.Equal((17, "B"), (Step, Hand));
        Run("click B", "click A", "wait 1", "click ConfirmButton");
        Delay(2.5f);
        Run("click OkButton");
        Assert.Equal((21, "CardButton"), (Step, Hand));
        Run("click CardButton", "wait 40", "swipe left", "wait 3");
        Assert.Equal(22, Step);
        Run("swipe left", "wait 3");
        Assert.Equal((23, "MapButton", 10), (Step, Hand, Soldiers("A")));
        Run("click MapButton");
        Delay(2.5f);
        Run("click A", "click C");
        Assert.Equal(26, Step);
        Run("drag 540 300 540 240", "wait 1", "click ConfirmButton");
        Delay(4.5f);
        Run("click OkButton", "click OkButton", "click CardButton", "click MapButton");
        Assert.Equal((31, TutorialText(22)), (Step, Text));
        Run("click OkButton", "wait 60");
        Assert.Equal(32, Step);
        Assert.False(WarsManager.instance.Tutorial);
        Assert.True(SceneBuilder.Get<bool>(WarsManager.instance, "_isWarBegins"));
        Assert.Equal(GameHost.Find("Player").transform, GameHost.Find("C").transform.parent);
    }

    [Fact]
    public void SaveDuringTheTutorialResumesAtTheSameStep()
    {
        PlayToTutorial();
        Assert.True(File.Exists(Path.Combine(DataDir, "SaveData", "0.sav")));
        StartGame();
        Run("wait 4");
        Assert.Equal((1, "MapButton"), (Step, Hand));
        Assert.True(Interactable("MapButton"));
        Run("click MapButton");
        Assert.Equal((2, TutorialText(0)), (Step, Text));
    }

    [Fact]
    public void CancellingAfterAResumeRewindsToTheEnemyStep()
    {
        // The year that wakes the soldiers ends with the card that completes step 22, and saves.
        PlayToStep22();
        Run("swipe right", "wait 3", "swipe right", "wait 3");
        StartGame();
        Run("wait 4");
        Assert.Equal((23, "MapButton"), (Step, Hand));
        Run("click MapButton");
        Delay(2.5f);
        Run("click A", "click C");
        Assert.Equal(26, Step);
        // Step 0 locked the cross; after the load it was never locked again.
        Run("click CrossButton");
        Assert.Equal(200, Step);
        Delay(2.5f);
        Assert.Equal((24, "A"), (Step, Hand));
    }

    [Fact]
    public void CancellingTheSecondDispatchRewindsToTheSecondRound()
    {
        PlayToStep19();
        Assert.Equal((19, 1), (Step, Soldiers("B")));
        // The cross, locked since step 13 (a load leaves it open), cancels the selection.
        GameHost.Find("CrossButton").GetComponent<Button>().interactable = true;
        Run("click CrossButton");
        Delay(2.5f);
        // Not the first round again: B, with one soldier left, could never send its three.
        Assert.Equal((17, "B"), (Step, Hand));
        Run("click B", "click A", "wait 1", "click ConfirmButton");
        Delay(2.5f);
        Assert.Equal(20, Step);
    }

    [Fact]
    public void TrainingWithoutSilverShowsTheWarningForThreeSeconds()
    {
        // The second card swiped left leaves silver at 0.45: four soldiers cost 0.4.
        FinishTutorial("left");
        for (int i = 0; i < 6 && !GameHost.Find("TutorialBoard").activeSelf; i++)
            Run("click A", "click PlusButton", "click ConfirmButton", "wait 1.5", "click CrossButton");
        Assert.True(GameHost.Find("TutorialBoard").activeSelf);
        Assert.Equal(TutorialText(25), Text);
        Delay(3.5f);
        Assert.False(GameHost.Find("TutorialBoard").activeSelf);
    }

    [Fact]
    public void ThreeYearsWithoutTheMapDrawTheReminderCard()
    {
        // After the tutorial the map stays shut; a queued card drawn three years on inserts the reminder.
        ResumeAfterTutorial();
        CardManager cm = CardManager.instance;
        for (int i = 0; i < 30 && SceneBuilder.Get<CardNumberData>(cm, "_showCardNumbers").id != 800; i++)
            Run("swipe right", "wait 3");
        Assert.Equal(800, SceneBuilder.Get<CardNumberData>(cm, "_showCardNumbers").id);
        Assert.True(cm.LastYearMapVisited + 2 < cm.GetYear());
        Assert.Contains("text BackText: " + TutorialText(23), Run("show"));
    }
}
