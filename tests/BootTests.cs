/*
 * Boots the game in a simulated host world and follows the start-up path. A first online start
 * plays the comics in the Menu scene and then lands on the main menu with the account's coins. The
 * login that creates the account flags a new profile, and later logins do not. An offline start
 * still reaches the menu, but with no coins. A version that is too old stops at the update popup,
 * and the back key on the main menu asks before quitting.
 */
using Host;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        /// <summary>
        /// Looked up through the scene's UIRoot on each read, so it gives the popup of the world
        /// that the current test built.
        /// </summary>
        static UIPopup Popup => Object.FindObjectOfType<UIRoot>().Popup;

        [Fact]
        public void FirstOnlineStartShowsTheComicsThenTheMainMenuWithTheAccountsCoins()
        {
            using var world = new World();
            world.Run(5);
            Assert.Equal("Menu", Engine.ActiveSceneName);
            Assert.NotNull(Object.FindObjectOfType<Comics>());
            Assert.Equal(PlayFabManager.LoginState.Logged, World.Resolve<CPlayFabManager>().LoginState.Value);

            // 5 + 25 = 30 seconds in all, the same span the other tests wait for the main menu.
            world.Run(25);

            Assert.Null(Object.FindObjectOfType<Comics>());
            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Equal(100, World.Resolve<CUserDataManager>().SoftCurrency.Value);
        }

        [Fact]
        public void TheLoginThatCreatesTheAccountReportsANewProfileAndALaterOneDoesNot()
        {
            using var world = new World();
            world.Run(5);
            Assert.True(World.Resolve<CPlayFabManager>().LoginWithNewProfile.Value);

            // Restart keeps the account that the first login made, so the second login finds an
            // existing profile.
            world.Restart();
            world.Run(5);
            Assert.False(World.Resolve<CPlayFabManager>().LoginWithNewProfile.Value);
        }

        [Fact]
        public void OfflineStartStillReachesTheMainMenu()
        {
            using var world = new World(online: false);
            world.Run(30);

            Assert.Equal(PlayFabManager.LoginState.NotReachable, World.Resolve<CPlayFabManager>().LoginState.Value);
            Assert.Equal(Menus.MainMenu, World.Menu);
            // With no login, no account data arrives, so the coins stay at 0 rather than the 100
            // an online start gets.
            Assert.Equal(0, World.Resolve<CUserDataManager>().SoftCurrency.Value);
        }

        [Fact]
        public void AnUnplayableVersionShowsTheUpdatePopupAndNoMenu()
        {
            // The world is built without booting so that the version can be set before Game.Boot
            // runs.
            using var world = new World(boot: false);
            Application.version = "0.9.0";
            Game.Boot();
            world.Run(30);

            Assert.Equal(Menus.Loading, World.Menu);
            Assert.Null(Object.FindObjectOfType<Comics>());
            Assert.Equal(VisbilityStates.Shown, Popup.State);

            // The tap must succeed, and it both requests a quit and opens a link with the expected
            // prefix.
            Assert.True(Game.Tap("okButton"));
            Assert.True(Engine.QuitRequested);
            Assert.Contains(Application.OpenedUrls, url => url.StartsWith("https://play.google.com/"));
        }

        [Fact]
        public void TheBackKeyOnTheMainMenuAsksToLeaveAndYesQuits()
        {
            using var world = new World();
            world.Run(30);
            Assert.Equal(Menus.MainMenu, World.Menu);

            world.Back();
            Assert.Equal(VisbilityStates.Shown, Popup.State);
            Assert.False(Engine.QuitRequested);

            Assert.True(Game.Tap("yesButton"));
            Assert.True(Engine.QuitRequested);
        }
    }
}
