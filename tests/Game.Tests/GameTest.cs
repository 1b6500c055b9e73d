using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program in its own data folder and fails when an exception was logged.
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir;

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        GameHost.realTime = Environment.GetEnvironmentVariable("TEST_REALTIME") == "1";
    }

    protected void StartGame() => GameHost.Start();

    protected string Run(params string[] commands) => string.Join("\n", commands.Select(GameHost.Run));

    public virtual void Dispose()
    {
        string[] exceptions = GameHost.log.Where(l => l.StartsWith("Exception")).ToArray();
        Directory.Delete(DataDir, true);
        Assert.Empty(exceptions);
    }
}
