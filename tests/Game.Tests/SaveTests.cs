/*
 * Checks SaveSystem against the slot "0" save file in three cases. A save written after one played
 * card loads back. An empty file loads as null and is deleted. A BinaryFormatter stream holding a
 * Uri loads as null, logs an error and is kept.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

// The game's own save code: SaveSystem writes PlayerData to the folder GAME_DATA_DIR names.
public class SaveTests : GameTest
{
    string SavePath => Path.Combine(DataDir, "SaveData", "0.sav");

    [Fact]
    public void SavedPlayerDataLoadsBack()
    {
        StartGame();
        Run("click StartButton", "wait 4", "swipe right", "wait 1");
        SaveSystem.SavePlayer("0");
        Assert.True(File.Exists(SavePath));
        PlayerData data = SaveSystem.LoadPlayer("0");
        Assert.NotNull(data);
        // Only one card has been played, so the loaded year is expected to still match a fresh
        // PlayerData's default.
        Assert.Equal(new PlayerData().dataCardManager.year, data.dataCardManager.year);
    }

    [Fact]
    public void EmptySaveFileIsDeletedAndLoadsAsNull()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllBytes(SavePath, new byte[0]);
        Assert.Null(SaveSystem.LoadPlayer("0"));
        Assert.False(File.Exists(SavePath));
    }

    [Fact]
    public void SaveHoldingAForeignTypeIsRefused()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        using (var stream = File.Create(SavePath))
            new BinaryFormatter().Serialize(stream, new System.Uri("http://localhost/"));
        Assert.Null(SaveSystem.LoadPlayer("0"));
        ExpectError("Unexpected type in save file");
        // Unlike the empty file, the refused file is left on disk.
        Assert.True(File.Exists(SavePath));
    }
}
