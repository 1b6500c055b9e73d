// Stand-in for the Unity engine's GameObject, Transform and RectTransform, and for Instantiate's copying:
// not the real engine. Hierarchy, active flags and the rect layout are computed; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true, _dontDestroy;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            _components.Add(rect ? new RectTransform { _gameObject = this } : new Transform { _gameObject = this });
            Engine._objects.Add(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent._gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform rt) return rt;
                var r = new RectTransform { _gameObject = this };
                r.CopyFrom(transform);
                _components[0] = r;
                return r;
            }
            var c = (Component)Activator.CreateInstance(type);
            c._gameObject = this;
            _components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            if (before != activeInHierarchy) Propagate(activeInHierarchy);
        }

        internal void Propagate(bool nowActive)
        {
            Engine.ActiveChanged(this, nowActive);
            foreach (Transform child in transform._children.ToList())
                if (child._gameObject._activeSelf && !child._destroyed) child._gameObject.Propagate(nowActive);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components) if (c is T t && !c._destroyed) return t;
            return default;
        }
        public T[] GetComponents<T>() => _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go._components) if (c is T t && !c._destroyed) result.Add(t);
            foreach (Transform child in go.transform._children) Collect(child._gameObject, includeInactive, result);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
                T c = t._gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal virtual void CopyFrom(Transform other)
        {
            _parent = other._parent; _children = other._children;
            _localPosition = other._localPosition; _localRotation = other._localRotation; _localScale = other._localScale;
            foreach (var c in _children) c._parent = this;
            if (_parent != null) _parent._children[_parent._children.IndexOf(other)] = this;
        }

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localRotation * Vector3.Scale(_localScale, p) + localPosition;
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 local = _parent == null ? w : _parent.InverseTransformPoint(w);
            return Divide(Quaternion.Inverse(_localRotation) * (local - localPosition), _localScale);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 local = _parent == null ? v : _parent.InverseTransformVector(v);
            return Divide(Quaternion.Inverse(_localRotation) * local, _localScale);
        }
        static Vector3 Divide(Vector3 v, Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        /// <summary>
        /// Only direct children with exactly this name match, so a path such as "a/b" finds nothing
        /// here. Unity's Find walks slash-separated paths down the hierarchy.
        /// </summary>
        public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = _gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = Divide(scale, ps);
            }
            if (wasActive != _gameObject.activeInHierarchy) _gameObject.Propagate(!wasActive);
            ParentChanged(this);
        }
        static void ParentChanged(Transform t)
        {
            foreach (var mb in t._gameObject._components.OfType<MonoBehaviour>().ToList())
                if (mb._awoken && !mb._destroyed) Engine.Call(mb, "OnTransformParentChanged");
            foreach (var c in t._children.ToList()) ParentChanged(c);
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _anchoredPosition, _sizeDelta = new Vector2(100f, 100f), _pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            localPosition = other._localPosition;
        }

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }

        Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x), Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
                return new Vector2(pr.xMin + a.x * pr.width, pr.yMin + a.y * pr.height);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = _sizeDelta + new Vector2((_anchorMax.x - _anchorMin.x) * pr.width, (_anchorMax.y - _anchorMin.y) * pr.height);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorReference + _anchoredPosition; return new Vector3(p.x, p.y, _localPosition.z); }
            set { _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference; _localPosition.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set { Vector2 d = value - offsetMin; _sizeDelta -= d; _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
        }
        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set { Vector2 d = value - offsetMax; _sizeDelta += d; _anchoredPosition += Vector2.Scale(d, _pivot); }
        }

        /// <summary>
        /// A null array, or one shorter than four, throws here, whereas Unity logs an error and
        /// returns without writing anything.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    // Instantiate: a deep copy of the object tree; references inside the copied tree point at the copies.
    static class Cloner
    {
        public static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                // Every instance field that is neither NonSerialized nor readonly is copied by
                // reference, including private ones without SerializeField, so nested class
                // instances are shared with the original. Unity copies only serialized fields and
                // gives the clone its own copies of them.
                foreach (var f in Fields(so.GetType())) f.SetValue(copy, f.GetValue(so));
                copy.name = so.name + "(Clone)";
                return copy as T;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginLoad();
            GameObject clone = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            clone.name = source.name + "(Clone)";
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent._children.Add(clone.transform);
                // Only the world position is kept, and the copied local rotation and scale now sit
                // under the new parent. Unity, when instantiating in world space, also keeps the
                // world rotation and scale.
                if (worldPositionStays) clone.transform.position = source.transform.position;
            }
            Engine.EndLoad();
            return original is GameObject ? clone as T : (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            bool rect = source.transform is RectTransform;
            var go = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var f in Fields(source.transform.GetType())) f.SetValue(go.transform, f.GetValue(source.transform));
            go._activeSelf = false; // Awake waits until the whole tree is copied
            foreach (Component c in source._components.Skip(1))
            {
                if (c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject cc = CopyTree(child._gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            go._activeSelf = source._activeSelf;
            foreach (Component c in go._components.Skip(1)) Engine.ComponentAdded(c);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                bool stub = f.DeclaringType.Assembly == typeof(Object).Assembly;
                if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
            if (to is Behaviour b && from is Behaviour fb) b.enabled = fb.enabled;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Events.UnityEventBase ev) return ev.Copy();
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other value is returned as it is, so instances of plain serializable classes end
            // up shared between the original and the copy. Unity deep-copies them instead.
            return value;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly) yield return f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int buildIndex; }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        static int _active;
        public static Scene GetActiveScene() => new Scene { buildIndex = _active };
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        internal static void Loaded(int index)
        {
            _active = index;
            try { sceneLoaded?.Invoke(new Scene { buildIndex = index }, LoadSceneMode.Single); }
            catch (Exception e) { Debug.LogException(e); }
        }
        internal static void Reset() => _active = 0;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
        /// <summary>
        /// Each listener's exception is logged and the remaining listeners still run. In Unity the
        /// exception leaves Invoke and later listeners are skipped.
        /// </summary>
        protected static void Run(Action call) { try { call(); } catch (Exception e) { Debug.LogException(e); } }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var c in _calls.ToList()) Run(() => c()); }
        /// <summary>
        /// The copy keeps listeners added with AddListener, whereas Unity's Instantiate carries
        /// over only persistent (serialized) calls.
        /// </summary>
        internal override UnityEventBase Copy() { var e = (UnityEvent)MemberwiseClone(); e._calls = _calls.ToList(); return e; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T0 arg) { foreach (var c in _calls.ToList()) Run(() => c(arg)); }
        internal override UnityEventBase Copy() { var e = (UnityEvent<T0>)MemberwiseClone(); e._calls = _calls.ToList(); return e; }
    }
}
