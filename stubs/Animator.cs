// Stand-in for the Unity engine's Animator: not the real engine. It has no controller or clips, so nothing animates
// and no animation events fire; it keeps its parameters, the state it was told to play and the triggers it was set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string _state;
        internal AnimatorStateInfo(string state) { _state = state; }

        public bool IsName(string name) => _state != null && (name == _state || name == "Base Layer." + _state);
    }

    public sealed class Animator : Behaviour
    {
        static readonly Dictionary<string, int> _hashes = new Dictionary<string, int>();
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        // Every trigger set on any animator, as "object name: trigger", in order.
        public static readonly List<string> triggerHistory = new List<string>();

        [NonSerialized] readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        [NonSerialized] readonly List<string> _triggers = new List<string>();
        [NonSerialized] string _state;

        public IReadOnlyList<string> triggersSet => _triggers;
        public string currentState => _state;

        public static int StringToHash(string name)
        {
            lock (_hashes)
            {
                if (!_hashes.TryGetValue(name, out int hash))
                {
                    _hashes[name] = hash = _hashes.Count + 1;
                    _names[hash] = name;
                }
                return hash;
            }
        }

        public void SetTrigger(string name)
        {
            _parameters[name] = true;
            _triggers.Add(name);
            triggerHistory.Add(this.name + ": " + name);
        }

        public void SetTrigger(int id)
        {
            string name;
            lock (_hashes) name = _names.TryGetValue(id, out string n) ? n : "#" + id;
            SetTrigger(name);
        }

        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && v is bool b && b;

        public void Play(string stateName, int layer, float normalizedTime) => _state = stateName;
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(_state);
    }
}
