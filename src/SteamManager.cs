/*
 * Keeps the most recently woken instance in a static field and records whether SteamAPI.Init
 * succeeded; Initialized stays false before any Awake and after a failed init.
 */
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public const uint AppId = 0; // placeholder app id
    public static SteamManager instance;

    private bool _initialized;

    public static bool Initialized => instance != null && instance._initialized;

    private void Awake()
    {
        instance = this;
        _initialized = SteamAPI.Init();
    }
}
