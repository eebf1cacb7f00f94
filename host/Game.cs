// The host's hold on the running game: boot, frames, and the typed commands' effects.
using UnityEngine;

namespace Host
{
    public static class Game
    {
        public static void Boot() { }
        public static void Run(float seconds) => Engine.Advance(seconds);
        public static bool Tap(string name) => false;
        public static bool Type(string name, string text) => false;
        public static void Joystick(float x, float y) { }
        public static string Screen() => "";
    }
}
