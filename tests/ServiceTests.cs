/*
 * Runs the game's services end to end: ads, rewarded video, reminders, vibration, audio, saving,
 * crash display, localisation, and how the managers handle the connection. Each fact builds a
 * World, usually booted, and moves it forward with Run in seconds. State is read through
 * World.Resolve for the C-prefixed controllers, or through FindObjectOfType for scene components.
 * Private fields such as the mixer or the music source are reached by name with Get. Restart keeps
 * persisted data, so a first session's saves can be checked in a second session, and the online
 * flag decides whether the PlayFab values reach the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppodealAds.Unity.Api;
using Facebook.Unity;
using Host;
using MoreMountains.NiceVibrations;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.DebugHelpers;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using Unity.Notifications.Android;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ServiceTests
    {
        static CUserDataManager User => World.Resolve<CUserDataManager>();
        static CAdsManager Ads => World.Resolve<CAdsManager>();
        static AudioSource Music => Object.FindObjectOfType<AudioManager>().Get<AudioSource>("_musicSource");

        /// <summary>
        /// Reads an exposed parameter of the AudioManager's mixer. The tests expect 0 while a
        /// channel is on and -80 once its toggle has turned it off.
        /// </summary>
        static float Mixer(string name)
        {
            Object.FindObjectOfType<AudioManager>().Get<AudioMixer>("_mixer").GetFloat(name, out var value);
            return value;
        }

        /// <summary>Opens the settings from the main menu, flips the named toggles and leaves with the back key, which saves them.</summary>
        static void ToggleSettings(World world, params string[] toggles)
        {
            Assert.True(Game.Tap("settingsButton"));
            world.Run(1);
            // Each Tap must find and hit its control, so a missing toggle name fails the assert
            // instead of passing silently.
            foreach (var toggle in toggles) Assert.True(Game.Tap(toggle));
            world.Back();
        }

        [Fact]
        public void TheBannerComesAfterTheComicsAndInterstitialsOnlyWhileAdsAreOn()
        {
            using var world = new World();
            // After five seconds the Comics scene is still showing and no banner is up; by 30
            // seconds the banner has appeared.
            world.Run(5);
            Assert.NotNull(Object.FindObjectOfType<Comics>());
            Assert.False(Appodeal.BannerVisible);

            world.Run(25);
            Assert.True(Appodeal.BannerVisible);
            Ads.TryShowInterstitial.Execute();

            // Turning ShowAds off hides the banner and makes the second interstitial request do
            // nothing, so exactly one interstitial is recorded.
            User.ShowAds.Value = false;
            Ads.TryShowInterstitial.Execute();
            Assert.False(Appodeal.BannerVisible);
            Assert.Single(Appodeal.Shown, s => s.adType == Appodeal.INTERSTITIAL);
        }

        [Fact]
        public void ARewardedVideoPausesTheMusicReportsFinishedThenClosedAndIsOfferedOnlyOnline()
        {
            using var world = new World();
            world.Run(30);
            Assert.True(Ads.IsRewardedAvailable.Value);
            var events = new List<string>();
            Ads.OnRewardedVideoFinished.Subscribe(_ => events.Add("finished"));
            // The closed handler reads RewardedVideoFinished, which shows that the finished flag
            // is already set when the close arrives.
            Ads.OnRewardedVideoClosed.Subscribe(_ => events.Add("closed, finished: " + Ads.RewardedVideoFinished.Value));

            // Music stops as soon as the video starts. It plays again once one second of running
            // has delivered the finished and closed callbacks, in that order.
            Ads.TryShowRewarded.Execute();
            Assert.False(Music.isPlaying);
            world.Run(1);
            Assert.Equal(new[] { "finished", "closed, finished: True" }, events);
            Assert.True(Music.isPlaying);

            // After an offline restart, rewarded video is not reported as available even after 30
            // seconds.
            world.Restart(online: false);
            world.Run(30);
            Assert.False(Ads.IsRewardedAvailable.Value);
        }

        [Fact]
        public void EachStartReplacesThePendingReminderWithANew24HourOne()
        {
            using var world = new World();
            world.Run(30);
            var first = AndroidNotificationCenter.Pending.Single();

            world.Restart();
            // Putting the first session's notification back before the second boot checks that the
            // game clears it. Only one reminder remains pending, on channel 1, due between 23.9
            // and 24 hours from now.
            AndroidNotificationCenter.Pending.Add(first); // the device keeps it while the game restarts
            world.Run(30);

            var pending = AndroidNotificationCenter.Pending.Single();
            Assert.Equal("1", pending.channelId);
            Assert.InRange((pending.notification.FireTime - DateTime.Now).TotalHours, 23.9, 24);
        }

        [Fact]
        public void VibrationsReachTheDeviceOnlyWhileVibrationIsOn()
        {
            using var world = new World();
            world.Run(30);
            // Handheld.Vibrations counts full vibrations. Of the two events below, one reaches
            // MMVibrationManager as a Selection haptic and the other adds one full vibration.
            var full = Handheld.Vibrations;
            VibrationManager.VibrateEvent(VibrationEvents.EatFood);
            VibrationManager.VibrateEvent(VibrationEvents.Death);
            Assert.Equal(new[] { HapticTypes.Selection }, MMVibrationManager.Haptics);
            Assert.Equal(full + 1, Handheld.Vibrations);

            // With vibration toggled off, neither an event nor a direct Vibrate call reaches
            // either counter.
            ToggleSettings(world, "vibrationToggle");
            VibrationManager.VibrateEvent(VibrationEvents.Death);
            VibrationManager.Vibrate(HapticTypes.Warning);
            Assert.Single(MMVibrationManager.Haptics);
            Assert.Equal(full + 1, Handheld.Vibrations);
        }

        [Fact]
        public void TheThemesAndEffectsPlayTheConfigsClipsAndTheMixerFollowsTheSettings()
        {
            using var world = new World();
            world.Run(30);
            var sounds = World.Resolve<CConfig>().View.Sounds;
            Assert.Same(sounds.MenuTheme, Music.clip);
            Assert.True(Music.isPlaying);
            // PlayGameTheme swaps the music clip, and OnBuy plays the config's Buy clip as the
            // last effect played.
            World.Resolve<CAudio>().PlayGameTheme.Execute();
            World.Resolve<CAudio>().OnBuy.Execute();
            Assert.Same(sounds.GameTheme, Music.clip);
            Assert.Same(sounds.Buy, AudioSource.Played.Last().clip);
            Assert.Equal((0f, 0f), (Mixer("MusicVol"), Mixer("EffectsVol")));

            // Both channels start at 0; switching music and sound off drives both mixer parameters
            // to -80.
            ToggleSettings(world, "musicToggle", "soundToggle");
            Assert.Equal((-80f, -80f), (Mixer("MusicVol"), Mixer("EffectsVol")));
        }

        [Fact]
        public void ARestartKeepsTheNameCoinsSettingsAndCatalogAndOnlinePlayFabsValuesWin()
        {
            using var world = new World();
            world.Run(30);
            var catalog = World.Resolve<CPlayFabManager>().Store.CatalogItems.Value.Count;
            // The name is saved locally and sent to PlayFab, and music is switched off, all before
            // an offline restart.
            User.PlayerName.Value = "Chef"; // as the player editor saves a new name
            User.SaveUserData.Execute();
            World.Resolve<CPlayFabManager>().Account.UpdatePlayerName.Execute("Chef");
            ToggleSettings(world, "musicToggle");

            world.Restart(online: false);
            world.Run(30);
            // Offline, everything comes from local saves: the name, the 100 starting coins, music
            // 0 with its -80 mixer value, and a catalog the same size as the online one.
            Assert.Equal(("Chef", 100, 0), (User.PlayerName.Value, User.SoftCurrency.Value, User.MusicSetting.Value));
            Assert.Equal(-80f, Mixer("MusicVol"));
            Assert.Equal(catalog, World.Resolve<CPlayFabManager>().Store.CatalogItems.Value.Count);
            // A name saved locally while offline is replaced by PlayFab's "Chef" after an online
            // restart.
            User.PlayerName.Value = "Offline";
            User.SaveUserData.Execute();

            world.Restart();
            world.Run(30);
            Assert.Equal("Chef", User.PlayerName.Value);
        }

        [Fact]
        public void LocalCoinsAboveTheAccountsAreSyncedUpAndTheDifficultyStaysWithinTwoSteps()
        {
            using var world = new World(boot: false);
            // The local save holds 130 coins before boot. After login, both the user data and the
            // PlayFab inventory read 130, so the higher local amount is pushed up to the account.
            SaveSystem.SaveUserData(new UserData { softCurrency = 130 });
            Game.Boot();
            world.Run(30);
            Assert.Equal(130, User.SoftCurrency.Value);
            Assert.Equal(130, World.Resolve<CPlayFabManager>().UserInventory.SoftCurrency.Value);

            // Three victories stop at 2, and five defeats from there stop at -2, so the difficulty
            // is clamped to the range -2 to 2.
            for (var i = 0; i < 3; i++) User.AddVictory.Execute();
            Assert.Equal(2, User.DifficultyLevel.Value);
            for (var i = 0; i < 5; i++) User.AddDefeat.Execute();
            Assert.Equal(-2, User.DifficultyLevel.Value);
        }

        [Fact]
        public void TheSaveSystemRoundTripsEncodedAndKeepsTotalsAndTheLastTenMatches()
        {
            using var world = new World(boot: false);
            // With nothing saved, settings default to music 1 and missions data loads as null.
            Assert.Equal(1, SaveSystem.LoadSettings().music);
            Assert.Null(SaveSystem.LoadMissionsData());
            SaveSystem.SaveSettings(new PlayerSettings { music = 0 });
            SaveSystem.SaveItemInstances(new List<ItemInstanceData> { new ItemInstanceData("B02", "SkinItem") { WasViewedByPlayer = true } });
            SaveSystem.SaveMissionsData(new List<MissionLocalData> { new MissionLocalData() });
            SaveSystem.SaveIncome(50);
            // SaveIncome adds to the stored total and returns it: 50 and then 20 gives 70.
            Assert.Equal(70, SaveSystem.SaveIncome(20));
            SaveSystem.IncAndSaveMatchCount();
            // Twelve matches are saved, alternating between scene 0 and scene 1, but only the last
            // ten load back.
            for (var i = 0; i < 12; i++) SaveSystem.SaveMatchData(new PlayerMatchData { Map = (Scenes)(i % 2) });

            Assert.Equal(0, SaveSystem.LoadSettings().music);
            Assert.True(SaveSystem.LoadItemInstances().Single().WasViewedByPlayer);
            Assert.Single(SaveSystem.LoadMissionsData());
            Assert.Equal((70, 1), (SaveSystem.LoadIncome(), SaveSystem.LoadMatchCount()));
            Assert.Equal(10, SaveSystem.LoadLastMatchesData().Count);
            // The item instance file must not contain the plain skin id, so the saved data is
            // encoded rather than written as readable text.
            Assert.DoesNotContain("B02", File.ReadAllText(Path.Combine(Application.persistentDataPath, "ItemIntancesData")));
        }

        [Fact]
        public void AnUnhandledExceptionShowsTheCrashImageWhileTheCatcherIsOn()
        {
            using var world = new World();
            world.Run(1);
            var catcher = Object.FindObjectOfType<CrashCatcher>();
            var image = catcher.Get<Image>("_signalImage").gameObject;
            Assert.False(image.activeSelf);
            catcher.enabled = false; // a disabled catcher has no handler left behind

            // Posting the throw to the SynchronizationContext makes it run during the next Run as
            // an unhandled exception. With the catcher disabled the image stays off; once the
            // catcher is enabled again, the same crash turns the image on.
            SynchronizationContext.Current.Post(_ => throw new InvalidOperationException("crash"), null);
            world.Run(0.1f);
            Assert.False(image.activeSelf);
            catcher.enabled = true;
            SynchronizationContext.Current.Post(_ => throw new InvalidOperationException("crash"), null);
            world.Run(0.1f);
            Assert.True(image.activeSelf);
        }

        [Fact]
        public void TheLanguageFollowsTheSystemsAndTextsComeFromI2()
        {
            using var world = new World(boot: false);
            // The system language is set to Russian, and a RU source holding the reminder key is
            // registered before boot. Both the chosen language and the notification title
            // therefore come from the localisation manager.
            Application.systemLanguage = SystemLanguage.Russian;
            I2.Loc.LocalizationManager.Sources["RU"] = new Dictionary<string, string> { ["Лист1/STR_PUSH_24_HOURS"] = "Бургер ждёт" };
            Game.Boot();
            world.Run(30);

            Assert.Equal("RU", I2.Loc.LocalizationManager.CurrentLanguage);
            Assert.Equal("Бургер ждёт", AndroidNotificationCenter.Pending.Single().notification.Title);
        }

        [Fact]
        public void TheNetworkPlayFabUIAndUserDataManagersWorkAgainAfterTheirObjectIsDisabledAndEnabled()
        {
            using var world = World.Returning();
            // Each manager's GameObject is deactivated and reactivated; the steps below then check
            // that the managers still respond.
            foreach (var manager in new MonoBehaviour[] { Object.FindObjectOfType<NetworkManager>(), Object.FindObjectOfType<PlayFabManager>(), Object.FindObjectOfType<UIManager>(), Object.FindObjectOfType<UserDataManager>() })
            {
                manager.gameObject.SetActive(false);
                manager.gameObject.SetActive(true);
            }
            world.Run(1);

            // Going offline and asking for a status update sets NotReachable on both the network
            // and the login state. The settings menu still opens, and a victory still reaches the
            // saved difficulty.
            Engine.Online = false;
            World.Resolve<CNetworkManager>().UpdateConnectionStatus.Execute(1);
            world.Run(2);
            Assert.Equal(NetworkManager.InternetStatus.NotReachable, World.Resolve<CNetworkManager>().InternetStatus.Value);
            Assert.Equal(PlayFabManager.LoginState.NotReachable, World.Resolve<CPlayFabManager>().LoginState.Value);
            World.Resolve<CUIManager>().ShowSettings.Execute(false);
            world.Run(1);
            Assert.Equal(Menus.Settings, World.Menu);
            User.AddVictory.Execute();
            User.SaveUserData.Execute();
            Assert.Equal(1, SaveSystem.LoadUserData().difficultyLevel);
        }

        [Fact]
        public void FacebookIsInitialisedOnceTheGameIsOnline()
        {
            using var world = new World(online: false);
            world.Run(30);
            Assert.Equal(0, FB.InitCalls);

            // Two status updates while online still produce only a single FB.Init call.
            Engine.Online = true;
            World.Resolve<CNetworkManager>().UpdateConnectionStatus.Execute(1);
            world.Run(2);
            World.Resolve<CNetworkManager>().UpdateConnectionStatus.Execute(1);
            world.Run(2);
            Assert.Equal(1, FB.InitCalls);
        }
    }
}
