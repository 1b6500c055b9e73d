using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Weather and land taxes from main 2's cards: 2 R WinterComing / L RainComing, 4 R WinterIsHere /
// L RainIsHere, 6 R WinterGone / L IncreaseInLandTaxes, 8 R StormIsComing.
public class WeatherTests : GameTest
{
    static WeatherManager W => WeatherManager.instance;
    static int Step => SceneBuilder.Get<int>(W, "_weatherStep");
    static Image Img(string name) => SceneBuilder.Get<Image>(W, name);
    static RectTransform Layer(string name) => SceneBuilder.Get<RectTransform>(W, name);
    static float Bar(int i) => SceneBuilder.Get<Image[]>(CardManager.instance, "_paritesFiller")[i].fillAmount;
    static int Played(string clip) => AudioSource.history.Count(r => r.method == "PlayOneShot" && r.clip == clip);
    static bool On(Image im) => im.enabled && im.gameObject.activeInHierarchy;

    // A game past the tutorial at main 2's card `card` (0 = main 1's last): the save the game
    // writes, with the tutorial at its end (32), the deck moved on and one bar or the weather step
    // set, loaded by a restart.
    void StartFromSave(int card, int weather = 0, int bar = 0, float value = 0.5f, bool raining = false)
    {
        string save = Path.Combine(DataDir, "SaveData", "0.sav");
        if (File.Exists(save)) File.Delete(save);
        StartGame();
        Run("click StartButton", "wait 4");
        var data = new PlayerData();
        data.dataOthers.nextTutorialState = 32;
        data.dataOthers.weatherState = weather;
        data.dataOthers.isRaining = raining;
        data.dataAssetBundleManager.currentBundleIndex = 1;
        data.dataAssetBundleManager.currentCardInABundleIndex = 10 + card;
        data.dataCardManager.partysValue[bar] = value;
        Directory.CreateDirectory(Path.GetDirectoryName(save));
        using (var stream = File.Create(save))
            new BinaryFormatter().Serialize(stream, data);
        Restart();
    }

    void Restart()
    {
        StartGame();
        Run("wait 4");
    }

    [Fact]
    public void WinterComesFreezesAndGoes()
    {
        StartFromSave(2);
        Run("swipe right", "wait 8");
        Assert.Equal(3, Step);
        Assert.Equal(0.1f, Img("_frozenScreen").color.a, 3);
        Assert.True(Layer("_snowNotMuch").gameObject.activeSelf);
        Assert.True(Played("Wind") >= 2);
        // The light layer has arrived and scrolls each frame.
        Material light = SceneBuilder.Get<Material>(W, "_snowNotMuchMaterial");
        Run("wait 10");
        float y = light.GetFloat("_OffsetY");
        Run("wait 1");
        Assert.True(light.GetFloat("_OffsetY") < y);

        Run("swipe right", "wait 2", "swipe right", "wait 45");
        Assert.Equal(8, Step);
        Assert.Equal(0.9f, Img("_frozenScreen").color.a, 3);
        Assert.True(On(Img("_frozenColorImage")));
        Assert.True(Played("Blizzard") >= 3);
        Assert.Equal("WeatherHighLayer", Layer("_snowNotMuch").parent.name);

        Run("swipe left", "wait 2", "swipe right", "wait 40");
        Assert.Equal(9, Step);
        Assert.Equal(0f, Img("_frozenScreen").color.a);
        Assert.False(On(Img("_frozenColorImage")));
        Assert.True(Layer("_snowALot").anchoredPosition.y <= -2 * Screen.height);
        int blizzard = Played("Blizzard");
        Run("wait 20");
        Assert.Equal(blizzard, Played("Blizzard"));
        Assert.Contains("weather step 9", GameHost.Run("show"));
    }

    [Fact]
    public void RainComesWithStormAndThunder()
    {
        StartFromSave(2);
        Run("swipe left", "wait 8");
        Assert.Equal(3, Step);
        Assert.True(Layer("_rainNotMuch").gameObject.activeSelf);
        Assert.False(Layer("_snowNotMuch").gameObject.activeSelf);
        Assert.False(Img("_frozenScreen").enabled);
        Assert.Equal(1, Played("Rain"));

        Run("swipe right", "wait 2", "swipe left");
        Assert.True(On(Img("_stormColorImage")));
        Assert.True(On(Img("_thunder")));
        Run("wait 15");
        Assert.Equal(8, Step);
        Assert.True(Played("Thunder") >= 1);
        Assert.True(Layer("_rainALot").anchoredPosition.y <= -Screen.height);
        // Rain falls sixteen times faster than snow, and more after the last ramp.
        Assert.Equal(-2f, SceneBuilder.Get<float>(W, "_aLotSpeed"), 3);
        string show = GameHost.Run("show");
        Assert.Contains("stormColorImage", show);
        Assert.Contains("rainALot", show);
    }

    [Fact]
    public void LandTaxesRiseInTenStepsAndStormOnlyLogs()
    {
        StartFromSave(6);
        float land = Bar(0);
        Run("swipe left", "wait 5");
        Assert.InRange(Bar(0) - land, 0.04f, 0.08f);
        Run("wait 20");
        Assert.Equal(land + 0.2f, Bar(0), 3);

        var logs = new List<string>();
        Application.LogCallback onLog = (c, s, t) => logs.Add(c);
        Application.logMessageReceived += onLog;
        Run("swipe right", "wait 1", "swipe right", "wait 3");
        Application.logMessageReceived -= onLog;
        Assert.Contains("Event 24", logs);
        Assert.Equal(0, Step);
        Assert.False(Layer("_rainNotMuch").gameObject.activeSelf || Layer("_snowNotMuch").gameObject.activeSelf);
    }

    [Fact]
    public void WeatherStopsInAvalonAndRainGoesOnAfter()
    {
        // Land 0.19: the two rain cards take 0.05 each, the card between 0.10; the king dies
        // on the storm.
        StartFromSave(2, bar: 0, value: 0.19f);
        Run("swipe left", "wait 8", "swipe left", "wait 2", "swipe left", "wait 15");
        Assert.True(On(Img("_stormColorImage")));
        Run("swipe right", "wait 5");
        Assert.True(SceneBuilder.Get<bool>(CardManager.instance, "_isInAvalon"));
        Assert.Equal(8, Step);
        Assert.False(Layer("_rainNotMuch").gameObject.activeSelf);
        Assert.False(Img("_frozenScreen").gameObject.activeSelf);
        Assert.False(On(Img("_stormColorImage")));
        int rain = Played("Rain");

        for (int i = 0; i < 8; i++) Run("swipe right", "wait 5");
        Assert.False(SceneBuilder.Get<bool>(CardManager.instance, "_isInAvalon"));
        Run("wait 15");
        // Rain goes on as rain: its layers, the storm and its sound, not the winter's. (The year's
        // save on the way back reads the step, which lowers 8 to 7.)
        Assert.InRange(Step, 7, 8);
        Assert.True(Layer("_rainALot").gameObject.activeSelf);
        Assert.False(Layer("_snowALot").gameObject.activeSelf);
        Assert.True(On(Img("_stormColorImage")));
        Assert.False(On(Img("_frozenColorImage")));
        Assert.Equal(rain + 1, Played("Rain"));
        Assert.Equal(0, Played("Blizzard"));
    }

    [Fact]
    public void SavedWinterResumesAfterARestart()
    {
        // Main 1's last card, main 2's first and the winter card make a year: the game saves at
        // step 1.
        StartFromSave(0);
        Run("swipe left", "wait 3", "swipe left", "wait 3", "swipe right", "wait 1");
        Assert.Equal(1, SaveSystem.LoadPlayer("0").dataOthers.weatherState);
        Restart();
        Assert.True(Step >= 1);
        Assert.True(On(Img("_frozenScreen")));
        Assert.Equal(0.1f, Img("_frozenScreen").color.a, 3);
        Run("wait 12");
        Assert.InRange(Layer("_snowNotMuch").anchoredPosition.y, -Screen.height - 5, -Screen.height);
        Assert.True(Played("Wind") >= 1);
    }

    [Fact]
    public void ResumedStagesMatchThePlayedEnd()
    {
        // Step 2 (WinterIsComing done) puts the light snow where its slide ends, on screen.
        StartFromSave(2, weather: 2);
        Assert.True(Layer("_snowNotMuch").gameObject.activeSelf);
        Assert.Equal(-Screen.height, Layer("_snowNotMuch").anchoredPosition.y, 0);
        Run("wait 40");
        Assert.Equal(8, Step);
        Assert.Equal(0.9f, Img("_frozenScreen").color.a, 3);

        // A rain saved at step 1 comes back as rain, with no frost.
        StartFromSave(0);
        Run("swipe left", "wait 3", "swipe left", "wait 3", "swipe left", "wait 1");
        Assert.True(SaveSystem.LoadPlayer("0").dataOthers.isRaining);
        Restart();
        Assert.True(Layer("_rainNotMuch").gameObject.activeSelf);
        Assert.False(Layer("_snowNotMuch").gameObject.activeSelf);
        Assert.False(Img("_frozenScreen").enabled);
        Assert.Equal(0, Played("Wind"));

        // Heavy rain saved at step 8 comes back as rain too, with no frost.
        StartFromSave(4, weather: 8, raining: true);
        Assert.True(On(Img("_stormColorImage")));
        Assert.False(Img("_frozenScreen").enabled);
    }
}
