using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program in its own data folder and fails when an exception or an error it
// does not expect was logged.
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir;

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        GameHost.realTime = false;
        GameHost.log.Clear();
        // Each test draws the same random numbers whatever ran before it.
        UnityEngine.Random.InitState(1);
    }

    protected void StartGame() => GameHost.Start();

    // The tutorial finished, as a loaded save leaves it: SetNextTutorialState(32), the call a load
    // makes, runs the step-31 end in every manager.
    protected void StartAfterTutorial()
    {
        StartGame();
        Run("click StartButton", "wait 4");
        TutorialManager.instance.SetNextTutorialState(32);
    }

    // The same, saved with the deck past the first bundle's tutorial card (card 4) and loaded by a restart.
    protected void ResumeAfterTutorial()
    {
        StartAfterTutorial();
        SceneBuilder.Set(AssetBundleManager.instance, "_currentCardInABundleIndex", 4);
        SaveSystem.SavePlayer("0");
        StartGame();
        Run("wait 4");
    }

    // A test that expects an error says so: the errors logged so far that hold this text.
    protected void ExpectError(string text) => Assert.NotEqual(0, GameHost.log.RemoveAll(l => l.Contains(text)));

    protected string Run(params string[] commands) => string.Join("\n", commands.Select(GameHost.Run));

    public virtual void Dispose()
    {
        Directory.Delete(DataDir, true);
        Assert.Empty(GameHost.log);
    }
}
