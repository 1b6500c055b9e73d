// Stand-in for the achievement service's API (Steamworks): not the real service. Init succeeds;
// the achievements set are kept in SteamUserStats.achievements, each once, in the order set.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;

        public static bool Init() => initialized = true;
    }

    public static class SteamUserStats
    {
        public static readonly List<string> achievements = new List<string>();

        // Fails, as the service does, before Init.
        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.initialized) return false;
            if (!achievements.Contains(pchName)) achievements.Add(pchName);
            return true;
        }

        public static bool StoreStats() => SteamAPI.initialized;
    }
}
