using UnityEngine.InputSystem;

// The game's input actions, as Unity would generate them from the input actions asset: one "Player" map.
public class PlayerInputActions
{
    public PlayerInputActions()
    {
        Player = new PlayerActions();
    }

    public PlayerActions Player { get; }

    public void Enable()
    {
        Player.Enable();
    }

    public void Disable()
    {
        Player.Disable();
    }

    public class PlayerActions
    {
        private readonly InputAction[] _actions;

        public PlayerActions()
        {
            FingerMovement = new InputAction(InputControlKind.Pointer);
            FingerPressed = new InputAction(InputControlKind.PointerPress);
            SecondFingerMovement = new InputAction(InputControlKind.SecondTouch);
            SecondFingerPressed = new InputAction(InputControlKind.SecondTouchPress);
            ScrollWheel = new InputAction(InputControlKind.ScrollWheel);
            MenuButtonESC = new InputAction(InputControlKind.Escape);
            _actions = new[] { FingerMovement, FingerPressed, SecondFingerMovement, SecondFingerPressed, ScrollWheel, MenuButtonESC };
        }

        public InputAction FingerMovement { get; }
        public InputAction FingerPressed { get; }
        public InputAction SecondFingerMovement { get; }
        public InputAction SecondFingerPressed { get; }
        public InputAction ScrollWheel { get; }
        public InputAction MenuButtonESC { get; }

        public void Enable()
        {
            foreach (InputAction action in _actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in _actions)
            {
                action.Disable();
            }
        }
    }
}
