using UnityEngine.InputSystem;

/// <summary>
/// The player's controls, as the Input System generates them from the project's input actions: one
/// Player map bound to a gamepad.
/// </summary>
public class MainInputActions
{
    public class PlayerActions
    {
        public InputAction Move = new InputAction("Move", binding: "<Gamepad>/leftStick");
        public InputAction Look = new InputAction("Look", binding: "<Gamepad>/rightStick");
        public InputAction ButtonA = new InputAction("ButtonA", binding: "<Gamepad>/buttonSouth");
        public InputAction ButtonB = new InputAction("ButtonB", binding: "<Gamepad>/buttonEast");
        public InputAction ButtonX = new InputAction("ButtonX", binding: "<Gamepad>/buttonWest");
    }

    public PlayerActions Player = new PlayerActions();

    InputAction[] Actions => new[] { Player.Move, Player.Look, Player.ButtonA, Player.ButtonB, Player.ButtonX };

    public void Enable()
    {
        foreach (InputAction action in Actions)
            action.Enable();
    }

    public void Disable()
    {
        foreach (InputAction action in Actions)
            action.Disable();
    }
}
