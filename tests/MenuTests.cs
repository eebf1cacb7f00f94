/*
 * Tests the menus by driving a simulated game world as a returning player would. Each test builds
 * a world with World.Returning, sometimes seeding the saved user data or going offline. It then
 * taps buttons by name, advances time with Run, and checks four things: the current menu, the text
 * from Game.Screen, the local save through SaveSystem, and the account state in the PlayFab
 * manager. Private component fields are read and written by their field names through Get and Set,
 * so renaming one of them breaks these tests. Tests that change static values such as memory size
 * or the server clock restore them in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using PlayFab;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Both properties resolve the manager from the current world on every access, so they are
        /// only meaningful while a world created by World.Returning is alive.
        /// </summary>
        static CUserDataManager User => World.Resolve<CUserDataManager>();
        static CPlayFabManager PlayFab => World.Resolve<CPlayFabManager>();

        /// <summary>
        /// Single throws when no live component or more than one matches, so an ambiguous or stale
        /// selector fails the test instead of picking an arbitrary object.
        /// </summary>
        static T Item<T>(System.Func<T, bool> which) where T : Component => Object.FindObjectsOfType<T>().Single(which);

        [Fact]
        public void TheMainMenuShowsTheProfileAndEachButtonOpensItsScreen()
        {
            // The seeded 300 coins and 1200 points are the values the screen assertions below
            // expect. Offline mode keeps account calls out of this test.
            using var world = World.Returning(d => { d.playerName = "Bob"; d.softCurrency = 300; d.highscore = 1200; }, online: false);
            Assert.Equal(Menus.MainMenu, World.Menu);
            var screen = Game.Screen();
            Assert.Contains("playerNameText: Bob", screen);
            Assert.Contains("softCurrencyText: 300", screen);
            Assert.Contains("highscoreText: 1200 pts", screen);
            // The main menu's burger is expected to carry a skin component somewhere under it.
            Assert.NotNull(Object.FindObjectOfType<UIBurger>().GetComponentInChildren<SkinComponent>());

            // Each pair is a main-menu button and the menu it must open. Both the skin editor and
            // the add-currency button lead to the store. Run(2) lets the transition finish, and
            // Back returns to the main menu, so every pair starts from the same screen.
            foreach (var (button, menu) in new[] { ("playerAreaButton", Menus.PlayerEditor), ("mapMenuButton", Menus.Map), ("gameModeButton", Menus.GameMode),
                ("leaderboardButton", Menus.Leaderboard), ("settingsButton", Menus.Settings), ("skinEditorButton", Menus.Store), ("addCurrencyButton", Menus.Store) })
            {
                world.Tap(button);
                world.Run(2);
                Assert.Equal(menu, World.Menu);
                world.Back();
                Assert.Equal(Menus.MainMenu, World.Menu);
            }
            // The comics button does not change World.Menu; it spawns a Comics object, so the
            // check looks for that instance.
            world.Tap("comicsButton");
            Assert.NotNull(Object.FindObjectOfType<Comics>());
        }

        [Fact]
        public void ANewPlayersMainMenuHidesTheButtonsThatComeAfterTheFirstMatch()
        {
            // With showButtonsInMainMenu off, the player area and settings buttons remain but the
            // map and daily award buttons are absent from the screen text.
            using var world = World.Returning(d => d.showButtonsInMainMenu = false, online: false);
            var screen = Game.Screen();
            Assert.Contains("playerAreaButton", screen);
            Assert.Contains("settingsButton", screen);
            Assert.DoesNotContain("mapMenuButton", screen);
            Assert.DoesNotContain("dailyAwardButton", screen);
        }

        [Fact]
        public void ThePlayerEditorSavesATypedNameToTheAccountFittedToThreeToTwelveCharacters()
        {
            using var world = World.Returning(d => d.showButtonsInMainMenu = false);
            // Each tuple is the typed text, the name shown and saved locally, and the name sent as
            // the account display name. "Al" is kept locally but sent padded to three characters
            // with an underscore. "Bartholomew2000" is cut to the 12 characters "Bartholomew2". An
            // empty entry keeps the previous name, so the last case depends on the one before it.
            foreach (var (typed, shown, sent) in new[] { ("Bob", "Bob", "Bob"), ("Al", "Al", "Al_"), ("Bartholomew2000", "Bartholomew2", "Bartholomew2"), ("", "Bartholomew2", "Bartholomew2") })
            {
                world.Tap("playerAreaButton");
                Assert.Equal(Menus.PlayerEditor, World.Menu);
                // The test requires Type to report success on the name field before closing the
                // editor.
                Assert.True(Game.Type("playerNameInputField", typed));
                world.Tap("closeButton");

                Assert.Equal(Menus.MainMenu, World.Menu);
                Assert.Contains("playerNameText: " + shown, Game.Screen());
                Assert.Equal(shown, SaveSystem.LoadUserData().playerName);
                // The sent form differs from the shown one only when the name is shorter than
                // three characters.
                Assert.Equal(sent, PlayFab.Account.DisplayName.Value);
            }
        }

        [Fact]
        public void ANameEditedThenTypedBackToTheStoredOneIsNotSavedOnClose()
        {
            using var world = World.Returning(d => d.showButtonsInMainMenu = false);
            // Typing another name and then the stored one leaves the field as it started. The
            // account must never receive the intermediate "Alice", and the save must still hold
            // the stored name.
            var stored = User.PlayerName.Value;
            world.Tap("playerAreaButton");
            Assert.True(Game.Type("playerNameInputField", "Alice"));
            Assert.True(Game.Type("playerNameInputField", stored));
            world.Tap("closeButton");

            Assert.Equal(stored, SaveSystem.LoadUserData().playerName);
            Assert.NotEqual("Alice", PlayFab.Account.DisplayName.Value);
        }

        /// <summary>
        /// Presses the info button on the crest card with the given id and waits a frame for the
        /// crest info menu. Single fails if that card has zero or several info buttons.
        /// </summary>
        static void CrestInfo(World world, string id)
        {
            Assert.True(Item<UICrestItem>(c => c.CrestItem.Id == id).GetComponentsInChildren<Button>().Single(b => b.name == "infoButton").Press());
            world.Run(1);
            Assert.Equal(Menus.CrestInfo, World.Menu);
        }

        [Fact]
        public void CrestInfoBuysAnAffordableCrestSelectsAnOwnedOneAndLocksAMissionsOne()
        {
            using var world = World.Returning(d => d.showButtonsInMainMenu = false);
            world.Tap("playerAreaButton");
            // Ordering by id makes the comparison independent of the order in which the scene
            // yields the five cards.
            Assert.Equal(new[] { "C01", "C02", "C03", "C04", "C05" }, Object.FindObjectsOfType<UICrestItem>().Select(c => c.CrestItem.Id).OrderBy(i => i));

            // C05's action button is not interactable, so that crest cannot be bought or selected
            // from here.
            CrestInfo(world, "C05");
            Assert.False(Object.FindObjectOfType<UICrestInfo>().Get<Button>("_actionButton").IsInteractable());
            world.Back();

            // C02 is bought: it becomes the selected crest and soft currency falls to 0, which
            // means its price equals the returning player's starting balance.
            CrestInfo(world, "C02");
            world.Tap("actionButton");
            Assert.Equal(Menus.PlayerEditor, World.Menu);
            Assert.Equal("C02", User.CrestID.Value);
            Assert.Equal(0, PlayFab.UserInventory.SoftCurrency.Value);

            // C01 is already owned, so the action only selects it. The choice reaches the
            // in-memory value, the local save and the account.
            CrestInfo(world, "C01");
            world.Tap("actionButton");
            Assert.Equal(Menus.PlayerEditor, World.Menu);
            Assert.Equal("C01", User.CrestID.Value);
            Assert.Equal("C01", SaveSystem.LoadUserData().crestId);
            Assert.Equal("C01", PlayFab.Account.CrestID.Value);
        }

        [Fact]
        public void ACrestCardBoundAgainWithItsAnimationRunsOnlyTheNewTweens()
        {
            using var world = World.Returning(d => d.showButtonsInMainMenu = false);
            world.Tap("playerAreaButton");
            var card = Item<UICrestItem>(c => c.CrestItem.Id == "C02");
            // Binding the same card twice with animation must not stack tweens. DOTween.Kill
            // returns how many tweens it stopped on the image, so 2 means the second Init cleared
            // the first binding's tweens before starting its own.
            card.Init(card.CrestItem, true);
            card.Init(card.CrestItem, true);
            Assert.Equal(2, DG.Tweening.DOTween.Kill(card.Get<Image>("_crestImage").rectTransform)); // its punch and its rotation
        }

        [Fact]
        public void DraggingTheCrestGridBackToTheFirstPageMakesItTheCurrentOne()
        {
            using var world = World.Returning(d => d.showButtonsInMainMenu = false);
            // Set returns the component, so snap is the grid snap itself. The page size is set
            // before the editor opens so that the page layout uses it.
            var snap = Object.FindObjectOfType<UIGridHorizontalScrollSnap>().Set("_cellsInPage", 3); // two pages of the five crests
            world.Tap("playerAreaButton");
            Assert.True(snap.Get<Button>("_nextPageButton").Press());
            world.Run(1);
            Assert.True(snap.Get<Button>("_prevPageButton").interactable);

            // Moving the scroll rect to its start and ending a drag with a null event simulates a
            // drag back. The snap has to derive the page from the position: on the first page,
            // previous is disabled and the first dot is on.
            snap.Get<ScrollRect>("_scrollRect").horizontalNormalizedPosition = 0;
            snap.OnEndDrag(null);
            Assert.False(snap.Get<Button>("_prevPageButton").interactable);
            Assert.True(snap.Get<Toggle[]>("_dotToggles")[0].isOn);
        }

        /// <summary>
        /// Presses the action button on the single component matching which, then waits one frame
        /// for the result.
        /// </summary>
        static void Press<T>(World world, System.Func<T, bool> which) where T : Component
        {
            Assert.True(Item(which).Get<Button>("_actionButton").Press());
            world.Run(1);
        }

        [Fact]
        public void TheMapMenuBuysAndSelectsMapsAndTheNextMatchLoadsTheSelectedOne()
        {
            // 2000 coins is enough for the map purchase below, while M01 starts selected and M02
            // unlocked.
            using var world = World.Returning(d => d.softCurrency = 2000);
            world.Tap("mapMenuButton");
            // Reads the store state of the MapItem behind the card with the given id.
            static ItemStoreState State(string id) => Item<UIMapItem>(m => m.Get<MapItem>("_mapItem").Id == id).Get<MapItem>("_mapItem").State;
            Assert.Equal(ItemStoreState.Selected, State("M01"));
            Assert.Equal(ItemStoreState.Unlocked, State("M02"));

            // Pressing M02 makes GameSimpleCollisions the selected map and drops M01 from Selected
            // to Opened.
            Press<UIMapItem>(world, m => m.Get<MapItem>("_mapItem").Id == "M02");
            Assert.Equal(Scenes.GameSimpleCollisions, User.SelectedMap.Value);
            Assert.Equal(ItemStoreState.Opened, State("M01"));

            // Reselecting M01 returns to the main menu and saves the map as the integer value of
            // Scenes.Party.
            Press<UIMapItem>(world, m => m.Get<MapItem>("_mapItem").Id == "M01");
            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Equal((int)Scenes.Party, SaveSystem.LoadUserData().selectedMap);

            world.Tap("playButton");
            // Five seconds is enough for the play button to load the selected scene.
            world.Run(5);
            Assert.Equal("Party", Engine.ActiveSceneName);
        }

        [Fact]
        public void SelectingTheSoloModeSavesItAndSwitchesTheConfigProfile()
        {
            using var world = World.Returning(online: false);
            world.Tap("gameModeButton");
            // The selector takes the only game-mode card whose action button is interactable. The
            // assertions below expect that card to be solo.
            Press<UIGameModeItem>(world, m => m.Get<Button>("_actionButton").interactable);

            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Equal(GameModes.Single, User.SelectedMode.Value);
            Assert.Equal((int)GameModes.Single, SaveSystem.LoadUserData().selectedMode);
            // Switching to solo replaces the active config core with the very instance held by the
            // single-mode container, hence Assert.Same rather than equality.
            Assert.Same(Object.FindObjectOfType<ConfigManager>().Get<ConfigContainer>("_singleMode").Core, World.Resolve<CConfig>().Core);
            // In solo mode the highscore is shown as a percentage, which reads 0 % for this
            // player.
            Assert.Contains("highscoreText: 0 %", Game.Screen());
        }

        [Fact]
        public void SettingsSaveTheSoundTogglesAndQualityAndOpenTheFaqAndPrivacyPolicy()
        {
            using var world = World.Returning(online: false);
            // The default simulated memory, restored to 4096 in the next test, yields preset 2.
            Assert.Equal(2, User.QualitySetting.Value); // chosen on the first run from the device's memory
            world.Tap("settingsButton");
            // The taps run in order: they turn off music, sound and vibration, switch to low
            // quality, open the privacy policy externally, and last open the FAQ. That is why FAQ
            // is the current menu afterwards.
            foreach (var control in new[] { "musicToggle", "soundToggle", "vibrationToggle", "lowQualityToggle", "privacyPolicyButton", "faqButton" })
                world.Tap(control);
            Assert.Equal(Menus.FAQ, World.Menu);
            Assert.Equal(new[] { "https://example.com/privacy" }, Application.OpenedUrls);
            Assert.Equal(0, QualitySettings.level);
            // Low quality also lengthens the physics step to 0.04 s, besides dropping the quality
            // level to 0.
            Assert.Equal(0.04f, Time.fixedDeltaTime);

            // The FAQ closes back to Settings, and a second close returns to the main menu. Only
            // then are the saved settings checked.
            world.Tap("closeButton");
            Assert.Equal(Menus.Settings, World.Menu);
            world.Tap("closeButton");
            Assert.Equal(Menus.MainMenu, World.Menu);
            var saved = SaveSystem.LoadSettings();
            // All four saved settings are expected to be 0 after the toggles.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { saved.music, saved.sound, saved.vibration, saved.quality });
        }

        [Fact]
        public void TheFirstRunPicksTheQualityPresetByTheDevicesMemory()
        {
            // The finally block puts the simulated memory back to 4096, the value the other tests'
            // quality expectations rely on, even when an assertion fails.
            try
            {
                // With 1024 MB the first run picks preset 0, both in the saved settings and in the
                // live quality level.
                SystemInfo.systemMemorySize = 1024;
                using var world = World.Returning(online: false);
                Assert.Equal(0, SaveSystem.LoadSettings().quality);
                Assert.Equal(0, QualitySettings.level);
            }
            finally { SystemInfo.systemMemorySize = 4096; }
        }

        [Fact]
        public void InAMatchSettingsShowThePauseBlockWhoseExitAsksFirst()
        {
            using var world = World.Returning(online: false);
            // Passing true opens the in-match form of settings: the exit button is shown and the
            // low-quality toggle is left out.
            World.Resolve<CUIManager>().ShowSettings.Execute(true);
            world.Run(1);
            var screen = Game.Screen();
            Assert.Contains("exitGameButton", screen);
            Assert.DoesNotContain("lowQualityToggle", screen);

            world.Tap("musicToggle");
            Assert.Equal(0, User.MusicSetting.Value);
            // Exiting first raises a confirmation popup. Answering no hides it, and the test
            // expects the main menu afterwards.
            world.Tap("exitGameButton");
            Assert.Equal(VisbilityStates.Shown, Object.FindObjectOfType<UIRoot>().Popup.State);
            world.Tap("noButton");
            Assert.Equal(VisbilityStates.Hidden, Object.FindObjectOfType<UIRoot>().Popup.State);
            Assert.Equal(Menus.MainMenu, World.Menu);
        }

        static DailyRewardState[] Days()
        {
            // Maps each day element to a state using its images. A lit neon image means ready, a
            // check image means collected except on the fifth day, and anything else counts as
            // blocked.
            var days = Object.FindObjectOfType<UIDailyReward>().Get<List<UIDailyRewardElement>>("_dailyRewards");
            return days.Select(d => d.Get<Image>("_neonImage").enabled ? DailyRewardState.ReadyToCollect
                : d.Get<Image>("_checkImage").enabled && !d.IsFifthDay ? DailyRewardState.Collected : DailyRewardState.Blocked).ToArray();
        }

        [Fact]
        public void TheFirstCheckInOffersTheDailyRewardAndCollectingItAddsItsCoins()
        {
            // keepReward leaves the daily reward available. Clearing informedAboutDailyReward
            // makes the one-time explanation appear first.
            using var world = World.Returning(d => d.informedAboutDailyReward = false, keepReward: true);
            Assert.Equal(Menus.DailyReward, World.Menu);
            world.Tap("infoOKButton"); // the one-time explanation
            Assert.Equal(new[] { DailyRewardState.ReadyToCollect, DailyRewardState.Blocked, DailyRewardState.Blocked, DailyRewardState.Blocked, DailyRewardState.Blocked }, Days());

            // The first collect opens the reward screen showing 50. After three seconds the second
            // collect confirms it and returns to the main menu with 100 + 50 = 150 coins, and the
            // informed flag is saved.
            world.Tap("collectButton");
            Assert.Equal(Menus.GetReward, World.Menu);
            Assert.Contains("rewardText: 50", Game.Screen());
            world.Run(3);
            world.Tap("collectButton");

            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Contains("softCurrencyText: 150", Game.Screen());
            Assert.True(SaveSystem.LoadUserData().informedAboutDailyReward);
        }

        [Fact]
        public void TheDailyRewardCountsDownUntilItIsDueAndTheNextDayContinuesTheStreak()
        {
            using var world = World.Returning(keepReward: true);
            // Collects the first day's reward exactly as in the previous test, so the streak
            // starts at day one.
            world.Tap("collectButton");
            world.Run(3);
            world.Tap("collectButton");
            // Waits out the check-in interval and reopens the main menu through settings and back,
            // which forces a fresh check-in.
            void ShowMainMenuAgain()
            {
                world.Run(30); // the main menu checks in again when shown 30 s after the last check-in
                world.Tap("settingsButton");
                world.Back();
            }

            ShowMainMenuAgain();
            Assert.Equal(Menus.MainMenu, World.Menu);
            world.Tap("dailyAwardButton");
            Assert.Equal(Menus.DailyReward, World.Menu);
            // The reward is not due yet: collect is disabled and its text counts down from just
            // under 24 hours.
            Assert.False(Object.FindObjectOfType<UIDailyReward>().Get<Button>("_collectButton").IsInteractable());
            Assert.Matches(@"collectButtonText: 23:59:\d\d", Game.Screen());
            Assert.Equal(DailyRewardState.Collected, Days()[0]);
            world.Tap("closeButton");

            try
            {
                // Moving the server clock 25 hours ahead makes the next check-in fall on the
                // following day. Day one stays collected, day two becomes ready, and its reward is
                // 100. The finally block restores the real clock for later tests.
                PlayFabServer.UtcNow = () => System.DateTime.UtcNow.AddHours(25);
                ShowMainMenuAgain();
                Assert.Equal(Menus.DailyReward, World.Menu);
                Assert.Equal(new[] { DailyRewardState.Collected, DailyRewardState.ReadyToCollect }, Days().Take(2));
                world.Tap("collectButton");
                Assert.Contains("rewardText: 100", Game.Screen());
            }
            finally { PlayFabServer.UtcNow = () => System.DateTime.UtcNow; }
        }

        /// <summary>Sends a match's statistics as the match end does; the refreshed payload updates the missions.</summary>
        static void Played(World world, bool won)
        {
            // Counts one more match and adds a win only when won is true, since a value of 0 adds
            // nothing. Execute(0) sends the statistics, and one frame lets the refreshed payload
            // update the missions.
            PlayFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesPlayed);
            PlayFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesWins, won ? 1 : 0);
            PlayFab.Statistics.UpdateStatistics.Execute(0);
            world.Run(1);
        }

        [Fact]
        public void RateUsAppearsAfterAWinFromTheSecondMatchOnAndOpensTheStorePage()
        {
            using var world = World.Returning();
            Played(world, won: true);
            Assert.Equal(Menus.MainMenu, World.Menu); // one match is not enough

            Played(world, won: false);
            // After two matches that include a win, the rate-us menu appears. Its action opens the
            // store page, marks gaveRating and schedules the next request at 7.
            Assert.Equal(Menus.RateUs, World.Menu);
            world.Tap("actionButton");

            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Contains(Application.OpenedUrls, url => url.StartsWith("https://play.google.com/"));
            var saved = SaveSystem.LoadUserData();
            Assert.True(saved.gaveRating);
            Assert.Equal(7, saved.nextRequestAboutRateUs);
        }

        [Fact]
        public void ARateUsMenuNeverEnabledYetStillAnswersWhetherToAsk()
        {
            using var world = World.Returning();
            Played(world, won: true);
            Played(world, won: false);
            // The component is added to an inactive object, so it never gets enabled.
            // NeedToShowRateUs must still compute its answer, which is read after one frame.
            var go = new GameObject("rateUs");
            go.SetActive(false);
            var ask = go.AddComponent<UIRateUs>().NeedToShowRateUs();
            world.Run(1);
            Assert.True(ask.Result);
        }

        [Fact]
        public void MainMenuBadgesMarkUnviewedAndAffordableItems()
        {
            // The seed sets viewed flags: B01 and C01 are viewed, while B05 and M01 are not.
            using var world = World.Returning(_ => SaveSystem.SaveItemInstances(new List<ItemInstanceData>
            {
                new ItemInstanceData("B01", "SkinItem") { WasViewedByPlayer = true }, new ItemInstanceData("B05", "SkinItem"),
                new ItemInstanceData("C01", "CrestItem") { WasViewedByPlayer = true }, new ItemInstanceData("M01", "MapItem"),
            }));

            // Finds the named menu button and its badge, including inactive ones, and reports
            // whether the badge object is active.
            bool Badge(string button) => Item<Button>(b => b.name == button).GetComponentInChildren<UIBadge>(true).gameObject.activeSelf;
            Assert.True(Badge("skinEditorButton")); // B05 not viewed
            Assert.True(Badge("playerAreaButton")); // C02 costs the 100 coins held
            Assert.False(Badge("mapMenuButton")); // M02 costs 1500
            // The game-mode button is expected to carry no badge here.
            Assert.False(Badge("gameModeButton"));
        }

        [Fact]
        public void TheComicsFromTheMenuPageOnAndSkipBackToTheMainMenu()
        {
            using var world = World.Returning(online: false);
            world.Tap("comicsButton");
            // The comic panels of the spawned Comics; Shown counts how many are currently visible.
            var pages = Object.FindObjectOfType<Comics>().Get<List<UIBase>>("_comicsElems");
            int Shown() => pages.Count(p => p.State == VisbilityStates.Shown);
            Assert.Equal(1, Shown());
            world.Tap("nextComicsButton");
            Assert.Equal(2, Shown());

            // Two seconds after skip on the first page, six panels are visible, so the first page
            // holds six. Two more skips reveal the last two, for eight in total, and after three
            // seconds the comics close.
            world.Tap("skipButton"); // the rest of the first page
            world.Run(2);
            Assert.Equal(6, Shown());
            world.Tap("skipButton");
            world.Tap("skipButton"); // the rest of the second page
            Assert.Equal(8, Shown());
            world.Run(3);

            Assert.Null(Object.FindObjectOfType<Comics>());
            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Contains("comicsButton", Game.Screen());
        }

        [Fact]
        public void SkipOnTheShownLastPanelHidesTheRewindOverlay()
        {
            using var world = World.Returning(online: false);
            world.Tap("comicsButton");
            var comics = Object.FindObjectOfType<Comics>();
            // Opening shows one panel and seven taps, spaced 0.2 s apart, show the other seven, so
            // all eight are visible.
            for (var i = 0; i < 7; i++) world.Tap("nextComicsButton", .2f);
            Assert.All(comics.Get<List<UIBase>>("_comicsElems"), p => Assert.Equal(VisbilityStates.Shown, p.State));

            // A skip while the last panel is already shown must still deactivate the rewind
            // overlay.
            world.Tap("skipButton", .5f);
            Assert.False(comics.Get<GameObject>("_filmRewindPanel").activeSelf);
        }

        [Fact]
        public void APanelShownOnStartShowsTheSharedCloseButton()
        {
            using var world = World.Returning(online: false);
            // The object is built inactive so the canvas group and flags are in place before the
            // panel first enables. Activating it then lets enabledOnStart show the panel, and
            // withCloseButton turns on the manager's shared close button.
            var go = new GameObject("panel");
            go.SetActive(false);
            var panel = go.AddComponent<UIBase>().Set("_canvasGroup", go.AddComponent<CanvasGroup>()).Set("_enabledOnStart", true).Set("_withCloseButton", true);
            go.SetActive(true);
            world.Run(1);
            Assert.Equal(VisbilityStates.Shown, panel.State);
            Assert.True(World.Resolve<CUIManager>().UICloseButton.Value.CloseButton.gameObject.activeSelf);
        }

        [Fact]
        public void APopupShowsOnlyItsOwnModuleAndRunsOnlyItsOwnActions()
        {
            using var world = World.Returning(online: false);
            var ui = World.Resolve<CUIManager>();
            var popup = Object.FindObjectOfType<UIRoot>().Popup;
            var ran = new List<string>();

            // While the choice popup is shown, the OK button cannot be tapped, so no action runs.
            // Only the yes action then runs, and the popup hides afterwards.
            ui.ShowChoicePopup.Execute(new PopupData { choiceMessage = "Sure?", yesButtonAction = () => ran.Add("yes"), noButtonAction = () => ran.Add("no") });
            world.Run(1);
            Assert.Contains("choiceMessageText: Sure?", Game.Screen());
            Assert.False(Game.Tap("okButton")); // the OK button sits in the information module
            Assert.Empty(ran);
            world.Tap("yesButton");
            Assert.Equal(new[] { "yes" }, ran);
            Assert.Equal(VisbilityStates.Hidden, popup.State);

            // The information popup shows its message without the choice buttons, and OK runs only
            // its own action.
            ui.ShowInfoPopup.Execute(new PopupData { informationMessage = "Saved", okButtonAction = () => ran.Add("ok") });
            world.Run(1);
            var screen = Game.Screen();
            Assert.Contains("infomationText: Saved", screen);
            Assert.DoesNotContain("yesButton", screen);
            world.Tap("okButton");
            Assert.Equal(new[] { "yes", "ok" }, ran);

            // For each remaining type, exactly one of the five modules is active: its own.
            // ClosePopup between types makes each one start from a hidden popup.
            foreach (var (type, module) in new[] { (PopupType.Warning, "_warningModule"), (PopupType.Error, "_errorModule"), (PopupType.LoadingProcess, "_loadingModule") })
            {
                ui.ShowPopup.Execute(type);
                world.Run(1);
                Assert.Equal(new[] { module }, new[] { "_informationModule", "_choiceModule", "_warningModule", "_errorModule", "_loadingModule" }.Where(m => popup.Get<GameObject>(m).activeSelf));
                ui.ClosePopup.Execute();
                world.Run(1);
            }
        }
    }
}
