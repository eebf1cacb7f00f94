// Stand-in for the Joystick Pack's on-screen Joystick: its axes are set by the host (the "joy X Y" command) and read by the game.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    float horizontal, vertical;
    public float Horizontal => horizontal;
    public float Vertical => vertical;
    /// <summary>Sets the stick's direction, each axis clamped to -1..1 like a real stick.</summary>
    public void Set(float x, float y) { horizontal = Mathf.Clamp(x, -1f, 1f); vertical = Mathf.Clamp(y, -1f, 1f); }
}
