// The start: plays the Unity player's part. Builds the boot scene, runs the frame loop and reads typed commands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Data goes to the folder after --data (default "save"), which is created if absent and
        /// made absolute for the persistent path; the game starts online unless --offline appears.
        /// After booting it runs two seconds of frames, then runs one command per input line until
        /// quit is requested or input ends.
        /// </summary>
        public static int Main(string[] args)
        {
            var data = "save";
            // The bound ensures a value follows --data; if the flag repeats, the last one wins.
            for (var i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") data = args[i + 1];
            Directory.CreateDirectory(data);
            Application.persistentDataPath = Path.GetFullPath(data);
            Engine.Online = Array.IndexOf(args, "--offline") < 0;

            Game.Boot();
            Game.Run(2f);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (!Command(line)) Console.WriteLine("unknown command: " + line);
            }
            return 0;
        }

        static bool Command(string line)
        {
            // Splitting into at most three parts keeps the spaces in the last part, so "type Name
            // hello world" gives the field Name the text "hello world".
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : "";
            float Num(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            switch (parts[0])
            {
                case "tap":
                    if (!Game.Tap(Arg(1), parts.Length > 2 ? int.Parse(Arg(2)) : 1)) Console.WriteLine("no active button or toggle named " + line.Substring(4).Trim());
                    break;
                case "type":
                    if (!Game.Type(Arg(1), Arg(2))) Console.WriteLine("no active input field named " + Arg(1));
                    break;
                case "joy": Game.Joystick(Num(1), Num(2)); break;
                case "key": Input.PressKey(Enum.Parse<KeyCode>(Arg(1), true)); break;
                case "net": Engine.Online = Arg(1) == "on"; break;
                case "wait": Game.Run(Num(1)); return true;
                case "screen": Console.WriteLine(Game.Screen()); return true;
                case "quit": Application.Quit(); return true;
                default: return false;
            }
            // Commands that break out of the switch get half a second of frames so their effects
            // settle; wait, screen and quit return before this.
            Game.Run(0.5f);
            return true;
        }
    }
}
