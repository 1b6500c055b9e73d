/*
 * Start resets the engine, the input and every recorded history, hooks the log and loads the first
 * scene, then takes a baseline screen snapshot. Each later Run call splits one space-separated
 * command and drives InputState or the named object's components. It then steps frames and
 * compares the ScreenText lines with the previous snapshot. Shared state is _lastScreen, the error
 * log and a stopwatch that paces frames against Time.time. When a named object is missing or
 * unusable, the command adds an "Error:" line to log, and Run returns those lines after the new
 * screen lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

// Does the engine's part for the game: starts it, runs the frames in real time, turns typed
// commands into input and prints what is on screen.
public static class GameHost
{
    /// <summary>
    /// When true, Frames sleeps so that game time never runs ahead of wall-clock time; when false,
    /// frames run as fast as they can be stepped.
    /// </summary>
    public static bool realTime = true;
    /// <summary>
    /// Holds only errors and exceptions, plus the commands' own "Error:" lines; Run reports only
    /// the entries added since it began.
    /// </summary>
    public static readonly List<string> log = new List<string>();
    /// <summary>
    /// Restarted by Start; its elapsed milliseconds are compared with Time.time to pace each frame.
    /// </summary>
    static readonly Stopwatch _clock = new Stopwatch();
    /// <summary>
    /// The screen lines at the end of the previous Run, or of Start, so that Run can report only
    /// new lines.
    /// </summary>
    static List<string> _lastScreen = new List<string>();

    /// <summary>
    /// Every static record is cleared first, so a second Start in the same process begins fresh;
    /// the sync context and log hook are set before initializers run and the scene loads.
    /// </summary>
    public static void Start()
    {
        Engine.Reset();
        InputState.Reset();
        AssetBundle.UnloadAllAssetBundles(true);
        AudioSource.history.Clear();
        Steamworks.SteamUserStats.achievements.Clear();
        Animator.triggerHistory.Clear();
        log.Clear();
        SynchronizationContext.SetSynchronizationContext(Engine.syncContext);
        // Removing before adding keeps OnLog subscribed once, since the static constructor has
        // already added it.
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
        Engine.sceneBuilder = SceneBuilder.Build;
        Engine.RunInitializers(typeof(GameManager).Assembly);
        Engine.LoadFirstScene(1);
        _clock.Restart();
        // Two frames pass before the baseline, so the first Run reports only later changes.
        Frames(2);
        _lastScreen = ScreenText.Lines();
    }

    // Logs from the first use, also where no game runs (a test of the save code alone).
    static GameHost() => Application.logMessageReceived += OnLog;

    /// <summary>
    /// Set HOST_VERBOSE=1 to echo every message of any type to the console.
    /// </summary>
    static readonly bool _verbose = Environment.GetEnvironmentVariable("HOST_VERBOSE") == "1";

    static void OnLog(string condition, string stackTrace, LogType type)
    {
        if (_verbose) Console.WriteLine("[" + type + "] " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
        // Warnings and plain logs are not kept; exceptions carry their stack trace.
        if (type == LogType.Error || type == LogType.Exception)
            log.Add(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
    }

    public static void Frames(int count)
    {
        // The game's awaits come back on the frame loop, whichever thread drives it.
        SynchronizationContext.SetSynchronizationContext(Engine.syncContext);
        for (int i = 0; i < count; i++)
        {
            Engine.Step();
            if (realTime)
            {
                // A frame is due when the clock reaches Time.time in milliseconds: at Time.time
                // 0.5 with 420 ms elapsed it sleeps 80 ms; when behind, wait is negative and
                // nothing sleeps.
                long due = (long)(Time.time * 1000);
                long wait = due - _clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
        }
    }

    /// <summary>
    /// Rounds up to whole frames, at least one: 0.05 s at a 0.02 s step gives ceil(2.5) = 3 frames,
    /// and 0 s still steps one.
    /// </summary>
    public static void Wait(float seconds) => Frames(Mathf.Max(1, Mathf.CeilToInt(seconds / Time.deltaTime)));

    // Runs one command line and returns what changed on screen (the whole screen for "show").
    public static string Run(string line)
    {
        string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and return an empty string.
        if (a.Length == 0 || a[0].StartsWith("#")) return "";
        // Marks where this command's errors begin in log.
        int errorsBefore = log.Count;
        SynchronizationContext.SetSynchronizationContext(Engine.syncContext);
        switch (a[0])
        {
            // Each case reads its arguments by position, so a missing argument or an unparsable
            // number throws out of Run.
            case "drag": Drag(V(a[1], a[2]), V(a[3], a[4])); break;
            case "swipe": Swipe(a[1]); break;
            case "click": Click(a[1]); break;
            case "tap": Tap(a.Length > 1 ? a[1] : null); break;
            case "hover": Pointer<IPointerEnterHandler>(a[1], h => h.OnPointerEnter(Event(a[1]))); break;
            case "unhover": Pointer<IPointerExitHandler>(a[1], h => h.OnPointerExit(Event(a[1]))); break;
            case "scroll": InputState.Scroll(F(a[1])); Frames(2); break;
            case "pinch": Pinch(F(a[1])); break;
            // Always presses Escape, whatever follows "key".
            case "key": InputState.PressEscape(); Frames(2); break;
            case "contextmenu": ContextMenu(a[1]); break;
            case "wait": Wait(F(a[1])); break;
            case "show": break;
            // An unknown command returns at once, without stepping frames or taking a snapshot.
            default: return "unknown command: " + a[0];
        }
        List<string> screen = ScreenText.Lines();
        // Except is a set difference, so a line already on screen before, or repeated, is not
        // reported again; "show" returns everything.
        IEnumerable<string> shown = a[0] == "show" ? screen : screen.Except(_lastScreen);
        _lastScreen = screen;
        return string.Join("\n", shown.Concat(log.Skip(errorsBefore)));
    }

    /// <summary>
    /// The invariant culture parses "0.5" the same under any system locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static Vector2 V(string x, string y) => new Vector2(F(x), F(y));

    /// <summary>
    /// The pointer presses at from, moves in six equal steps of one frame each, holds one more
    /// frame, then releases for two: ten frames in all, 100 px per step for a 600 px drag.
    /// </summary>
    public static void Drag(Vector2 from, Vector2 to)
    {
        InputState.SetPointer(from);
        InputState.SetPressed(true);
        Frames(1);
        const int steps = 6;
        for (int i = 1; i <= steps; i++)
        {
            InputState.SetPointer(Vector2.Lerp(from, to, i / (float)steps));
            Frames(1);
        }
        Frames(1);
        InputState.SetPressed(false);
        Frames(2);
    }

    // A swipe is a drag over the card (or the main menu's card) a third of the screen long.
    static void Swipe(string direction)
    {
        Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f);
        RectTransform card = SceneBuilder.SwipeTarget();
        if (card != null) c = card.position;
        // Any word other than left or right swipes up.
        Vector2 d = direction == "left" ? new Vector2(-1, 0) : direction == "right" ? Vector2.right : Vector2.up;
        Drag(c, c + d * (Screen.width / 3f));
    }

    /// <summary>
    /// Inactive objects are searched too; among several with the name an active one wins, and
    /// OrderByDescending keeps the found order among equals.
    /// </summary>
    public static GameObject Find(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsInactive.Include).Select(t => t.gameObject)
            .Where(g => g.name == name).OrderByDescending(g => g.activeInHierarchy).FirstOrDefault();

    static void Click(string name)
    {
        GameObject go = Find(name);
        if (go == null || !go.activeInHierarchy) { log.Add("Error: no active " + name + " to click"); return; }
        // A Button's listeners run directly, without pointer events; a Toggle flips; a dropdown
        // moves to the next option and wraps, Math.Max avoiding a modulo by zero when it has no
        // options.
        if (go.GetComponent<Button>() is Button b) { if (b.interactable) b.onClick.Invoke(); else log.Add("Error: " + name + " is not interactable"); }
        else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = !t.isOn;
        else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = (d.value + 1) % Math.Max(1, d.options.Count);
        else log.Add("Error: " + name + " has no Button, Toggle or Dropdown");
        Frames(2);
    }

    static PointerEventData Event(string name)
    {
        GameObject go = Find(name);
        // A missing object gives position zero instead of failing.
        return new PointerEventData(EventSystem.current) { position = go != null ? (Vector2)go.transform.position : Vector2.zero };
    }

    static void Pointer<T>(string name, Action<T> send)
    {
        GameObject go = Find(name);
        if (go == null || !go.activeInHierarchy) { log.Add("Error: no active " + name); return; }
        // Only handlers that are active, enabled Behaviours receive the event.
        foreach (T h in go.GetComponents<T>()) if (h is Behaviour b && b.isActiveAndEnabled) send(h);
        Frames(1);
    }

    // A tap: the pointer goes down on the named object (or the screen's centre) and up again.
    static void Tap(string name)
    {
        GameObject go = name == null ? null : Find(name);
        Vector2 at = go != null ? (Vector2)go.transform.position : new Vector2(Screen.width / 2f, Screen.height / 2f);
        InputState.SetPointer(at);
        InputState.SetPressed(true);
        // The pointer-down event goes straight to the object's handlers while pressed, and Pointer
        // steps the frame; no pointer-up handler is called. If the object is missing, no frame
        // passes while pressed.
        if (name != null) Pointer<IPointerDownHandler>(name, h => h.OnPointerDown(Event(name)));
        else Frames(1);
        InputState.SetPressed(false);
        Frames(1);
    }

    /// <summary>
    /// Two touches start 200 px apart about the centre, and each moves out d/12 per step for six
    /// steps, so the gap grows by d: d = 120 takes it from 200 to 320, and a negative d pinches in.
    /// </summary>
    static void Pinch(float d)
    {
        Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f);
        InputState.SetPointer(c + new Vector2(-1, 0) * 100);
        InputState.SetPressed(true);
        InputState.SetSecondTouch(c + Vector2.right * 100, true);
        Frames(1);
        for (int i = 1; i <= 6; i++)
        {
            float s = 100 + d * i / 12f;
            InputState.SetPointer(c + new Vector2(-1, 0) * s);
            InputState.SetSecondTouch(c + Vector2.right * s, true);
            Frames(1);
        }
        // The second touch lifts before the first.
        InputState.SetSecondTouch(c + Vector2.right * (100 + d / 2), false);
        InputState.SetPressed(false);
        Frames(2);
    }

    static void ContextMenu(string item)
    {
        // Runs only the first method found, on any MonoBehaviour including inactive ones, whose
        // ContextMenu item or method name equals item; an exception it throws is unwrapped and
        // logged, so it reaches log.
        foreach (MonoBehaviour mb in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include))
            foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attr = m.GetCustomAttribute<UnityEngine.ContextMenu>();
                if (attr == null || (attr.menuItem != item && m.Name != item)) continue;
                try { m.Invoke(mb, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                Frames(1);
                return;
            }
        log.Add("Error: no context menu item " + item);
    }
}
