using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Death, Avalon and the death screen. Deaths come before main card 3, where the tutorial starts.
// A bar is brought next to an extreme with CardManager.AddToParty (the game's own method; real
// swipes move a bar by 0.05 at most on these cards), then a real swipe kills the king.
public class DeathTests : GameTest
{
    static CardManager Cards => CardManager.instance;
    static string Question => SceneBuilder.Get<RTLTextMeshPro>(Cards, "_question").text;
    static string BackText => SceneBuilder.Get<RTLTextMeshPro>(Cards, "_backcardText").text;
    static float Fill(int party) => SceneBuilder.Get<Image[]>(Cards, "_paritesFiller")[party].fillAmount;
    static CardTextData[] DeathCards => SceneBuilder.Get<CardTextData[]>(Cards, "_deathCardArray");
    static CardTextData[] AvalonTexts => SceneBuilder.Get<CardTextData[]>(DeathMenuController.instance, "_cardTexts");
    static int Year => SceneBuilder.Get<int>(Cards, "_year");

    void Drive(byte party, float to)
    {
        Cards.AddToParty(party, to - Fill(party));
        Run("wait 1");
    }

    // The death card's swipe enters Avalon; six intro cards, the quiz answered right, the closing card.
    void PassAvalon(bool entered = false)
    {
        if (!entered) Run("swipe left", "wait 3");
        for (int i = 0; i < 6; i++) Run("swipe left", "wait 1");
        Run("swipe right", "wait 1", "swipe right", "wait 3");
    }

    // Enemy soldier markers are made on the map, which shows only while the map panel is open (as
    // its Button opens it); see the report.
    void RuleAsNewKing()
    {
        SceneBuilder.Get<Transform>(WarsManager.instance, "_map").parent.gameObject.SetActive(true);
        Run("click RuleAsNewKing", "wait 2");
    }

    [Fact]
    public void BarAtExtremeShowsItsDeathCardAndTheNextDeathTheOtherOfThePair()
    {
        StartAfterTutorial();
        Drive(3, 0.03f);
        Run("swipe left", "wait 2");                 // card 1: money -5
        Assert.Equal(DeathCards[3 * 4 + 2].question, Question);
        PassAvalon();
        RuleAsNewKing();
        Drive(3, 0.03f);
        Run("swipe right", "wait 2");                // card 2: money -5
        Assert.Equal(DeathCards[3 * 4 + 3].question, Question);
        Assert.Equal(2, Cards.NumberOfDeaths);
    }

    [Fact]
    public void AvalonPlaysIntroAndQuizAndStopsTheWeatherUntilTheReturn()
    {
        StartAfterTutorial();
        EventHandler.instance.PlayEvent((byte)MapEvents.WinterComing);
        Run("wait 8");
        GameObject frost = SceneBuilder.Get<Image>(WeatherManager.instance, "_frozenScreen").gameObject;
        Assert.True(frost.activeSelf);
        Drive(2, 0.97f);
        Run("swipe left", "wait 2", "swipe left", "wait 3");
        Assert.Equal(AvalonTexts[1].question, Question);
        Assert.False(frost.activeSelf);
        for (int i = 2; i < 7; i++) { Run("swipe left", "wait 1"); Assert.Equal(AvalonTexts[i].question, Question); }
        int year = Year;
        Run("swipe left", "wait 1");                 // the quiz: a year more, the army bar shown
        Assert.Equal(AvalonTexts[7].question, Question);
        Assert.Equal(year + 1, Year);
        Assert.True(SceneBuilder.Get<Image[]>(Cards, "_partyBackgrounds")[2].transform.parent.gameObject.activeSelf);
        Run("swipe left", "wait 1");                 // a wrong answer
        Assert.Equal(AvalonTexts[8].question, Question);
        Run("swipe left", "wait 1");                 // the quiz again, its bar still shown
        Assert.Equal(AvalonTexts[7].question, Question);
        Assert.True(SceneBuilder.Get<Image[]>(Cards, "_partyBackgrounds")[2].transform.parent.gameObject.activeSelf);
        Run("swipe right", "wait 1");
        Assert.Equal(AvalonTexts[9].question, Question);
        Run("swipe right", "wait 3");
        Assert.True(frost.activeSelf);
        Assert.True(GameHost.Find("DeathMenu").activeSelf);
    }

    [Fact]
    public void DeathScreenHandsTheMarkedBorderStateOverAndANewKingPlaysOn()
    {
        StartAfterTutorial();
        Drive(2, 0.97f);
        Run("swipe left", "wait 2");
        PassAvalon();
        Assert.Equal(Cards.GetYearInPower().ToString(), GameHost.Find("YearsInPower").GetComponent<RTLTextMeshPro>().text);
        Assert.Equal("0", GameHost.Find("ConqueredStates").GetComponent<RTLTextMeshPro>().text);
        Image b = GameHost.Find("B").GetComponent<Image>(), a = GameHost.Find("A").GetComponent<Image>();
        Assert.Equal(0.9f, b.transform.localScale.x, 3);
        Assert.Equal(1f, a.transform.localScale.x, 3);
        float min = 1, max = 0;                      // the marked state blinks white to red and back
        for (int i = 0; i < 90; i++) { GameHost.Frames(1); min = Mathf.Min(min, b.color.g); max = Mathf.Max(max, b.color.g); }
        Assert.True(min < 0.05f && max > 0.95f, min + " " + max);
        Run("swipe left");                           // no swiping on the death screen
        Assert.Equal("101", SceneBuilder.Get<CardNumberData>(Cards, "_showCardNumbers").id.ToString());
        int year = Year;
        RuleAsNewKing();
        Assert.Equal("Enemy", b.transform.parent.name);
        Assert.Equal(1f, b.transform.localScale.x, 3);
        Assert.Equal(1, SceneBuilder.Get<short>(WarsManager.instance, "_numberOfOurStates"));
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f }, new[] { Fill(0), Fill(1), Fill(2), Fill(3) });
        Run("swipe left", "wait 2");                 // card 2 played, card 3 next
        Assert.Equal(12103, SceneBuilder.Get<CardNumberData>(Cards, "_showCardNumbers").id);
        Assert.Equal(year, Year);
    }

    [Fact]
    public void DeathScreenShowsTheYearsInPowerOfTheDeadKing()
    {
        ResumeAfterTutorial();
        for (int i = 0; i < 6; i++) Run("swipe right", "wait 3");    // two years turn
        int years = Cards.GetYearInPower();
        Assert.Equal(3, years);
        Drive(2, 0.03f);
        Run("swipe right", "wait 2");                // card 10110: army -5
        PassAvalon();
        Assert.Equal(years.ToString(), GameHost.Find("YearsInPower").GetComponent<RTLTextMeshPro>().text);
    }

    [Fact]
    public void DeathScreenAllowsNoSwipeWhenTheCardAfterTheDeathEndsTheYear()
    {
        ResumeAfterTutorial();
        Run("swipe right", "wait 3", "swipe right", "wait 3");
        Drive(2, 0.97f);
        Run("swipe right", "wait 2");                // card 102: army +10, the year's second card
        PassAvalon();                                // the card after the death is the third
        int year = Year;
        Run("wait 3", "swipe right", "wait 3");
        Assert.Equal(10107, SceneBuilder.Get<CardNumberData>(Cards, "_showCardNumbers").id);
        Assert.Equal(year, Year);
        RuleAsNewKing();
        Run("swipe right", "wait 3");
        Assert.Equal(103, SceneBuilder.Get<CardNumberData>(Cards, "_showCardNumbers").id);
    }

    [Fact]
    public void SecondDeathGoesThroughAvalonAgain()
    {
        StartAfterTutorial();
        Drive(2, 0.97f);
        Run("swipe left", "wait 2");
        PassAvalon();
        RuleAsNewKing();
        Drive(1, 0.97f);
        Run("swipe right", "wait 2");                // card 2: silver +10
        Assert.Equal(DeathCards[1 * 4].question, Question);
        Run("swipe left", "wait 3");
        Assert.Equal(AvalonTexts[1].question, Question);
        Assert.False(GameHost.Find("DeathMenu").activeSelf);
        PassAvalon(true);
        Assert.True(GameHost.Find("DeathMenu").activeSelf);
    }

    [Fact]
    public void DeathInTheTutorialPutsAvalonCardZeroBackAndResetsTheBars()
    {
        StartGame();
        Run("click StartButton", "wait 4");
        Drive(2, 0.97f);
        Run("swipe left", "wait 2");
        Assert.Equal(DeathCards[2 * 4].question, Question);
        Assert.False(SceneBuilder.Get<bool>(Cards, "_isInAvalon"));
        // The swipe's own +0.03 runs beside the reset's -0.47, so the army ends at 0.53.
        Assert.InRange(Fill(2), 0.45f, 0.55f);
        CardNumberData avalonZero = SceneBuilder.Get<CardNumberData[]>(DeathMenuController.instance, "_cardNums")[0];
        Assert.True(AssetBundleManager.instance.IsCardWaitingInDeck(avalonZero));
        Run("swipe left", "wait 2");
        Assert.Equal(AvalonTexts[0].question, BackText);
    }

    [Fact]
    public void FollowUpCardOnTheDeadlySidePostponesTheDeath()
    {
        StartAfterTutorial();
        Drive(0, 0.97f);
        Run("swipe right", "wait 2");                // card 1: land +5, follow-up 1001
        Assert.Equal(12111, SceneBuilder.Get<CardNumberData>(Cards, "_showCardNumbers").id);
        Assert.NotNull(SceneBuilder.Get<Coroutine[]>(Cards, "_partiesVibrations")[0]);
        Assert.False(SceneBuilder.Get<bool>(Cards, "_isInAvalon"));
        Run("swipe left", "wait 2");                 // 1001: land +5 kills
        Assert.Equal(DeathCards[0].question, Question);
    }
}
