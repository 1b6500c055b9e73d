using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// User framerate preference. Unity picks VSync OR targetFrameRate — never both —
/// so both states are handled here instead of in scenes:
/// <list type="bullet">
///   <item>VSync ON: <c>QualitySettings.vSyncCount</c> = the chosen divider of the display
///       refresh rate, clamped to <see cref="VSyncDividerCount"/>.</item>
///   <item>VSync OFF: <c>QualitySettings.vSyncCount</c> = 0 and <c>Application.targetFrameRate</c>
///       = the chosen cap (or -1 for uncapped). Use that for sub-refresh targets like 30 FPS.</item>
/// </list>
/// Reapplied after scene loads.
/// </summary>
public static class FrameRateSettings
{
    public const int DefaultMaxFps = 60;
    public const bool DefaultVSync = true;

    /// <summary>Lowest rate a selectable VSync divider may give.</summary>
    public const int MinVSyncFps = 30;

    /// <summary>Cap on the selectable dividers (1..3) so the slider stays meaningful.</summary>
    private const int MaxVSyncDivider = 3;

    public static readonly int[] MaxFpsOptions = { 30, 60, 120, 144, 0 }; // 0 = uncapped

    const string VSyncKey = "Settings.VSync";
    const string MaxFpsKey = "Settings.MaxFps";
    const string VSyncDividerKey = "Settings.VSyncDivider";

    public static bool VSync { get; private set; } = DefaultVSync;
    public static int MaxFps { get; private set; } = DefaultMaxFps;
    /// <summary>User-chosen divider of the refresh rate; the applied one is clamped,
    /// see <see cref="EffectiveVSyncDivider"/>.</summary>
    public static int VSyncDivider { get; private set; } = 1;
    /// <summary>False on mobile platforms, where the VSync toggle can be hidden.</summary>
    public static bool VSyncSupported => !Application.isMobilePlatform;

    /// <summary>True when VSync actually drives presentation.</summary>
    public static bool VSyncActive => VSyncSupported && VSync;

    /// <summary>Raised by the setters so live views can refresh.</summary>
    public static event Action Changed;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        Load();
        Apply();
        // Removing the handler before adding keeps exactly one subscription if this runs again, so
        // Apply is not doubled per scene load.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Apply();
    }

    /// <summary>The display's current refresh rate, rounded; falls back to the default when unknown.</summary>
    public static int DisplayRefreshRate()
    {
        int hz = Mathf.RoundToInt((float)Screen.currentResolution.refreshRateRatio.value);
        // A zero refresh rate counts as unknown and falls back to 60, which also keeps the divider
        // math above the minimum.
        return hz > 0 ? hz : DefaultMaxFps;
    }

    /// <summary>Number of selectable dividers (1..3): the highest divider whose resulting
    /// rate is still at least <see cref="MinVSyncFps"/>.</summary>
    public static int VSyncDividerCount
    {
        get
        {
            int hz = DisplayRefreshRate();
            int count = 1;
            while (count < MaxVSyncDivider && (float)hz / (count + 1) >= MinVSyncFps) count++;
            return count;
        }
    }

    /// <summary>The divider actually applied: the user's pick clamped to the selectable range.</summary>
    public static int EffectiveVSyncDivider => Mathf.Clamp(VSyncDivider, 1, VSyncDividerCount);

    /// <summary>
    /// Example: 144 Hz with effective divider 3 gives 48 FPS.
    /// </summary>
    public static int VSyncFps => Mathf.RoundToInt((float)DisplayRefreshRate() / EffectiveVSyncDivider);

    public static void SetVSync(bool on)
    {
        if (VSync == on) return;
        VSync = on;
        PlayerPrefs.SetInt(VSyncKey, on ? 1 : 0);
        PlayerPrefs.Save();
        Apply();
        Changed?.Invoke();
    }

    /// <summary>Only takes effect while VSync is off.</summary>
    public static void SetMaxFps(int fps)
    {
        fps = SanitizeMaxFps(fps);
        if (MaxFps == fps) return;
        MaxFps = fps;
        PlayerPrefs.SetInt(MaxFpsKey, fps);
        PlayerPrefs.Save();
        Apply();
        Changed?.Invoke();
    }

    public static void SetVSyncDivider(int divider)
    {
        // Clamped only to the hard 1..3 range; the display-dependent limit is applied later
        // through EffectiveVSyncDivider, so a pick survives monitor changes.
        divider = Mathf.Clamp(divider, 1, MaxVSyncDivider);
        if (VSyncDivider == divider) return;
        VSyncDivider = divider;
        PlayerPrefs.SetInt(VSyncDividerKey, divider);
        PlayerPrefs.Save();
        Apply();
        Changed?.Invoke();
    }

    /// <summary>Wrapping ±1 step from the settings panel: with VSync on it walks the
    /// selectable dividers; with VSync off it walks <see cref="MaxFpsOptions"/>.</summary>
    public static void StepFrameRate(int direction)
    {
        if (VSyncActive)
        {
            int count = VSyncDividerCount;
            // With VSync on, the panel lists higher rates first, so a +1 step moves to the next
            // larger divider (lower rate); the -1/+1 shift maps dividers 1..count onto Wrap's
            // 0..count-1 range.
            SetVSyncDivider((Wrap(EffectiveVSyncDivider - 1 - direction, count)) + 1);
        }
        else
        {
            int optionIndex = Array.IndexOf(MaxFpsOptions, MaxFps);
            // A saved cap missing from the options restarts the walk from the default cap instead
            // of index -1.
            if (optionIndex < 0) optionIndex = Array.IndexOf(MaxFpsOptions, DefaultMaxFps);
            SetMaxFps(MaxFpsOptions[Wrap(optionIndex + direction, MaxFpsOptions.Length)]);
        }
    }

    public static void Apply()
    {
        // Mobile: leave VSync decisions to Unity/OS defaults, just drive targetFrameRate.
        if (Application.isMobilePlatform)
        {
            QualitySettings.vSyncCount = 0;
            // Mobile has no uncapped mode here: 0 becomes the display refresh rate instead of -1.
            Application.targetFrameRate = MaxFps > 0 ? MaxFps : DisplayRefreshRate();
            return;
        }

        if (VSync)
        {
            QualitySettings.vSyncCount = EffectiveVSyncDivider;
            // -1 clears any cap left from VSync-off mode so only vSyncCount paces frames.
            Application.targetFrameRate = -1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = MaxFps > 0 ? MaxFps : -1;
        }
    }

    static void Load()
    {
        // Default 1 means VSync starts on, matching DefaultVSync.
        VSync = PlayerPrefs.GetInt(VSyncKey, 1) != 0;
        MaxFps = SanitizeMaxFps(PlayerPrefs.GetInt(MaxFpsKey, DefaultMaxFps));
        VSyncDivider = Mathf.Clamp(PlayerPrefs.GetInt(VSyncDividerKey, 1), 1, MaxVSyncDivider);
    }

    static int SanitizeMaxFps(int fps)
    {
        // Reject anything outside the known options so prefs drift can't pick weird caps.
        return Array.IndexOf(MaxFpsOptions, fps) >= 0 ? fps : DefaultMaxFps;
    }

    /// <summary>
    /// Double modulo keeps the result in 0..count-1 for negative indices too, e.g. Wrap(-1, 5) = 4;
    /// count must be positive.
    /// </summary>
    static int Wrap(int index, int count) => ((index % count) + count) % count;
}
