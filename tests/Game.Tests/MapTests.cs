using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The world map on the smallest map (P: A, B; E: C, D, F), played after the tutorial.
public class MapTests : GameTest
{
    void Restart()
    {
        StartGame();
        Run("wait 4");
    }

    static StateButton State(string n) => GameHost.Find(n).GetComponent<StateButton>();
    static string Owner(string n) => State(n).transform.parent.name;
    static int Soldiers(string n) => WarsManager.instance.GetSoldiersNumberInState(State(n));
    static T Get<T>(object o, string f) => SceneBuilder.Get<T>(o, f);
    static EnemyWarCommander Enemy => Get<List<EnemyWarCommander>>(WarsManager.instance, "_warCommandersList")[0];

    // Opens the map, selects `from`, taps `to` and confirms; a tape drag to the right of
    // `fewer`·200 px sends that many fewer soldiers than the dial's full count.
    void Send(string from, string to, int fewer = 0)
    {
        Run("click MapButton", "wait 1", "click " + from, "wait 1", "click " + to);
        if (fewer > 0) Run("drag 100 900 " + (100 + fewer * 200) + " 900", "wait 1");
        Run("click ConfirmButton", "wait 20");
    }

    void SwipeToNextYear()
    {
        if (GameHost.Find("CardButton").activeInHierarchy) Run("click CardButton", "wait 1");
        int year = CardManager.instance.GetYear();
        for (int i = 0; i < 10 && CardManager.instance.GetYear() == year; i++) Run("swipe right", "wait 3");
        Assert.Equal(year + 1, CardManager.instance.GetYear());
    }

    [Fact]
    public void DragPansWithinBoundsAndZoomSwapsTheWarRoom()
    {
        ResumeAfterTutorial();
        Run("click MapButton", "wait 1", "drag 540 960 740 860");
        Assert.Equal(new Vector3(200, -100), WorldMap.instance.transform.localPosition);
        Run("drag 540 960 -2000 960");
        Assert.Equal(-960f, WorldMap.instance.transform.localPosition.x, 2);
        string zoomedOut = Run("scroll -100");
        Assert.Contains("map scale 0.50, war room", zoomedOut);
        Assert.True(GameHost.Find("WarRoom").activeSelf);
        Assert.False(Get<bool>(CloudSpawner.instance, "_spawnPermission"));
        Assert.Contains("map scale 0.75", Run("scroll 100"));
        Assert.False(GameHost.Find("WarRoom").activeSelf);
        Assert.True(Get<bool>(CloudSpawner.instance, "_spawnPermission"));
        Run("pinch 200");
        Assert.True(WorldMap.instance.CurrentMapScale > 1.1f);
    }

    [Fact]
    public void PinchingOutOfTheWarRoomAtItsCornerStopsAt07AroundTheFingers()
    {
        ResumeAfterTutorial();
        // The war room panned to its corner: at 0.7 the map would not fill the view, so the pinch holds 0.7.
        Run("click MapButton", "wait 1", "scroll -100", "drag 540 960 2000 960", "drag 540 960 540 2500");
        Transform map = WorldMap.instance.transform;
        Vector3 underFingers = map.InverseTransformPoint(new Vector3(540, 960));
        Run("pinch 300");
        Assert.Equal(0.7f, WorldMap.instance.CurrentMapScale, 3);
        Assert.True(GameHost.Find("WarRoom").activeSelf);
        Vector3 now = map.TransformPoint(underFingers);
        Assert.Equal((540f, 960f), ((float)System.Math.Round(now.x), (float)System.Math.Round(now.y)));
    }

    [Fact]
    public void AMapClosedUnderTheTutorialBanTakesEachScrollOnceWhenReopened()
    {
        ResumeAfterTutorial();
        Run("click MapButton", "wait 1");
        WorldMap.instance.SetTutorialBan(true);
        Run("click CardButton", "wait 1");
        WorldMap.instance.SetTutorialBan(false);
        Run("click MapButton", "wait 1");
        Assert.Contains("map scale 0.50, war room", Run("scroll -100"));
    }

    [Fact]
    public void SelectingOwnStatePulsesNeighboursAndShowsItsSoldiers()
    {
        ResumeAfterTutorial();
        string shown = Run("click MapButton", "wait 1", "click A");
        Assert.Contains("text OneMove: 4", shown);
        Assert.Contains("text Asleep: 0", shown);
        Assert.True(Get<bool>(State("B").GetComponent<StateInnerOutline>(), "_highlightActive"));
        Assert.True(Get<bool>(State("C").GetComponent<StateInnerOutline>(), "_highlightActive"));
        Run("click CrossButton");
        Assert.False(Get<bool>(State("C").GetComponent<StateInnerOutline>(), "_highlightActive"));
        Assert.False(GameHost.Find("SoldierStatus").activeSelf);
    }

    [Fact]
    public void TrainingASoldierCostsSilverAndMoneyAndItSleepsTillNextYear()
    {
        ResumeAfterTutorial();
        float[] before = CardManager.instance.GetPartysValue();
        string shown = Run("click MapButton", "wait 1", "click A", "click PlusButton", "click ConfirmButton", "wait 2");
        Assert.Equal(5, Soldiers("A"));
        Assert.Contains("text Asleep: 1", shown);
        float[] after = CardManager.instance.GetPartysValue();
        Assert.Equal(before[1] - 0.1f, after[1], 3);
        Assert.Equal(before[3] - 0.1f, after[3], 3);
        Assert.Equal(before[2] + 0.1f, after[2], 3);
        var pack = (WarsManager.SoldierPackWM)WarsManager.instance.GetSoldierPack(State("A"));
        Assert.Equal(4, pack.oneMoveAvailable);
        SwipeToNextYear();
        Assert.Equal(5, pack.oneMoveAvailable);
    }

    [Fact]
    public void TheTapeDialChoosesHowManySoldiersMove()
    {
        ResumeAfterTutorial();
        // The dial turned to 0 leaves confirm disabled: no battle, nobody moves.
        Send("A", "C", 9);
        ExpectError("ConfirmButton is not interactable");
        Assert.Equal((4, 2), (Soldiers("A"), Soldiers("C")));
        Assert.Empty(Get<System.Collections.IList>(WarsManager.instance, "_enemyActiveLineHelpers"));
        Run("click CrossButton", "click CardButton", "wait 1");
        Send("A", "B", 1);
        Assert.Equal(1, Soldiers("A"));
        Assert.Equal(7, Soldiers("B"));
    }

    [Fact]
    public void AttackWonByTheRuleTakesTheStateAndDrawsItsLine()
    {
        ResumeAfterTutorial();
        // Army 0.5: 2 defenders·1.5 = 3 < 4 sent. We lose 2·1.25 → 2; 2·0.5 → 1 retreats to F.
        Send("A", "C");
        Assert.Equal("Player", Owner("C"));
        Assert.Equal(Color.white, State("C").stateImage.color);
        Assert.Equal(2, Soldiers("C"));
        Assert.Equal(1, Soldiers("F"));
        Assert.Equal(new List<int> { 10010 }, MapEventsHandler.instance.GetPendingStartCardIds());
        Assert.Equal(3, WarsManager.instance.NumberOfOurStates);
        Assert.Contains("battle lines: ours 0, enemy's 1 shown", Run("click EnemyLinesButton"));
        Assert.True(Get<bool>(State("C").GetComponent<StateInnerOutline>(), "_highlightActive"));
        Assert.Contains("battle lines: ours 0, enemy's 1", Run("click EnemyLinesButton"));
        Assert.Contains("battle lines: ours 0 shown", Run("click OurLinesButton"));
        // The year after, the box shows no line of the year before.
        SwipeToNextYear();
        Run("click MapButton", "wait 1", "click EnemyLinesButton");
        Assert.Empty(GameHost.Find("EnemyLines").GetComponentsInChildren<Image>());
    }

    [Fact]
    public void BeatenDefendersRetreatOnlyToANeighbourWithRoom()
    {
        ResumeAfterTutorial();
        // F, C's first neighbour of its own, is full (30 or more): the one retreating goes to D.
        WarsManager.instance.AddSoldierToState(State("F"), 40);
        Send("A", "C");
        Assert.Equal(("Player", 40, 1), (Owner("C"), Soldiers("F"), Soldiers("D")));
    }

    [Fact]
    public void WithTheMagicalSaddleSentSoldiersKeepTheirSecondMove()
    {
        // A save with the saddle: the load wakes every soldier with two moves.
        ResumeAfterTutorial();
        SceneBuilder.Set(WarsManager.instance, "_magicalSaddle", true);
        SaveSystem.SavePlayer("0");
        Restart();
        // A attacks C with all four; C's retreating defender reaches F.
        Send("A", "C");
        Assert.Equal(("Player", 2, 1), (Owner("C"), Soldiers("C"), Soldiers("F")));
        // Three of B's four go to A with a move left; the one staying keeps both.
        Run("click CardButton", "wait 1");
        Send("B", "A", 1);
        var a = (WarsManager.SoldierPackWM)WarsManager.instance.GetSoldierPack(State("A"));
        var b = (WarsManager.SoldierPackWM)WarsManager.instance.GetSoldierPack(State("B"));
        Assert.Equal((3, 3), (a.count, a.oneMoveAvailable));
        Assert.Equal((1, 1, 1), (b.count, b.oneMoveAvailable, b.twoMoveAvailable));
    }

    [Fact]
    public void AttackAtTheRulesEdgeIsLost()
    {
        ResumeAfterTutorial();
        // 3 < 3 sent fails: the enemy loses 3·0.5 → 1, none of our 3 comes back (3·0.25 → 0).
        Send("A", "C", 1);
        Assert.Equal("Enemy", Owner("C"));
        Assert.Equal(1, Soldiers("C"));
        Assert.Equal(1, Soldiers("A"));
        Assert.Contains("enemy's 1", Run("show"));
        // C plans on the weakened A, drops the plan a year later (2 soldiers keep none), plans again
        // and takes A in the fourth year; the done plan's line goes, with its label, the year after.
        for (int i = 0; i < 4; i++) SwipeToNextYear();
        Assert.Equal("Enemy", Owner("A"));
        GameObject label = Get<List<Image>>(Enemy, "_deactiveLineHelpers")[0].transform.GetChild(0).gameObject;
        SwipeToNextYear();
        Assert.True(label == null);
    }

    [Fact]
    public void EnemyEarnsPlansBuildsWithinItsMoneyThenTakesAWeakState()
    {
        ResumeAfterTutorial();
        Send("A", "B");
        SwipeToNextYear();
        // Income 100 pays one soldier at the base F; A, now empty, is the plan's target.
        Assert.Equal(0, Get<int>(Enemy, "_money"));
        Assert.Equal(1, Soldiers("F"));
        EnemyWarCommander.WarSides plan = Assert.Single(Enemy.PlannedWars);
        Assert.Equal(("C", "A"), (plan.ourState.name, plan.enemyState.name));
        Assert.Equal(1, GameHost.Find("EnemyPlans").transform.childCount);
        // The year's autosave holds the plan; the next year the enemy attacks from C.
        Restart();
        SwipeToNextYear();
        Assert.Equal("Enemy", Owner("A"));
        Assert.Equal(2, Soldiers("A"));
        Assert.Contains(State("A"), Get<List<StateButton>>(Enemy, "_newMilitaryBases"));
        Assert.Equal(1, WarsManager.instance.NumberOfOurStates);
        // The year's autosave came after the attack: its battle line comes back with a restart.
        Restart();
        Assert.Contains("battle lines: ours 1", Run("show"));
    }

    [Fact]
    public void ConqueringTheExcaliburStateStartsItsQuiz()
    {
        ResumeAfterTutorial();
        Send("B", "D");
        Assert.Equal(("Player", 3), (Owner("D"), WarsManager.instance.NumberOfOurStates));
        Run("click CardButton", "wait 1", "swipe right", "wait 3");
        Assert.Equal(10031, CardManager.instance.CurrentCardNumbers.id);
        // Intro, then question 1 right and question 2 left: both worthy.
        Run("swipe right", "wait 3", "swipe right", "wait 3", "swipe right", "wait 3", "swipe left", "wait 3");
        Assert.Equal(12031, CardManager.instance.CurrentCardNumbers.id);
        Assert.Contains(Animator.triggerHistory, t => t.EndsWith(": Excalibur"));
    }

    [Fact]
    public void AnUnworthyAnswerGoesBackToTheRetryCard()
    {
        ResumeAfterTutorial();
        Send("B", "D");
        // Question 1 left (unworthy), question 2 left (worthy): back to the retry card.
        Run("click CardButton", "wait 1", "swipe right", "wait 3", "swipe right", "wait 3", "swipe left", "wait 3");
        Run("swipe left", "wait 3", "swipe left", "wait 3");
        Assert.Equal(11035, CardManager.instance.CurrentCardNumbers.id);
        Run("swipe right", "wait 3");
        Assert.Equal(11033, CardManager.instance.CurrentCardNumbers.id);
        Assert.DoesNotContain(Animator.triggerHistory, t => t.EndsWith(": Excalibur"));
    }

    [Fact]
    public void AConquestRedrawsTheOutlinesAndWipesTheState()
    {
        ResumeAfterTutorial();
        Vector2 Size(string country) => ((RectTransform)GameHost.Find("Outline_" + country).transform).sizeDelta;
        Run("click MapButton", "wait 1");
        float player = Size("Player").x, enemy = Size("Enemy").x;
        var outline = State("C").GetComponent<StateInnerOutline>();
        Run("click A", "wait 1", "click C", "click ConfirmButton", "wait 2");
        Assert.True(Get<bool>(outline, "_wipeActive"));
        Assert.InRange(Get<float>(outline, "_wipeProgress"), 0.01f, 1f);
        Run("wait 20");
        Assert.False(Get<bool>(outline, "_wipeActive"));
        Assert.Equal(0f, State("C").stateImage.material.GetFloat("_WipeActive"));
        Assert.Equal(player + 150, Size("Player").x, 2);
        Assert.Equal(enemy, Size("Enemy").x, 2);
        Assert.True(GameHost.Find("Fill_Player").GetComponent<RawImage>().enabled);
    }

    [Fact]
    public void HandModeMirrorsTheMapToolAndTellsTheMenu()
    {
        ResumeAfterTutorial();
        var arcs = (RectTransform)GameHost.Find("MapToolArcs").transform;
        GameObject[] borders = Get<GameObject[]>(MenuManager.instance, "handButtonBorders");
        Run("click MapButton", "click HandButton");
        Assert.Equal(new Vector2(-300, -700), arcs.anchoredPosition);
        Assert.Equal(-1f, arcs.localScale.x);
        Assert.Equal(400f, ((RectTransform)GameHost.Find("MapButtons").transform).anchoredPosition.x);
        Assert.True(borders[1].activeSelf);
        Run("click RightHandButton");
        Assert.Equal(new Vector2(300, -700), arcs.anchoredPosition);
        Assert.Equal(1f, arcs.localScale.x);
        Assert.True(borders[0].activeSelf && !borders[1].activeSelf);
    }

    [Fact]
    public void TheMapIsSavedAndRestored()
    {
        ResumeAfterTutorial();
        Send("A", "C", 3);
        SwipeToNextYear();
        string[] before = Run("show").Split('\n').Where(l => l.StartsWith("state ")).ToArray();
        List<List<StateButton>> borders = Enemy.InBorders;
        int plans = Enemy.PlannedWars.Count;
        Restart();
        Assert.Equal(before, Run("show").Split('\n').Where(l => l.StartsWith("state ")).ToArray());
        Assert.Equal(borders.Select(l => l.Select(s => s.name)), Enemy.InBorders.Select(l => l.Select(s => s.name)));
        Assert.Equal(plans, Enemy.PlannedWars.Count);
        Assert.Contains(State("F"), Get<List<StateButton>>(Enemy, "_militaryBase"));
        Assert.Contains(State("A"), Get<List<StateButton>>(WarsManager.instance, "_militaryBase"));
    }

    // The enemy's own counts: its soldier total and its interior soldiers, against the map.
    static int EnemyTotal => Get<short>(Enemy, "_totalnumberOfOurSoldiers");
    static int EnemyInterior => Get<int>(Enemy, "_numberOfSoldierNotInBorder");
    static int EnemySoldiers(bool interiorOnly) => Enemy.GetStateSoldierDictionary().Where(p => !interiorOnly || !p.Key.isBorderState).Sum(p => p.Value.count);

    [Fact]
    public void AStateTakenFromTheEnemyCostsItsSoldiersAndBordersOnlyItsOwnStates()
    {
        ResumeAfterTutorial();
        Send("A", "C");
        // C's 2 defenders are gone (1 retreated to F); A, now bordering C, is ours, not the enemy's border.
        Assert.Equal(1, EnemyTotal);
        Assert.Equal(new[] { "D", "F" }, Enemy.InBorders[0].Select(s => s.name).OrderBy(n => n));
    }

    [Fact]
    public void TheEnemyTakingAStateKeepsItsCountsAndALostPendingBaseItsTimer()
    {
        ResumeAfterTutorial();
        Send("A", "B");
        SwipeToNextYear();
        SwipeToNextYear();
        // C took A with its 2 soldiers; all C's neighbours are the enemy's now, so C is interior.
        Assert.Equal("Enemy", Owner("A"));
        Assert.False(State("C").isBorderState);
        Assert.Equal(EnemySoldiers(true), EnemyInterior);
        Assert.Equal(EnemySoldiers(false), EnemyTotal);
        // B takes back A, the enemy's base still counting down: its timer goes with it.
        Send("B", "A");
        Assert.Equal("Player", Owner("A"));
        Assert.Empty(Get<System.Collections.IList>(Enemy, "_newMilitaryBasesTimers"));
        Assert.Empty(Get<List<byte>>(Enemy, "_newMilitaryBasesTimersNumber"));
        Assert.Equal(EnemySoldiers(false), EnemyTotal);
    }

    [Fact]
    public void WithTwoBasesTheEnemyStillBuildsWithinItsMoney()
    {
        ResumeAfterTutorial();
        Send("A", "B");
        // C takes A in the second year; A, a base, is the enemy's from the fourth year's turn.
        for (int i = 0; i < 4; i++) SwipeToNextYear();
        Assert.Equal(new[] { "F", "A" }, Get<List<StateButton>>(Enemy, "_militaryBase").Select(s => s.name));
        Assert.InRange(Get<int>(Enemy, "_money"), 0, 99);
        Assert.Equal(EnemySoldiers(false), EnemyTotal);
    }
}
