/*
 * Stand-in for the Input System's keyboard. There is no device here: the stand-in game sets
 * which keys are held and which went down in the frame it runs.
 */
namespace UnityEngine.InputSystem;

public class Keyboard
{
    /// <summary>The keyboard in use; null when there is none.</summary>
    public static Keyboard current { get; set; }

    public KeyControl leftCtrlKey { get; } = new();
    public KeyControl rightCtrlKey { get; } = new();
    public KeyControl lKey { get; } = new();
}

public class KeyControl
{
    public bool isPressed { get; set; }
    /// <summary>True only in the frame in which the key went down.</summary>
    public bool wasPressedThisFrame { get; set; }
}
