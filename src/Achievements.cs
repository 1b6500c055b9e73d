/*
 * Steam achievement IDs with their progress targets; Unlock marks an achievement and stores it
 * only when SteamManager reports initialization, and UnlockWhenReached unlocks once a counter
 * meets its target.
 */
using Steamworks;

public static class Achievements
{
    public const string Excalibur = "EXCALIBUR";
    public const string BlackjackWins = "BLACKJACK_WINS";
    public const string JoustingWins = "JOUSTING_WINS";
    public const string ChaosCloudWins = "CHAOS_CLOUD_WINS";
    public const string CardsSeen = "CARDS_SEEN";
    public const string LongReign = "LONG_REIGN";
    public const string SoldiersTrained = "SOLDIERS_TRAINED";

    public const int BlackjackWinsTarget = 10;
    public const int JoustingWinsTarget = 10;
    public const int ChaosCloudWinsTarget = 10;
    public const int CardsSeenTarget = 100;
    public const int LongReignYearsTarget = 50;
    public const int SoldiersTrainedTarget = 100;

    public static void Unlock(string id)
    {
        if (!SteamManager.Initialized) return;
        SteamUserStats.SetAchievement(id);
        // StoreStats sends the newly set achievement to Steam.
        SteamUserStats.StoreStats();
    }

    public static void UnlockWhenReached(string id, int value, int target)
    {
        // Reaching exactly the target counts, e.g. 10 of 10 wins unlocks.
        if (value >= target) Unlock(id);
    }
}
