// Stand-in for the Unity Input System package (UnityEngine.InputSystem): not the real package. The host sets the
// controls through InputState; enabled actions bound to a control fire started/performed/canceled at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // The controls the stand-in has: one pointer (position and button), a second touch, the wheel and Escape.
    public enum InputControlKind { Pointer, PointerPress, SecondTouch, SecondTouchPress, ScrollWheel, Escape }

    public static class InputState
    {
        static readonly List<InputAction> _enabled = new List<InputAction>();

        public static Vector2 pointerPosition { get; private set; }
        public static bool pointerPressed { get; private set; }
        public static Vector2 secondTouchPosition { get; private set; }
        public static bool secondTouchPressed { get; private set; }
        public static float scroll { get; private set; }
        public static bool escapePressed { get; private set; }

        public static void SetPointer(Vector2 pos)
        {
            if (pos == pointerPosition) return;
            pointerPosition = pos;
            Notify(InputControlKind.Pointer);
        }

        public static void SetPressed(bool pressed)
        {
            if (pressed == pointerPressed) return;
            pointerPressed = pressed;
            Notify(InputControlKind.PointerPress);
        }

        // The position is set before the button, so a press handler reads where the touch landed.
        public static void SetSecondTouch(Vector2 pos, bool pressed)
        {
            if (pos != secondTouchPosition)
            {
                secondTouchPosition = pos;
                Notify(InputControlKind.SecondTouch);
            }
            if (pressed != secondTouchPressed)
            {
                secondTouchPressed = pressed;
                Notify(InputControlKind.SecondTouchPress);
            }
        }

        // One wheel step: performed with the delta, then the value falls back to 0 (canceled).
        public static void Scroll(float d)
        {
            scroll = d;
            Notify(InputControlKind.ScrollWheel);
            scroll = 0f;
            Notify(InputControlKind.ScrollWheel);
        }

        // A press and release of Escape.
        public static void PressEscape()
        {
            escapePressed = true;
            Notify(InputControlKind.Escape);
            escapePressed = false;
            Notify(InputControlKind.Escape);
        }

        // Back to no input and no enabled actions, without firing anything (tests start each from nothing).
        public static void Reset()
        {
            foreach (InputAction a in _enabled) a.Forget();
            _enabled.Clear();
            pointerPosition = secondTouchPosition = Vector2.zero;
            pointerPressed = secondTouchPressed = escapePressed = false;
            scroll = 0f;
        }

        internal static void Register(InputAction action, bool on)
        {
            if (on) _enabled.Add(action); else _enabled.Remove(action);
        }

        internal static bool IsButton(InputControlKind kind) =>
            kind == InputControlKind.PointerPress || kind == InputControlKind.SecondTouchPress || kind == InputControlKind.Escape;

        internal static object Value(InputControlKind kind)
        {
            switch (kind)
            {
                case InputControlKind.Pointer: return pointerPosition;
                case InputControlKind.SecondTouch: return secondTouchPosition;
                case InputControlKind.ScrollWheel: return scroll;
                case InputControlKind.PointerPress: return pointerPressed ? 1f : 0f;
                case InputControlKind.SecondTouchPress: return secondTouchPressed ? 1f : 0f;
                default: return escapePressed ? 1f : 0f;
            }
        }

        internal static bool IsActuated(InputControlKind kind)
        {
            object v = Value(kind);
            return v is Vector2 p ? p != Vector2.zero : (float)v != 0f;
        }

        static void Notify(InputControlKind kind)
        {
            foreach (InputAction a in _enabled.ToArray())
                if (a.control == kind && a.enabled) a.ControlChanged();
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object _value;
            internal CallbackContext(object value) { _value = value; }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);
        }

        bool _enabled, _inProgress;

        public InputAction(InputControlKind control) { this.control = control; }

        public InputControlKind control { get; }
        public bool enabled => _enabled;
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable()
        {
            if (_enabled) return;
            _enabled = true;
            _inProgress = false;
            InputState.Register(this, true);
        }

        // An action in progress is canceled as it is disabled.
        public void Disable()
        {
            if (!_enabled) return;
            _enabled = false;
            InputState.Register(this, false);
            if (_inProgress)
            {
                _inProgress = false;
                Fire(canceled);
            }
        }

        // A disabled action reads its control's default value.
        public TValue ReadValue<TValue>() where TValue : struct => _enabled ? Convert<TValue>(InputState.Value(control)) : default;

        internal void Forget() { _enabled = false; _inProgress = false; }

        // A button starts and performs on press and cancels on release; a value starts on leaving its default,
        // performs on every change and cancels on going back to the default.
        internal void ControlChanged()
        {
            if (InputState.IsActuated(control))
            {
                bool first = !_inProgress;
                if (first)
                {
                    _inProgress = true;
                    Fire(started);
                }
                if ((first || !InputState.IsButton(control)) && _enabled) Fire(performed);
            }
            else if (_inProgress)
            {
                _inProgress = false;
                Fire(canceled);
            }
        }

        void Fire(Action<CallbackContext> callbacks)
        {
            if (callbacks == null) return;
            var context = new CallbackContext(InputState.Value(control));
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList())
            {
                try { callback(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static TValue Convert<TValue>(object value) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue v) return v;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from a control of type '{value.GetType().Name}'");
        }
    }

    public class Vector2Control
    {
        readonly Func<Vector2> _read;
        internal Vector2Control(Func<Vector2> read) { _read = read; }
        public Vector2 ReadValue() => _read();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control(() => InputState.pointerPosition);
    }
}
