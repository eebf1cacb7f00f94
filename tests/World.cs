using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh game world per test: the boot scene built as the host builds it, a new data folder.</summary>
    public sealed class World : IDisposable
    {
        readonly string _data = Path.Combine(Path.GetTempPath(), "welratro-" + Guid.NewGuid().ToString("N"));

        public World(bool online = true, bool boot = true) => Start(online, boot);

        /// <summary>A returning player's game at the main menu: the intro, tips and daily-reward notice seen, the main
        /// menu's buttons shown; <paramref name="change"/> adjusts the saved user data first. The first check-in's reward
        /// window is closed unless <paramref name="keepReward"/>.</summary>
        public static World Returning(Action<SyvaNix.WelraTro.Managers.UserData> change = null, bool online = true, bool keepReward = false)
        {
            var world = new World(online, boot: false);
            var data = new SyvaNix.WelraTro.Managers.UserData { comicsViewed = true, informedAboutGameplay = true, informedAboutDailyReward = true, showButtonsInMainMenu = true };
            change?.Invoke(data);
            SyvaNix.WelraTro.Systems.SaveSystem.SaveUserData(data);
            Game.Boot();
            world.Run(5);
            if (!keepReward && Menu == SyvaNix.WelraTro.Managers.Menus.DailyReward) world.Back();
            return world;
        }

        /// <summary>Quits the game and starts it again on the same data folder.</summary>
        public void Restart(bool online = true) => Start(online, true);

        void Start(bool online, bool boot)
        {
            Engine.Reset();
            foreach (var scope in new[] { typeof(App.Common), typeof(App.IngameVisibleOnly) })
            {
                var field = scope.GetField("Contracts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                field.SetValue(null, Activator.CreateInstance(field.FieldType, true));
            }
            Directory.CreateDirectory(_data);
            Application.persistentDataPath = _data;
            Engine.Online = online;
            Debug.Echo = false;
            Application.version = "1.0.0";
            Application.systemLanguage = SystemLanguage.English;
            Application.OpenedUrls.Clear();
            UnityEngine.Random.InitState(1);
            if (boot) Game.Boot();
        }

        public static T Resolve<T>() => App.Common.Resolve<T>();

        public void Run(float seconds) => Engine.Advance(seconds);

        public static SyvaNix.WelraTro.Managers.Menus Menu => Resolve<SyvaNix.WelraTro.Managers.CUIManager>().CurrentMenuType.Value;

        /// <summary>Taps a button or toggle as the host's tap command does, then lets game time pass.</summary>
        public void Tap(string name, float seconds = 1)
        {
            Assert.True(Game.Tap(name), "no " + name);
            Run(seconds);
        }

        /// <summary>Presses the back key.</summary>
        public void Back()
        {
            Input.PressKey(KeyCode.Escape);
            Run(1);
        }

        public void Dispose()
        {
            Engine.Reset();
            Engine.Online = true;
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }
    }
}
