using System;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneBuilder;

// Blackjack, jousting and the cloud storm, played from the kingdom scene.
public class MinigameTests : GameTest
{
    static BlackjackManager Bj => BlackjackManager.instance;
    static Jousting Joust => Jousting.instance;
    static CloudSpawner Clouds => CloudSpawner.instance;
    static string Question => Get<RTLTextMeshPro>(CardManager.instance, "_question").text;
    static float Bar(int i) => CardManager.instance.GetPartysValue()[i];
    static bool StormRunning => Get<bool>(Clouds, "_chaosIsRunning");


    static bool Until(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 30 && !done(); i++) GameHost.Frames(1);
        return done();
    }

    // Swipes n cards right (or left), each once the card takes a swipe again.
    void Swipes(int n, string direction = "right")
    {
        for (int i = 0; i < n; i++)
        {
            Assert.True(Until(() => CardController.instance.enabled, 6));
            Run("swipe " + direction, "wait 1");
        }
    }

    // Plays right until the card showing asks this.
    void SwipeTo(string question)
    {
        for (int i = 0; i < 6 && !Question.StartsWith(question); i++) Swipes(1);
        Assert.StartsWith(question, Question);
    }

    // Taps n clouds (storm clouds or not) as they drift in; returns the names tapped.
    List<string> TapClouds(int n, bool storm = false)
    {
        var tapped = new List<string>();
        while (tapped.Count < n && Until(() => Cloud(storm) != null, 30))
        {
            tapped.Add(Cloud(storm).name);
            Run("tap " + tapped[^1]);
        }
        return tapped;
    }

    static Cloud Cloud(bool storm) => Get<Cloud[]>(Clouds, "_pool").FirstOrDefault(c => c.gameObject.activeInHierarchy && c.enabled && c.isStorm == storm);

    // Taps ordinary clouds while the storm's timer runs, then waits for the last cloud to leave;
    // returns the score the storm ended with.
    int PlayStorm(int taps)
    {
        Assert.True(Until(() => StormRunning, 8));
        int score = 0;
        for (int i = 0; i < taps && Get<Slider>(Clouds, "_timerSlider").value < 1; i++) TapClouds(1);
        Assert.True(Until(() => { if (StormRunning) score = Get<int>(Clouds, "_cloudNeedToChaos"); return !StormRunning; }, 60));
        return score;
    }

    static void AssertResultCardInserted(int score)
    {
        CardNumberData[] cards = Get<CardNumberData[]>(Clouds, "_cardNums");
        Assert.True(AssetBundleManager.instance.IsCardWaitingInDeck(cards[score >= 80 ? 1 : 0]));
    }

    [Fact]
    public void BlackjackIsPlayedBySwipesAndPaysTheResult()
    {
        StartAfterTutorial();
        Run("click GetReadyBlackJack");
        SwipeTo("A stranger invites");
        Swipes(3);
        Assert.Equal("Beat the dealer's score to win money.", Question);
        Swipes(1);
        Run("wait 3");
        Assert.Equal($"Your score is {Get<int>(Bj, "_playerScore")}. Another card?", Question);
        float money = Bar(3);
        Run("swipe left", "wait 8");
        int you = Get<int>(Bj, "_playerScore"), dealer = Get<int>(Bj, "_dealerScore");
        Assert.InRange(dealer, 17, 26);
        bool win = dealer > 21 || dealer < you, tie = dealer == you;
        Assert.Equal(win ? $"You win: {you} against {dealer}." : tie ? $"A tie: {you} against {dealer}. Half the prize is yours." : $"You lose: {you} against {dealer}.", Question);
        Assert.Equal(money + (win ? 0.1f : tie ? 0.05f : 0), Bar(3), 3);
        Assert.Equal((1, win ? 1 : 0, win || tie ? 0 : 1), (MenuManager.instance.BlackJackPlayedCount, MenuManager.instance.BlackJackWins, MenuManager.instance.BlackJackLosts));
        Swipes(1);
        Assert.Equal("The stranger packs his cards and leaves.", Question);
        Swipes(1);
        Assert.False(Get<bool>(CardManager.instance, "_isBlackJackOrTutorialRunning"));
        Assert.True(Get<Button>(Bj, "_blackjackButton").interactable);
    }

    // A deck left holding only these cards (index = suit * 13 + rank, rank 0 the ace).
    static void Deck(params int[] cards)
    {
        List<int> deck = Get<List<int>>(Bj, "_availableCardIndices");
        deck.Clear();
        deck.AddRange(cards);
    }

    [Fact]
    public void AcesCountForTheirOwnHandAndTheDealerStandsOn17()
    {
        StartAfterTutorial();
        Run("click GetReadyBlackJack");
        SwipeTo("A stranger invites");
        Swipes(3);
        // The player's first card, dealt at the "Deal" swipe's event, is made an ace by the seed.
        int seed = Enumerable.Range(0, 500).First(s => { UnityEngine.Random.InitState(s); return UnityEngine.Random.Range(0, 52) % 13 == 0; });
        UnityEngine.Random.InitState(seed);
        EventHandler.instance.PlayEvent((byte)TutorialEvents.StartedTutorial);
        Assert.Equal(11, Get<int>(Bj, "_playerScore"));
        // The dealer: an ace, then a 5 face down (soft 16).
        Deck(13);
        Assert.True(Until(() => Get<List<int>>(Bj, "_availableCardIndices").Count == 0, 3));
        Deck(4);
        Run("wait 4");
        Assert.Equal(16, Get<int>(Bj, "_dealerScore"));
        // The player hits two 9s: A+9 = 20, then 29 counts the ace as 1: 19.
        Deck(8);
        Swipes(1);
        Deck(21);
        Swipes(1);
        Run("wait 2");
        Assert.Equal("Your score is 19. Another card?", Question);
        // The dealer draws a 6 (22, the ace drops: 12), then a 5 and stands on 17.
        Deck(5);
        Run("swipe left");
        Assert.True(Until(() => Get<List<int>>(Bj, "_availableCardIndices").Count == 0, 4));
        Deck(17);
        Run("wait 6");
        Assert.Equal("You win: 19 against 17.", Question);
    }

    [Fact]
    public void TooLittleMoneyOrArmyRefusesTheGames()
    {
        StartAfterTutorial();
        Run("click GetReadyBlackJack");
        SwipeTo("A stranger invites");
        Swipes(3);
        CardManager.instance.AddToParty(3, 0.03f - Bar(3));
        CardManager.instance.AddToParty(2, 0.03f - Bar(2));
        Run("wait 1", "swipe right", "wait 3");
        Assert.Equal("You do not have enough money to play.", Question);
        // The money held before the swipe is paid back.
        Assert.Equal(0.06f, Bar(3), 3);
        Swipes(1);
        Run("click GetReadyJousting");
        SwipeTo("A knight challenges");
        Swipes(5);
        Run("wait 2");
        Assert.Equal("Your army is too weak to joust.", Question);
        Assert.Contains("button GetReadyJousting", ScreenText.Lines());
        // The field the tap check opened is closed and the bars are back.
        Assert.False(Get<RectTransform>(Joust, "_parentRectTransform").gameObject.activeSelf);
        Assert.DoesNotContain(ScreenText.Lines(), l => l.Contains("(hidden)"));
        Swipes(1);
        Assert.False(Get<bool>(CardManager.instance, "_isBlackJackOrTutorialRunning"));
        Assert.Equal((0, 0), (MenuManager.instance.BlackJackPlayedCount, MenuManager.instance.JoustingPlayedCount));
    }

    // From the jousting button to the first pass: the entry card, the rules and the tap check.
    void RideOut(bool tapCheck)
    {
        Run("click GetReadyJousting");
        SwipeTo("A knight challenges");
        Swipes(3);
        Transform lance = Get<RectTransform>(Joust, "_ourLance");
        float angle = lance.eulerAngles.z;
        if (tapCheck) Run("tap", "wait 0.1");
        if (tapCheck) Assert.True(lance.eulerAngles.z > angle);
        Swipes(1);
        Assert.Equal("Three passes. The better hits win. Ready?", Question);
        Swipes(1);
    }

    void AssertJoustResult(float army)
    {
        int us = Get<int>(Joust, "_ourScore"), enemy = Get<int>(Joust, "_enemyScore");
        Assert.Equal(us > enemy ? $"You win, {us} to {enemy}!" : us < enemy ? $"You lose, {us} to {enemy}." : $"A tie, {us} to {enemy}.", Question);
        Assert.Equal(army + Math.Sign(us - enemy) * 0.1f, Bar(2), 3);
        Assert.Equal((1, us > enemy ? 1 : 0), (MenuManager.instance.JoustingPlayedCount, MenuManager.instance.JoustingWins));
        Assert.Contains("button GetReadyJousting", ScreenText.Lines());
    }

    // How far the lance sinks in 0.3 s once three taps have lifted it.
    float Sink()
    {
        Transform lance = Get<RectTransform>(Joust, "_ourLance");
        Run("tap", "wait 0.2", "tap", "wait 0.2", "tap", "wait 0.2");
        float angle = lance.eulerAngles.z;
        Run("wait 0.3");
        return angle - lance.eulerAngles.z;
    }

    [Fact]
    public void JoustIsRiddenWithTaps()
    {
        StartAfterTutorial();
        RideOut(true);
        float army = Bar(2), sink = Sink();
        GameObject field = Get<RectTransform>(Joust, "_parentRectTransform").gameObject;
        for (int i = 0; i < 80 && field.activeSelf; i++) Run("tap", "wait 0.3");
        Run("wait 2");
        Assert.False(field.activeSelf);
        Assert.True(Get<int>(Joust, "_ourScore") > 0);
        AssertJoustResult(army);
        // In a second joust the tap check's drift is stopped too: the lance sinks as fast.
        Swipes(2);
        RideOut(true);
        Assert.Equal(sink, Sink(), 3);
    }

    // Also on a screen half the reference size, where the canvas is scaled by 0.5 (as its scaler
    // sets it): the untapped lance passes under the shield as it does at full size.
    [Theory, InlineData(1f), InlineData(0.5f)]
    public void UntappedLanceScoresNothingAndRidersTurnOnTheTurnPoints(float canvasScale)
    {
        StartAfterTutorial();
        Canvas canvas = UIManager.instance.GetCanvas();
        canvas.scaleFactor = canvasScale;
        canvas.transform.localScale = Vector3.one * canvasScale;
        RideOut(false);
        float army = Bar(2);
        // The return pass ends on the left turn point: the frame after the turn, one step right of it.
        Assert.True(Until(() => Get<float>(Joust, "_roundIncreasing") == 4f, 30));
        float turn = Get<RectTransform[]>(Joust, "_turnPoints")[0].position.x;
        Assert.Equal(turn + 220 * canvasScale * Time.deltaTime, Get<RectTransform>(Joust, "_us").position.x, 2);
        Assert.True(Until(() => !Get<RectTransform>(Joust, "_parentRectTransform").gameObject.activeSelf, 30));
        Run("wait 2");
        Assert.Equal(0, Get<int>(Joust, "_ourScore"));
        AssertJoustResult(army);
    }

    [Fact]
    public void TappedCloudsStartAStormThatEndsWithItsCardTwice()
    {
        StartAfterTutorial();
        Run("click MapButton");
        for (int storm = 1; storm <= 2; storm++)
        {
            TapClouds(4);
            Run("wait 3");
            string start = TapClouds(1)[0];
            // The first storm's starting cloud is tapped again as it flies off, once the idle
            // count-up has had its turn and before the storm begins: no second storm starts. (The
            // second's, spawned at the top by the storm's down wind, is blown off at once.)
            if (storm == 1) Run("wait 4", "tap " + start);
            Assert.Equal(storm, MenuManager.instance.ChaosCloudPlayedCount);
            // The first storm is played hard enough to reach 80, the second not at all.
            int score = PlayStorm(storm == 1 ? 400 : 0);
            Assert.Equal(storm == 1, score >= 80);
            // It ended once every cloud was back in the pool, each once.
            Assert.Equal(20, Get<Queue<int>>(Clouds, "_poolQueue").Distinct().Count());
            AssertResultCardInserted(score);
            Assert.Equal(storm, MenuManager.instance.ChaosCloudWins + MenuManager.instance.ChaosCloudLosts);
            // Clouds spawn at the calm rate again, one each 5 s (as slow as the idle count-up):
            // four are in by 22 s.
            Run("wait 22");
            Assert.Equal(5f, Get<float>(Clouds, "_spawnCooldown"));
        }
        Assert.Equal(1, MenuManager.instance.ChaosCloudWins);
    }

    [Fact]
    public void StormScoresOnePerCloudAndLosesThreeForAStormCloud()
    {
        StartAfterTutorial();
        Run("click MapButton");
        TapClouds(5);
        Assert.True(Until(() => StormRunning, 8));
        int taps = 0;
        for (; Cloud(true) == null && taps < 300; taps++) TapClouds(1);
        // A second tap on the bursting storm cloud scores nothing.
        Run("tap " + TapClouds(1, true)[0]);
        Assert.Equal(taps - 3, Get<int>(Clouds, "_cloudNeedToChaos"));
        Assert.Contains("text StormScore: " + (taps - 3), ScreenText.Lines());
    }

    [Fact]
    public void StormCloudsComeInAboutOneSpawnInFifteen()
    {
        StartAfterTutorial();
        Run("click MapButton");
        TapClouds(5);
        Assert.True(Until(() => StormRunning, 8));
        // Each cloud that comes on while the storm's timer runs is a spawn; the ordinary ones are
        // tapped, so the pool keeps turning.
        Cloud[] pool = Get<Cloud[]>(Clouds, "_pool");
        bool[] shown = pool.Select(c => c.gameObject.activeInHierarchy).ToArray();
        int spawns = 0, storms = 0;
        while (Get<Slider>(Clouds, "_timerSlider").value < 1)
        {
            if (Cloud(false) != null) Run("tap " + Cloud(false).name);
            else GameHost.Frames(1);
            for (int i = 0; i < pool.Length; i++)
            {
                bool on = pool[i].gameObject.activeInHierarchy;
                if (on && !shown[i]) { spawns++; if (pool[i].isStorm) storms++; }
                shown[i] = on;
            }
        }
        // About one in fifteen, not one in the three cloud sprites.
        Assert.True(spawns > 60, spawns + " spawns");
        Assert.InRange(storms, 1, spawns / 8);
    }

    [Fact]
    public void TapsBeforeTheTutorialEndsOnlyCountDown()
    {
        StartGame();
        // The clouds are on the map, which opens once the tutorial has started, four cards in.
        Run("click StartButton", "wait 4");
        Swipes(4);
        Run("click MapButton");
        TapClouds(7);
        Assert.False(StormRunning);
        Assert.Equal(0, Get<int>(Clouds, "_cloudNeedToChaos"));
        Run("wait 20");
        Assert.Equal(5, Get<int>(Clouds, "_cloudNeedToChaos"));
        TutorialManager.instance.SetNextTutorialState(32);
        TapClouds(5);
        Assert.True(Until(() => StormRunning, 8));
    }

    [Fact]
    public void StormAfterTheMapZoomedOutAndInEnds()
    {
        StartAfterTutorial();
        Run("click MapButton");
        // What WorldMap does past its 0.7 zoom switch, out and back in.
        Clouds.FadeOutClouds(.8f);
        Run("wait 1");
        Clouds.enabled = true;
        Clouds.FadeInClouds(.8f);
        Run("wait 1");
        var queue = Get<Queue<int>>(Clouds, "_poolQueue");
        Assert.Equal(queue.Count, queue.Distinct().Count(i => !Get<Cloud[]>(Clouds, "_pool")[i].gameObject.activeSelf));
        TapClouds(5);
        AssertResultCardInserted(PlayStorm(50));
    }
}
