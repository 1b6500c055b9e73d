// Stand-in for the Unity engine's core (objects, components, lifecycle, coroutines, time, logging, settings):
// not the real engine. It keeps the engine's rules the game relies on and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] string _name = "";
        public string name { get => _name; set => _name = value ?? ""; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Cloner.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            T clone = Cloner.Clone(original, parent, false);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }

        /// <summary>
        /// The delay t is ignored: the object is destroyed at the end of this frame, where Unity
        /// waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go._dontDestroy = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (typeof(GameObject) == typeof(T)) { result.Add(go as T); continue; }
                foreach (Component c in go._components) if (c is T tc) result.Add(tc);
            }
            return result.ToArray();
        }
    }

    public enum FindObjectsInactive { Exclude, Include }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public new string name { get => _gameObject?.name; set { if (_gameObject != null) _gameObject.name = value; } }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb._awoken && _gameObject != null && _gameObject.activeInHierarchy)
                {
                    if (value) Engine.Enable(mb); else Engine.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _started, _onEnableCalled;
        [NonSerialized] internal List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            _coroutines.Add(co);
            co.Resume();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; _coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (var c in _coroutines) c.done = true; _coroutines.Clear(); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// In this stub no Awake or OnEnable runs on the new instance, unlike Unity, which calls
        /// both on CreateInstance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { var so = (ScriptableObject)Activator.CreateInstance(type); so.name = ""; return so; }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
        public virtual float progress => isDone ? 1f : 0f;
    }

    // A coroutine runs a stack of enumerators; it waits on what the top one yields.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool done;
        object _wait;
        float _waitUntil;
        int _waitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _stack.Push(routine); }

        internal bool Ready()
        {
            if (done) return false;
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _waitUntil - 1e-5f;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > _waitFrame;
            }
        }

        internal void Resume()
        {
            while (!done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!moved) { _stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                _waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) _waitUntil = Time.time + w.seconds;
                return;
            }
            Finish();
        }

        void Finish() { done = true; owner?._coroutines.Remove(this); }
    }

    public static class Time
    {
        public static float fixedStep = 1f / 30f;
        /// <summary>
        /// Every frame counts as one fixed step of 1/30 s here, however much time passed; Unity
        /// measures each frame and scales deltaTime by timeScale.
        /// </summary>
        public static float deltaTime => fixedStep;
        public static float unscaledDeltaTime => fixedStep;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Send(message, LogType.Log, "");
        /// <summary>
        /// The context object is ignored; Unity uses it to highlight that object from the console.
        /// </summary>
        public static void Log(object message, Object context) => Send(message, LogType.Log, "");
        public static void LogWarning(object message) => Send(message, LogType.Warning, "");
        public static void LogWarning(object message, Object context) => Send(message, LogType.Warning, "");
        public static void LogError(object message) => Send(message, LogType.Error, Environment.StackTrace);
        public static void LogError(object message, Object context) => Send(message, LogType.Error, Environment.StackTrace);
        public static void LogException(Exception e) => Send(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace ?? "");

        static void Send(object message, LogType type, string stack)
        {
            string text = message?.ToString() ?? "Null";
            Delegate[] handlers = Application.logMessageHandlers;
            if (handlers == null) return;
            foreach (Application.LogCallback h in handlers)
            {
                try { h(text, stack, type); } catch (Exception) { }
            }
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback _log;
        public static event LogCallback logMessageReceived { add => _log += value; remove => _log -= value; }
        internal static Delegate[] logMessageHandlers => _log?.GetInvocationList();
        internal static void ResetLog() => _log = null;

        public static int targetFrameRate = -1;
        public static bool isMobilePlatform => false;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppContext.BaseDirectory, "Data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public struct RefreshRate { public double value; }
    public struct Resolution { public int width, height; public RefreshRate refreshRateRatio; }

    public static class Screen
    {
        /// <summary>
        /// These are fixed portrait sizes in this stub; Unity reports the real display or window.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { value = 60 } };
    }

    public static class QualitySettings { public static int vSyncCount; }

    public enum CursorMode { Auto, ForceSoftware }
    /// <summary>
    /// The body is empty in this stub, so the cursor never changes, unlike Unity.
    /// </summary>
    public static class Cursor { public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { } }

    // Integer preferences kept in a small file in the data folder.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        static Dictionary<string, int> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, int>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.LastIndexOf('=');
                        if (eq > 0 && int.TryParse(line.Substring(eq + 1), out int v)) _values[line.Substring(0, eq)] = v;
                    }
                return _values;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        /// <summary>
        /// Values reach the file only through Save here; Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        internal static void Reset() => _values = null;
    }

    // Loads what a Resources folder beside the program holds: each file there is a blank sprite named after it.
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir) || typeof(T) != typeof(Sprite)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f)
                .Select(f => Sprite.CreateBlank(Path.GetFileNameWithoutExtension(f), 100, 100) as T).ToArray();
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) =>
            System.Text.Json.JsonSerializer.Deserialize<T>(json, new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    /// <summary>
    /// The type is ignored and nothing is added, whereas Unity adds the required component along
    /// with this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    // Posts async continuations to the frame loop, as Unity's player loop does.
    public sealed class FrameSynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public void Pump()
        {
            while (true)
            {
                (SendOrPostCallback d, object s) item;
                lock (_queue) { if (_queue.Count == 0) return; item = _queue.Dequeue(); }
                try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    // The player loop: lifecycle calls, coroutines, deferred destruction and scene changes.
    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static int _pendingScene = -1;
        static int _loading;
        static readonly List<MonoBehaviour> _deferredAwake = new List<MonoBehaviour>();
        public static FrameSynchronizationContext syncContext { get; private set; } = new FrameSynchronizationContext();
        public static Action<int> sceneBuilder;

        internal static IEnumerable<GameObject> AllObjects() => _objects.Where(o => !o._destroyed).ToList();

        // Resets the engine's static state (tests start each from nothing); the old objects count
        // as destroyed, so the game's singletons from a run before compare == null.
        public static void Reset()
        {
            // The objects of a run before are gone, as in a fresh program.
            foreach (GameObject go in _objects)
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
            _objects.Clear(); _destroyQueue.Clear(); _deferredAwake.Clear();
            _pendingScene = -1; _loading = 0;
            Time.time = 0; Time.frameCount = 0;
            // Awaits still pending from a run before come back to the old context, which nothing pumps.
            syncContext = new FrameSynchronizationContext();
            PlayerPrefs.Reset();
            SceneManager.Reset();
            Application.ResetLog();
        }

        // While a scene is being built, Awake and OnEnable wait until every object is made and wired.
        public static void BeginLoad() => _loading++;
        public static void EndLoad()
        {
            if (--_loading > 0) return;
            var list = _deferredAwake.ToList();
            _deferredAwake.Clear();
            foreach (var mb in list) if (!mb._destroyed && mb._gameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            Type type = mb.GetType();
            if (!_methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, method)] = m;
            }
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                if (r is IEnumerator e && method == "Start") mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c._gameObject.activeInHierarchy)
            {
                if (_loading > 0) _deferredAwake.Add(mb); else Awaken(mb);
            }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb._awoken) return;
            mb._awoken = true;
            Call(mb, "Awake");
            if (!mb._destroyed && mb.enabled && mb._gameObject.activeInHierarchy) Enable(mb);
        }

        // OnDisable follows only an OnEnable that ran, as in Unity.
        internal static void Enable(MonoBehaviour mb) { mb._onEnableCalled = true; Call(mb, "OnEnable"); }
        internal static void Disable(MonoBehaviour mb) { if (!mb._onEnableCalled) return; mb._onEnableCalled = false; Call(mb, "OnDisable"); }

        // Called when a GameObject's active-in-hierarchy state changes.
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go._components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                if (nowActive)
                {
                    if (!mb._awoken) { if (_loading > 0) { if (!_deferredAwake.Contains(mb)) _deferredAwake.Add(mb); } else Awaken(mb); }
                    else if (mb.enabled) Enable(mb);
                }
                else
                {
                    if (mb._awoken && mb.enabled) Disable(mb);
                    mb.StopAllCoroutines();
                }
            }
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            syncContext.Pump();
            var behaviours = AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
                if (!mb._started && mb._awoken && mb.isActiveAndEnabled && !mb._destroyed) { mb._started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours)
                if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "Update");
            foreach (var mb in behaviours.ToList())
                foreach (var co in mb._coroutines.ToList())
                    if (!mb._destroyed && co.Ready()) co.Resume();
            foreach (var mb in behaviours)
                if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "LateUpdate");
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            while (_destroyQueue.Count > 0)
            {
                var list = _destroyQueue.ToList();
                _destroyQueue.Clear();
                foreach (var o in list) if (!o._destroyed) DestroyNow(o);
            }
            if (_pendingScene >= 0)
            {
                int scene = _pendingScene;
                _pendingScene = -1;
                foreach (var go in AllObjects().Where(g => g.transform.parent == null && !g._dontDestroy)) DestroyNow(go);
                sceneBuilder?.Invoke(scene);
                SceneManager.Loaded(scene);
            }
        }

        public static void LoadFirstScene(int index)
        {
            sceneBuilder?.Invoke(index);
            SceneManager.Loaded(index);
        }

        internal static void RequestScene(int index) => _pendingScene = index;
        internal static void QueueDestroy(Object o) { if (!_destroyQueue.Contains(o)) _destroyQueue.Add(o); }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform child in go.transform._children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go._components.ToList()) DestroyComponent(c, wasActive);
                go.transform._parent?._children.Remove(go.transform);
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c._gameObject); return; }
                DestroyComponent(c, c._gameObject.activeInHierarchy);
                c._gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour mb && mb._awoken)
            {
                if (wasActive && mb.enabled) Disable(mb);
                mb.StopAllCoroutines();
                Call(mb, "OnDestroy");
            }
            c._destroyed = true;
        }

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the given assemblies.
        public static void RunInitializers(params Assembly[] assemblies)
        {
            // Both load types run together at this call; Unity runs BeforeSceneLoad methods before
            // the first scene loads and AfterSceneLoad ones after it.
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                    {
                        try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
