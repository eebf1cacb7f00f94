/*
 * Checks the end of a match and what follows it: each test builds a returning player's world at
 * the main menu and plays a shortened match, in which a scoring action decides the player's place.
 * It then checks the results screen, the saved data, the queued or sent statistics and the coins
 * paid. PlayMatch sets the round time before tapping play, because the match reads its config as
 * it starts. Win and Lose only change points on the match's players. ResultRows reads the result
 * elements off the screen, and Stat reads one statistic from the server's last payload. The later
 * tests follow the reward screen, the ad rewards, missions, the leaderboard and the single mode's
 * food thresholds.
 */
using System.Linq;
using AppodealAds.Unity.Api;
using Host;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class MatchEndTests
    {
        /// <summary>
        /// These are expression-bodied properties, so every read resolves again and nothing is
        /// cached on the class between tests.
        /// </summary>
        static CUserDataManager User => World.Resolve<CUserDataManager>();
        static CPlayFabManager PlayFab => World.Resolve<CPlayFabManager>();
        /// <summary>
        /// The match manager is resolved through App.IngameVisibleOnly rather than through World
        /// like the two properties above.
        /// </summary>
        static CMatchManager Match => App.IngameVisibleOnly.Resolve<CMatchManager>();

        /// <summary>A world whose player has seen the intro and the gameplay tips, at the main menu.</summary>
        static World AtMainMenu(bool online = true, GameModes mode = GameModes.Classic) =>
            World.Returning(d => d.selectedMode = (int)mode, online);

        /// <summary>Plays a match with a 2-second round (the config is read as the match starts); <paramref name="score"/>
        /// runs in the middle of it.</summary>
        static void PlayMatch(World world, System.Action score)
        {
            World.Resolve<CConfig>().Core.RoundTime = 2;
            world.Tap("playButton", 4);
            Assert.Equal(Menus.GameMain, World.Menu);
            score();
            // Six seconds covers the rest of the start countdown, the 2-second round and the end
            // countdown, so the match has ended when this returns.
            world.Run(6);
        }

        /// <summary>
        /// A thousand points puts the player first, because the bots can't gather anywhere near
        /// that in a 2-second round. Single throws unless exactly one player is the player's own.
        /// </summary>
        static void Win() => Match.AllPlayers.Single(p => p.IsSelf.Value).Points.Value = 1000;
        static void Lose()
        {
            // Every bot gets a thousand points while the player keeps its own, so of six players
            // the player places sixth.
            foreach (var bot in Match.AllPlayers.Where(p => !p.IsSelf.Value)) bot.Points.Value = 1000;
        }

        /// <summary>
        /// Each row reads "place name reward". Rows are sorted by parsing only the first token as a
        /// number, so a name with spaces still parses, and place 10 would sort after 9 rather than
        /// after 1.
        /// </summary>
        static string[] ResultRows() => Object.FindObjectsOfType<UIMatchEndedResultElement>()
            .Select(r => $"{r.Get<Text>("_placeText").text} {r.Get<Text>("_nameText").text} {r.Get<Text>("_rewardText").text}").OrderBy(r => int.Parse(r.Split(' ')[0])).ToArray();

        /// <summary>
        /// Find gives null when the profile has no statistic of that name, and ?. turns that into a
        /// null int? instead of throwing.
        /// </summary>
        static int? Stat(StatisticNameEnum name) => PlayFab.Payload.Value.PlayerProfile.Statistics.Find(s => s.Name == name.ToString())?.Value;

        [Fact]
        public void AWonMatchShowsTheRankedResultsRaisesTheDifficultyAndSavesTheMatch()
        {
            // The using disposes the world when the test ends, so the next test starts from a
            // fresh one.
            using var world = AtMainMenu();
            PlayMatch(world, Win);

            Assert.Equal(Menus.MatchEnded, World.Menu);
            var rows = ResultRows();
            // There are six rows: the player and the five bots of a match.
            Assert.Equal(6, rows.Length);
            // After Win the first row is place 1 with the name YOU and 300 coins, and the sixth
            // place pays 90.
            Assert.Equal("1 YOU 300", rows[0]);
            Assert.EndsWith(" 90", rows[5]); // Rewards by place
            Assert.Contains("getRewardButton", Game.Screen());
            // The slider belongs only to the single mode's results, so a classic match doesn't
            // show it.
            Assert.DoesNotContain("singleResultSlider", Game.Screen());

            var saved = SaveSystem.LoadUserData();
            // The win raises the difficulty to 1, where the lost match below saves -1.
            Assert.Equal(1, saved.difficultyLevel);
            Assert.True(saved.firstMatchPlayed && saved.showButtonsInMainMenu);
            Assert.Equal(1, SaveSystem.LoadMatchCount());
            Assert.Equal(Scenes.Party, SaveSystem.LoadLastMatchesData().Single().Map);
            // Until the reward is collected, the statistics are only queued. ToDictionary would
            // throw if any statistic were queued twice.
            var queued = PlayFab.Statistics.StatisticsForUpdate.ToDictionary(s => s.StatisticName, s => s.Value);
            Assert.Equal(1, queued["Total_MatchesWins"]);
            // The mass statistic sent for the match is the player's points from the match's own
            // results.
            Assert.Equal(Match.SelfMatchResults.Value.Points, queued["PerMatch_Mass"]);
        }

        [Fact]
        public void ALostMatchLowersTheDifficultyAndALowPlaceIsOfferedAFixedAdReward()
        {
            using var world = AtMainMenu();
            PlayMatch(world, Lose);

            Assert.Equal(Menus.MatchEnded, World.Menu);
            Assert.Equal("6 YOU 90", ResultRows().Last());
            Assert.Equal(-1, SaveSystem.LoadUserData().difficultyLevel);
            // A loss queues statistics, but no win among them.
            Assert.DoesNotContain(PlayFab.Statistics.StatisticsForUpdate, s => s.StatisticName == "Total_MatchesWins");

            world.Tap("getRewardButton"); // below second place the ad offers a fixed reward instead of the triple
            // The fixed reward is 180 whatever the low place, where a triple of sixth place's 90
            // would be 270.
            Assert.Contains("fixedRewardText: 180", Game.Screen());
        }

        [Fact]
        public void CollectingPaysTheRewardThroughTheServerSendsTheStatisticsAndLoadsTheMenu()
        {
            using var world = AtMainMenu();
            PlayMatch(world, Win);
            world.Tap("getRewardButton");
            Assert.Equal(Menus.GetReward, World.Menu);
            Assert.Contains("rewardText: 300", Game.Screen());
            world.Run(2);

            // The points are read now, before the collect tap loads the menu scene.
            var points = Match.SelfMatchResults.Value.Points;
            world.Tap("collectButton", 3);
            Assert.Equal("Menu", Engine.ActiveSceneName);
            Assert.Equal(Menus.Store, World.Menu); // the menu offers a skin the coins now buy
            Assert.Equal(400, User.SoftCurrency.Value); // 100 + first place's 300, paid by the server's getMatchReward
            Assert.Equal(400, SaveSystem.LoadUserData().softCurrency);
            // Collecting shows an interstitial ad on the way to the menu.
            Assert.Contains(Appodeal.Shown, s => s.adType == Appodeal.INTERSTITIAL);
            Assert.Equal(points, Stat(StatisticNameEnum.Daily_Points));
            Assert.Equal(1, Stat(StatisticNameEnum.Total_MatchesWins));
            // After being sent, the statistics are cleared from the queue.
            Assert.Empty(PlayFab.Statistics.StatisticsForUpdate);
        }

        [Fact]
        public void TheAdButtonPlaysARewardedVideoAndTriplesTheReward()
        {
            using var world = AtMainMenu();
            PlayMatch(world, Win);
            world.Tap("getRewardButton", 3);

            world.Tap("getTripleRewardButton", 3);
            Assert.Contains(Appodeal.Shown, s => s.adType == Appodeal.REWARDED_VIDEO);
            Assert.Equal(1000, User.SoftCurrency.Value); // 100 + 3 x 300
            Assert.NotEqual(Menus.GetReward, World.Menu); // the menu loaded (and may offer a skin the coins now buy)
            Assert.Equal("Menu", Engine.ActiveSceneName);
        }

        [Fact]
        public void LeavingAMatchFromTheSettingsLoadsTheMenuWithoutResults()
        {
            using var world = AtMainMenu();
            // With a 30-second round the match is still running when the player leaves it.
            World.Resolve<CConfig>().Core.RoundTime = 30;
            world.Tap("playButton", 5);
            world.Tap("settingsButton");
            world.Tap("exitGameButton");
            world.Tap("yesButton", 2);

            Assert.Equal(Menus.MainMenu, World.Menu);
            Assert.Equal("Menu", Engine.ActiveSceneName);
            // Leaving counts no match, but the difficulty below still drops to -1, as after a lost
            // match.
            Assert.Equal(0, SaveSystem.LoadMatchCount());
            Assert.Equal(-1, SaveSystem.LoadUserData().difficultyLevel);
            world.Run(30); // the stopped clock ends nothing
            Assert.Equal(Menus.MainMenu, World.Menu);
        }

        [Fact]
        public void AMatchStatisticCompletesAMissionWhichUnlocksItsRewardItem()
        {
            using var world = AtMainMenu();
            // Seeds two played matches on the statistic and sends them. Run(1) gives the update
            // time to answer before the mission progress is read.
            PlayFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesPlayed, 2); // two matches before
            PlayFab.Statistics.UpdateStatistics.Execute(0);
            world.Run(1);
            // A static local function that reads the missions again on each call, so each assert
            // sees the latest progress.
            static Mission Mission() => PlayFab.Missions.MissionsProgress.Value.Single(m => m.Id == "play_3_matches");
            Assert.Equal("2/3", Mission().StringifyProgress);

            // A lost match still counts as played, which makes it the third of three.
            PlayMatch(world, Lose);
            world.Tap("getRewardButton", 3);
            world.Tap("collectButton", 3);

            Assert.True(Mission().IsCompleted);
            var skin = new SkinItem();
            // The skin is built from the catalog item whose id is the mission's reward id. Opened
            // means the completed mission has unlocked it.
            skin.Init(PlayFab.Store.CatalogItems.Value.Single(i => i.ItemId == Mission().RewardId));
            Assert.Equal(ItemStoreState.Opened, skin.State);
        }

        /// <summary>
        /// Reads the rows under one of the leaderboard's content transforms. A row whose name text
        /// is disabled marks a gap and reads as "...", and every other row reads "position name".
        /// </summary>
        static string[] BoardRows(string content) => Object.FindObjectOfType<UILeaderboardMenu>().Get<Transform>(content)
            .GetComponentsInChildren<UILeaderboardElement>().Select(e => e.Get<Text>("_nameText").enabled ? $"{e.EntryPosition} {e.Get<Text>("_nameText").text}" : "...").ToArray();

        [Fact]
        public void ANewMissionSetOfTheSavedSizeIsSavedAfreshInsteadOfMatchedToTheOldIds()
        {
            using var world = AtMainMenu();
            var count = PlayFab.Missions.MissionsProgress.Value.Count;
            // Saves as many missions as the current set has, but with ids that match none of them.
            // A set of the same size must not be matched to these by position.
            SaveSystem.SaveMissionsData(Enumerable.Range(0, count).Select(i => new MissionLocalData { MissionId = "old_" + i }).ToList());
            // Three played matches are enough to complete play_3_matches.
            PlayFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesPlayed, 3);
            PlayFab.Statistics.UpdateStatistics.Execute(0);
            world.Run(1);

            StatsManager.CheckMissions();
            world.Run(1);
            // The saved data holds the new id as completed. Had the old ids been kept, Single
            // would find no match and throw.
            Assert.True(SaveSystem.LoadMissionsData().Single(m => m.MissionId == "play_3_matches").IsCompleted);
        }

        [Fact]
        public void TheLeaderboardShowsEachPeriodsTopListAndTheBoardAroundAPlayerOutsideIt()
        {
            using var world = AtMainMenu();
            // Sends 700 points, as one match would.
            PlayFab.Statistics.UpdateStatistics.Execute(700); // a match's points
            world.Run(1);
            // Capping the top list at three rows puts the player, fifth on the daily board,
            // outside it.
            Object.FindObjectOfType<LeaderboardController>().Set("_maxResultsCount", 3);

            world.Tap("leaderboardButton", 2);
            Assert.Equal(new[] { "1 Marta", "2 BunMaster", "3 Pickle Rick" }, BoardRows("_content"));
            // The around-player board opens with a gap marker, then the player from the place
            // above and the player at fifth.
            Assert.Equal(new[] { "...", "4 Nacho", "5 YOU" }, BoardRows("_aroundPlayerContent"));

            world.Tap("weeklyToggle", 2);
            Assert.Equal(new[] { "1 BunMaster", "2 Marta", "3 Pickle Rick" }, BoardRows("_content"));
            // The weekly board orders the same names differently and places the player seventh.
            Assert.Equal(new[] { "...", "6 Glazed", "7 YOU" }, BoardRows("_aroundPlayerContent"));
            world.Tap("monthlyToggle", 2);
            Assert.Equal("1 BunMaster", BoardRows("_content")[0]);
        }

        [Fact]
        public void TheStatisticControllerStillSendsThePointsAfterItIsDisabledAndEnabledAgain()
        {
            using var world = AtMainMenu();
            var controller = Object.FindObjectOfType<StatisticController>();
            // The controller is turned off and on again before any points are sent. The next
            // points must still reach the server's daily statistic.
            controller.enabled = false;
            controller.enabled = true;
            world.Run(1);
            PlayFab.Statistics.UpdateStatistics.Execute(700);
            world.Run(1);
            Assert.Equal(700, Stat(StatisticNameEnum.Daily_Points));
        }

        [Fact]
        public void OnlineButNotLoggedInTheLeaderboardShowsTheNoConnectionTextAndLocksItsToggles()
        {
            // The world starts offline, so no login happens at boot. Going online afterwards
            // leaves the leaderboard's own check to start the login.
            using var world = AtMainMenu(online: false);
            Engine.Online = true;
            world.Tap("leaderboardButton", 5); // its connection check brings the login, which answers only later
            Assert.Contains("STR_NO_INTERNET_CONNECTION", Game.Screen());
            // Game.Tap gives false because the locked toggle can't be tapped.
            Assert.False(Game.Tap("weeklyToggle"));
        }

        [Fact]
        public void TheSingleModeShowsTheEatenFoodOnTheSliderAndPaysTheReachedThreshold()
        {
            using var world = AtMainMenu(mode: GameModes.Single);
            // The player eats three fifths of all the food. The multiplication comes before the
            // integer division, so 101 foods give 303 / 5 = 60, which is 59.4 %. That is why the
            // pattern below also accepts 59.
            PlayMatch(world, () => Match.AllPlayers.Single(p => p.IsSelf.Value).FoodEaten.Value = Match.AllFoods.Count * 3 / 5);

            Assert.Equal(Menus.MatchEnded, World.Menu);
            var screen = Game.Screen();
            Assert.Matches(@"singleResultText: (59|6\d)%", screen);
            Assert.DoesNotContain("placeText", screen);
            // The slider's value lands between 0.5 and 0.75 for about 60 % eaten.
            Assert.InRange(Object.FindObjectOfType<UIMatchEnded>().Get<Slider>("_singleResultSlider").value, 0.5f, 0.75f);
            world.Tap("getRewardButton", 3);
            Assert.Contains("rewardText: 150", Game.Screen()); // the 50 % threshold's

            world.Tap("collectButton", 3);
            // The player ends with 100 + 150 coins.
            Assert.Equal(250, User.SoftCurrency.Value);
        }

        [Fact]
        public void ASecondSingleMatchBelowEveryThresholdShowsOnlyItsOwnMarkersAndTheFirstRewardAsPaid()
        {
            using var world = AtMainMenu(mode: GameModes.Single);
            PlayMatch(world, () => Match.AllPlayers.Single(p => p.IsSelf.Value).FoodEaten.Value = Match.AllFoods.Count * 3 / 5);
            world.Tap("getRewardButton", 3);
            world.Tap("collectButton", 3);
            if (World.Menu != Menus.MainMenu) world.Back(); // the menu may offer a skin the coins now buy

            // With the first threshold at 10 %, a match where nothing is eaten reaches none of the
            // thresholds.
            World.Resolve<CConfig>().Core.SingleRewards[0].targetInPercent = 10; // nothing eaten reaches no threshold
            PlayMatch(world, () => { });
            Assert.Equal(3, Object.FindObjectsOfType<UISingleGMRewardElement>().Length); // the second screen's markers only (the first reward has none)
            world.Tap("getRewardButton", 3);
            // The trailing newline keeps "rewardText: 150" from matching as well.
            Assert.Contains("rewardText: 15\n", Game.Screen()); // the first reward's, not the 50 % threshold's
            world.Tap("collectButton", 3);
            // 250 from the first match plus the first reward's 15 gives 265.
            Assert.Equal(265, User.SoftCurrency.Value);
        }

        [Fact]
        public void OfflineTheRewardIsPaidLocallyAndTheStatisticsWait()
        {
            using var world = AtMainMenu(online: false);
            PlayMatch(world, Win);
            world.Tap("getRewardButton", 3);
            world.Tap("collectButton", 3);

            Assert.Equal(Menus.MainMenu, World.Menu);
            // Offline, the saved coins show only the payment made on the device.
            Assert.Equal(300, SaveSystem.LoadUserData().softCurrency);
            // The played-match statistic waits in the queue until it can be sent.
            Assert.Contains(PlayFab.Statistics.StatisticsForUpdate, s => s.StatisticName == "Total_MatchesPlayed" && s.Value == 1);
        }

        [Fact]
        public void CollectPaysTheRewardAndTheAdTriplesItForPlacesOneAndTwoAndSingleAndPaysTheFixedRewardBelow()
        {
            using var world = AtMainMenu();
            // Each tuple is mode, place, reward, food percent, the collect payment and the ad
            // payment. Place 2's 240 triples to 720, places 3 and 6 get the fixed 180 from the ad,
            // and a single match at 60 % pays the 50 % threshold's 150, which the ad triples to
            // 450.
            foreach (var (mode, place, reward, percent, collect, ad) in new[] { (GameModes.Classic, 2, 240, 0f, 240, 720),
                (GameModes.Classic, 3, 180, 0f, 180, 180), (GameModes.Classic, 6, 90, 0f, 90, 180), (GameModes.Single, 1, 0, 60f, 150, 450) })
            {
                User.SelectMode.Execute(mode);
                // The last match's result is set directly, so no match has to be played.
                World.Resolve<CPlayerManager>().SetLastMatchResult.Execute(new PlayerMatchResult { Place = place, Reward = reward, FoodEatenPercentage = percent });
                // Each pay command is paired with the amount it should add.
                foreach (var (pay, amount) in new[] { (User.GetBattleReward, collect), (User.GetAdIncreasedBattleReward, ad) })
                {
                    var before = User.SoftCurrency.Value;
                    pay.Execute();
                    Assert.Equal(before + amount, User.SoftCurrency.Value); // paid by the client
                    // Two seconds let the server's getMatchReward answer. The assert after it
                    // shows the server adds nothing more on top.
                    world.Run(2);
                    Assert.Equal(before + amount, User.SoftCurrency.Value); // and by the server's getMatchReward
                }
            }
        }

        [Fact]
        public void TheDailyRewardsAdTriplesItOnTheSameScreen()
        {
            // The world doesn't boot, so the save data below is written before the game first
            // reads it.
            using var world = new World(boot: false);
            // These flags skip the intro comics and the daily reward notice, and the menu buttons
            // are shown.
            SaveSystem.SaveUserData(new UserData { comicsViewed = true, informedAboutDailyReward = true, showButtonsInMainMenu = true });
            Game.Boot();
            world.Run(5);
            world.Tap("collectButton", 3); // the first check-in's reward
            Assert.Equal(Menus.GetReward, World.Menu);

            world.Tap("getTripleRewardButton", 3);
            Assert.Equal(250, User.SoftCurrency.Value); // 100 + 3 x 50
            Assert.Equal(Menus.MainMenu, World.Menu);
        }

        [Fact]
        public void TheLeaderboardShowsNoBoardAroundAPlayerInTheTopListOrWithoutPointsAndNothingOffline()
        {
            using var world = AtMainMenu();
            world.Tap("leaderboardButton", 2);
            // The top list still holds the player, so the around-player board stays empty.
            Assert.Contains("7 YOU", BoardRows("_content")); // the first login's zero scores below the seed's six players
            Assert.Empty(BoardRows("_aroundPlayerContent"));
            world.Back();

            // With the list capped at three, the player without points falls outside it, but still
            // no around-player board appears.
            Object.FindObjectOfType<LeaderboardController>().Set("_maxResultsCount", 3);
            world.Tap("leaderboardButton", 2);
            Assert.Equal(3, BoardRows("_content").Length);
            Assert.Empty(BoardRows("_aroundPlayerContent"));
            world.Back();

            // Offline, the leaderboard shows no rows, only the no-connection text.
            Engine.Online = false;
            world.Tap("leaderboardButton", 5);
            Assert.Empty(BoardRows("_content"));
            Assert.Contains("STR_NO_INTERNET_CONNECTION", Game.Screen());
        }
    }
}

