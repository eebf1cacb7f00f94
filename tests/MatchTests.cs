/*
 * Plays matches in the test world and checks the match itself. It covers loading the map and
 * spawning the player and the bots, the HUD and its subscriptions, the clock's states, the stick
 * and the dash, the tutorial gate, bot spawning by difficulty scheme or by type, the bot AI's
 * states, and occlusion and culling. Bot behaviour is read from private fields: State and
 * Difficulty pull them off a bot's AI, and Gap reads a DistanceSq property by name from a food
 * target. BotTypes rewrites the bots config, which must happen before play is tapped, so only the
 * given types spawn, almost at once. Hunter builds one such type.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using UniRx;
using UnityEngine;
using Xunit;
using static Tests.Arena;
using Object = UnityEngine.Object;

namespace Tests
{
    public class MatchTests
    {
        static CConfig Config => World.Resolve<CConfig>();
        /// <summary>
        /// Reads the AI's private _state field and turns it into its name, so tests compare against
        /// names such as "Escape" or "Pursuit".
        /// </summary>
        static string State(PlayerInfoComponent bot) => bot.BotAI.Value.Get<object>("_state").ToString();
        /// <summary>
        /// Gives the difficulty of the type data the bot's AI was given.
        /// </summary>
        static BotDifficulty Difficulty(PlayerInfoComponent bot) => bot.BotAI.Value.Get<BotTypeData>("_typeData").Difficulty;
        /// <summary>
        /// Drops the height, so distances are measured on the floor plane.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
        /// <summary>The distance of a bot's food target when the bot chose it.</summary>
        static float Gap(object target) => Mathf.Sqrt((float)target.GetType().GetProperty("DistanceSq").GetValue(target));

        /// <summary>A world at the main menu, its player informed about the gameplay (no tutorial) unless told otherwise.</summary>
        static World AtMainMenu(bool informed = true, int difficulty = 0) =>
            World.Returning(d => { d.informedAboutGameplay = informed; d.difficultyLevel = difficulty; });

        /// <summary>
        /// Presses the key, then runs the world so the press takes effect.
        /// </summary>
        static void Key(World world, KeyCode key, float seconds = 1)
        {
            Input.PressKey(key);
            world.Run(seconds);
        }

        /// <summary>Plays with bots of the given types only, which start moving as soon as the game runs.</summary>
        static void BotTypes(params BotTypeData[] types)
        {
            var bots = Config.Core.Bots;
            // With spawning by the user's skill turned off, the configured types decide the bots.
            bots.SpawnAccordingToUserSkill = false;
            bots.Types = types.ToList();
            // The total is the sum of the types' counts, so exactly the given bots spawn.
            bots.TotalCount = types.Sum(t => t.BotsCount);
            // A 0.1-second start delay lets the bots move almost as soon as the game runs.
            bots.MinStartDelay = bots.MaxStartDelay = 0.1f;
        }

        /// <summary>
        /// One bot at normal speed, with a view radius of 15 and pursuits capped at 1 second. Only
        /// its rule for leaving food for the player changes between tests.
        /// </summary>
        static BotTypeData Hunter(BotFoodRetargetTypes retarget) => new BotTypeData
        {
            BotsCount = 1, MoveSpeedCoeff = 1, InvisMoveSpeedCoeff = 1, ViewZoneRadius = 15, ViewZoneIncreasePeriod = 5,
            PursuitMaxTime = 1, FoodToPlayerRetarget = retarget,
        };

        [Fact]
        public void PlayLoadsTheMapSpawnsThePlayerAndTheBotsOfTheDifficultySchemeAndShowsTheHud()
        {
            // At difficulty 2, the five bots follow the scheme of one medium bot and four hard
            // ones.
            using var world = AtMainMenu(difficulty: 2);
            world.Tap("playButton", 3);

            Assert.Equal(Menus.GameMain, World.Menu);
            Assert.Equal(MatchState.StartCountdown, Match.State.Value);
            Assert.Equal("Party", Engine.ActiveSceneName);
            var map = World.Resolve<CMapManager>();
            Assert.Equal(new Vector3(40, 0, 30), map.MapMaxBorder.Value); // the map's centre (10, 0, 0) and the configured 60 x 60
            Assert.Equal(new Vector3(-20, 0, -30), map.MapMinBorder.Value);
            Assert.Equal((9, 2, 1, 2), (map.AllTiles.Count, map.AllCarts.Count, map.AllFridges.Count, map.AllCollidableMeshes.Count)); // the fridge is a cart too

            // A match has six players: the player and five bots.
            Assert.Equal(6, Match.AllPlayers.Count);
            Assert.All(Match.AllPlayers, p => Assert.Same(map.Data.Value.GetPlayersParent(), p.transform.parent));
            Assert.True(Self.IsSelf.Value && Self.Move.Value is PlayerMoveComponent);
            Assert.Equal(new[] { BotDifficulty.Medium, BotDifficulty.Hard, BotDifficulty.Hard, BotDifficulty.Hard, BotDifficulty.Hard }, Bots.Select(Difficulty));
            // No two bots share a name.
            Assert.Equal(5, Bots.Select(b => b.Name.Value).Distinct().Count());

            var camera = Object.FindObjectOfType<GameCamera>().transform.position;
            // The camera sits right over the player on x, to three decimals.
            Assert.Equal(Self.transform.position.x, camera.x, 3);
            Assert.True(camera.y > 5 && camera.z < Self.transform.position.z - 5); // above and behind the player
            var screen = Game.Screen();
            Assert.Matches("startCountdownText: [123]", screen);
            Assert.All(Bots, b => Assert.Contains("nameText: " + b.Name.Value, screen));
            Assert.DoesNotContain("timeText", screen); // the top panel waits for the game
        }

        [Fact]
        public void TheSettingsOpenedInTheCountdownAndInTheGameAddNoHudSubscriptionsAndTheDebuffIconsStillFollow()
        {
            // The single mode is used here, and its HUD also shows the debuff icons.
            using var world = World.Returning(d => d.selectedMode = (int)GameModes.Single);
            world.Tap("playButton", 3);
            var hud = Object.FindObjectOfType<UIGameMain>();
            int Subscriptions(string set) => hud.Get<CompositeDisposable>(set).Count;
            // The baseline count taken before any settings visits.
            var lifetime = Subscriptions("_lifetimeDisposables");
            foreach (var state in new[] { MatchState.StartCountdown, MatchState.Game })
            {
                // The first pass stays in the countdown. The second runs four seconds so the game
                // is running when the settings open.
                world.Run(state == MatchState.Game ? 4 : 0);
                Assert.Equal(state, Match.State.Value);
                world.Tap("settingsButton");
                world.Back();
            }
            // Opening the settings twice added no lifetime subscriptions.
            Assert.Equal(lifetime, Subscriptions("_lifetimeDisposables"));
            Assert.Equal(4, Subscriptions("_debuffDisposables")); // poison, boost, fire and fog, once

            Self.PoisonedTimestamp.Value = Time.timeSinceLevelLoad; // poisoned for its effect time
            world.Run(.5f);
            // One icon shows while the poison lasts and is gone once its time is over.
            Assert.Single(Object.FindObjectsOfType<SyvaNix.WelraTro.UI.UIDebuff>());
            world.Run(5);
            Assert.Empty(Object.FindObjectsOfType<SyvaNix.WelraTro.UI.UIDebuff>());
        }

        [Fact]
        public void ADebuffIconReusedRightAfterABoostKeepsItsOwnColour()
        {
            using var world = Start();
            SpeedBoostSystem.SetBoosted(Self);
            world.Run(.2f);
            Self.SpeedBoostedTimestamp.Value -= 100; // the boost ends, its icon goes back to the pool
            world.Run(.1f);
            // The poison comes right after the boost ends, so its icon can be the one the boost
            // just gave back.
            Self.PoisonedTimestamp.Value = Time.timeSinceLevelLoad;
            world.Run(1.5f);

            var icon = Object.FindObjectsOfType<SyvaNix.WelraTro.UI.UIDebuff>().Single();
            Assert.Equal(SyvaNix.WelraTro.UI.DebuffEnum.Poison, icon.DebuffType);
            // The reused icon takes the poison's colour rather than keeping the boost's.
            Assert.Equal(icon.Get<Color>("_poisonColor"), icon.Get<UnityEngine.UI.Image>("_debuffImage").color);
        }

        [Fact]
        public void AGlowDisabledNearlyFadedPulsesToFullAlphaOnceEnabledAgain()
        {
            using var world = new World(boot: false);
            var image = new GameObject("glow").AddComponent<UnityEngine.UI.Image>();
            image.gameObject.AddComponent<SyvaNix.WelraTro.UI.UIGlowFromAlpha>();
            // After 0.9 seconds the glow's alpha is close to faded. Turning the object off and on
            // again restarts the component from there.
            world.Run(.9f);
            image.gameObject.SetActive(false);
            image.gameObject.SetActive(true);
            var top = 0f;
            // Twenty samples, 0.1 seconds apart, because the run happens after each sample. The
            // highest alpha must reach 1 within two decimals.
            for (var i = 0; i < 20; i++, world.Run(.1f)) top = Mathf.Max(top, image.color.a);
            Assert.Equal(1f, top, 2);
        }

        [Fact]
        public void AFirstMatchOpensWithTheTutorialWhoseSkipStartsTheClockButAWinOrThreeMatchesSkipIt()
        {
            using (var world = AtMainMenu(informed: false))
            {
                world.Tap("playButton", 4);
                Assert.Equal(Menus.FAQ, World.Menu);
                // Three seconds on the tutorial leave the match in None, so the clock hasn't
                // started.
                world.Run(3);
                Assert.Equal(MatchState.None, Match.State.Value);
                world.Tap("skipButton");
                Assert.Equal(Menus.GameMain, World.Menu);
                Assert.Equal(MatchState.StartCountdown, Match.State.Value);
                // Skipping starts the countdown but doesn't mark the player as informed.
                Assert.False(SaveSystem.LoadUserData().informedAboutGameplay);
            }
            using (var world = AtMainMenu(informed: false))
            {
                var stats = World.Resolve<CPlayFabManager>().Statistics;
                // Three matches already played are enough to skip the tutorial, and the player is
                // then saved as informed.
                stats.UpdateStatValue(StatisticNameEnum.Total_MatchesPlayed, 3);
                stats.UpdateStatistics.Execute(0);
                world.Run(1);
                world.Tap("playButton", 4);
                Assert.Equal(Menus.GameMain, World.Menu);
                Assert.Equal(MatchState.StartCountdown, Match.State.Value);
                Assert.True(SaveSystem.LoadUserData().informedAboutGameplay);
            }
        }

        [Fact]
        public void TheStickMovesThePlayerOnlyOnceTheGameRunsTheCameraFollowsAndEDashes()
        {
            using var world = AtMainMenu();
            world.Tap("playButton", 3);
            // The stick points east during the countdown, and the player must not move until the
            // game runs.
            Game.Joystick(1, 0);
            var start = Self.transform.position;
            world.Run(1.5f);
            Assert.Equal(MatchState.StartCountdown, Match.State.Value);
            Assert.Equal(start, Self.transform.position);

            world.Run(2); // the game runs, the player turns east
            Assert.Equal(MatchState.Game, Match.State.Value);
            var at = Self.transform.position;
            world.Run(0.5f);
            var step = Self.transform.position - at;
            Assert.InRange(Vector3.Distance(new Vector3(6, 0, 0), Self.Rigidbody.Value.velocity), 0, 0.05f); // BaseMoveSpeed, east
            Assert.InRange(step.x, 1f, 3.1f); // less where it pushes food aside
            Assert.InRange(step.z, -0.3f, 0.3f);
            // The camera keeps following the player on x.
            Assert.Equal(Self.transform.position.x, Object.FindObjectOfType<GameCamera>().transform.position.x, 3);

            // Releasing the stick lets the player settle before the dash is measured.
            Game.Joystick(0, 0);
            world.Run(0.2f);
            at = Self.transform.position;
            Key(world, KeyCode.E, 0.5f);
            step = Self.transform.position - at;
            Assert.InRange(step.x, 0.2f, 0.5f); // DashForce 300 for one physics step
            Assert.InRange(step.z, -0.1f, 0.1f);
        }

        [Fact]
        public void TheClockCountsThePreparationThenTheRoundThenTheEndAndTheMatchEnds()
        {
            using var world = AtMainMenu();
            Config.Core.PrepareTime = 2;
            Config.Core.RoundTime = 2;
            // 2 + 2 + 1 seconds of clock. The 16 half-second samples below cover 8 seconds, enough
            // for the match to end.
            Config.Core.EndCountdownTime = 1;
            world.Tap("playButton", 1);
            var states = new List<MatchState>();
            // Subscribing records the current None first, then every change, which ends with None
            // again after the end countdown.
            Match.State.Subscribe(states.Add);
            var screens = new List<string>();
            for (var i = 0; i < 16; i++)
            {
                world.Run(0.5f);
                screens.Add(Game.Screen());
            }

            Assert.Equal(new[] { MatchState.None, MatchState.StartCountdown, MatchState.Game, MatchState.EndCountdown, MatchState.None }, states);
            Assert.Equal(Menus.MatchEnded, World.Menu);
            Assert.Contains(screens, s => s.Contains("startCountdownText: 1"));
            Assert.Contains(screens, s => s.Contains("timeText: 00 : 02"));
            Assert.Contains(screens, s => s.Contains("endCountdownText: 1"));
            Assert.Contains(screens, s => s.Contains("endCountdownText: Лист1/STR_TIME_IS_OVER"));
        }

        [Fact]
        public void BotsWaitForTheGameThenWalkToTheNearestFoodAndEatIt()
        {
            using var world = AtMainMenu();
            world.Tap("playButton", 3);
            var bots = Bots;
            var spawned = bots.Select(b => b.transform.position).ToList();
            world.Run(2);
            Assert.Equal(MatchState.StartCountdown, Match.State.Value);
            // During the countdown the bots stay within half a unit of where they spawned.
            Assert.All(bots, b => Assert.InRange((b.transform.position - spawned[bots.IndexOf(b)]).magnitude, 0, 0.5f)); // at most pushed

            world.Run(3.5f); // the game runs and the bots' start delays (0.5 to 2 s) are over
            // First throws if no bot is on its way to food by now.
            var bot = bots.First(b => State(b) == "MoveToFood");
            var food = bot.BotAI.Value.Get<object>("_actualFoodTarget").Get<FoodInfoComponent>("Food");
            var gap = Vector3.Distance(Flat(bot.transform.position), Flat(food.transform.position));
            world.Run(0.2f);
            // Within 0.2 seconds the food is either eaten or at least half a unit closer.
            Assert.True(!food.IsAlive.Value || Vector3.Distance(Flat(bot.transform.position), Flat(food.transform.position)) < gap - 0.5f);
            world.Run(2);
            Assert.True(bot.FoodEaten.Value > 0);
        }

        [Fact]
        public void BotsComeByTypeWhenNotByTheUsersSkillAndEachMatchNamesThemFromAllTheNames()
        {
            using var world = AtMainMenu();
            Config.Core.Bots.SpawnAccordingToUserSkill = false;
            // 27 easy bots plus the configured 2 medium and 1 hard make the total of 30.
            Config.Core.Bots.Types[0].BotsCount = 27; // with 2 medium and 1 hard ones, as many as there are first names
            Config.Core.Bots.TotalCount = 30;
            // The names are checked in two matches, so the second match also draws 30 distinct
            // names.
            for (var match = 0; match < 2; match++)
            {
                world.Tap("playButton", 4);
                Assert.Equal(Menus.GameMain, World.Menu);
                Assert.Equal(Enumerable.Repeat(BotDifficulty.Easy, 27).Concat(new[] { BotDifficulty.Medium, BotDifficulty.Medium, BotDifficulty.Hard }), Bots.Select(Difficulty));
                Assert.Equal(30, Bots.Select(b => b.Name.Value).Distinct().Count());
                world.Tap("settingsButton");
                world.Tap("exitGameButton");
                world.Tap("yesButton", 4);
                Assert.Equal(Menus.MainMenu, World.Menu);
            }
        }

        [Fact]
        public void TheDifficultySchemeGoesFromAllEasyToMostlyHardOverTheLevelsMinus2To2()
        {
            using var world = new World();
            world.Run(2);
            Config.Core.Bots.TotalCount = 4;
            // Each difficulty becomes the first letter of its name, so four bots read as E, M and
            // H.
            string Scheme(int level) => string.Concat(BotsHelper.GetSchemeByLevel(level).Select(d => d.ToString()[0]));
            // Levels outside -2 to 2 give the scheme of the nearest end: -9 gives the same as -2,
            // and 9 the same as 2.
            Assert.Equal(new[] { "EEEE", "EEEE", "EEMM", "EMMH", "MMHH", "MHHH", "MHHH" }, new[] { -9, -2, -1, 0, 1, 2, 9 }.Select(Scheme));
        }

        [Fact]
        public void ABotFleesABiggerPlayerAndHuntsASmallerOneOnlyAboveThePeaceLevel()
        {
            using var world = AtMainMenu();
            BotTypes(Hunter(BotFoodRetargetTypes.Always));
            // A bot at level 1 doesn't hunt while the peace level is 1.
            Config.Core.Bots.PeaceLevel = 1;
            world.Tap("playButton", 4);
            world.Run(3.5f);
            var bot = Bots.Single();
            // Puts the player 3 units east of the bot, well inside its view radius of 15.
            void Near() => Self.transform.position = bot.transform.position + new Vector3(3, 0, 0);

            Self.Points.Value = 10; // level 1
            Near();
            // The bigger player makes the bot flee.
            Until(world, () => State(bot) == "Escape", 0.5f);

            Self.Points.Value = 0;
            bot.Points.Value = 10; // level 1, the peace level
            // Waits until both levels have changed before checking that the bot won't hunt.
            Until(world, () => bot.Level.Value == 1 && Self.Level.Value == 0, 0.5f);
            // Across 15 frames, with the player put back beside the bot each frame, the bot never
            // starts a pursuit.
            for (var i = 0; i < 15; i++)
            {
                Near();
                world.Run(Engine.FrameTime);
                Assert.NotEqual("Pursuit", State(bot));
            }
            Config.Core.Bots.PeaceLevel = 0;
            // With the peace level at 0, the same bot now hunts the smaller player.
            Until(world, () => State(bot) == "Pursuit", 1);
        }

        [Fact]
        public void ABotGoingForFoodFleesABiggerPlayerThatComesWithPrey()
        {
            using var world = AtMainMenu();
            var hunter = Hunter(BotFoodRetargetTypes.Always);
            hunter.BotsCount = 2;
            // Two hunters that can also pursue bots, so each of them is prey for the bigger other.
            hunter.CanPursueNonPlayers = true;
            BotTypes(hunter);
            world.Tap("playButton", 4);
            world.Run(3.5f);
            var (bot, prey) = (Bots[0], Bots[1]);
            bot.Points.Value = 10; // level 1: the other bot at level 0 is prey
            Self.Points.Value = 25; // level 2: a threat
            Self.transform.position = prey.transform.position = new Vector3(10, 0, -40); // out of sight
            // Waits until the bot goes for food and the player's level has risen to 2.
            Until(world, () => State(bot) == "MoveToFood" && Self.Level.Value == 2);
            prey.transform.position = bot.transform.position + new Vector3(0, 0, 4);
            Self.transform.position = bot.transform.position + new Vector3(4, 0, 0);
            world.Run(0.2f);
            // With prey 4 units north and the bigger player 4 units east, the bot flees rather
            // than hunting.
            Assert.Equal("Escape", State(bot));
        }

        [Fact]
        public void ABotsAttractionChecksStopWhenItIsTurnedOffOrTheBotIsDisabled()
        {
            using var world = AtMainMenu();
            BotTypes(Hunter(BotFoodRetargetTypes.Always), Hunter(BotFoodRetargetTypes.Always));
            world.Tap("playButton", 4);
            world.Run(3.5f);
            Self.transform.position = new Vector3(10, 0, -40); // out of sight, past the attraction radius
            var (a, b) = (Bots[0].BotAI.Value, Bots[1].BotAI.Value);
            a.SetAttractedByPlayer(true);
            b.SetAttractedByPlayer(true);
            // b is turned on twice, so a repeated call is covered as well.
            b.SetAttractedByPlayer(true);
            world.Run(0.5f); // the distances to the player are measured; the first check comes at 2 s
            a.SetAttractedByPlayer(false);
            // a turns its attraction off and b's component is disabled. Neither may head for the
            // player once the 2-second check is due.
            b.enabled = false;
            world.Run(2);
            Assert.NotEqual("MoveToPlayersArea", State(Bots[0]));
            Assert.NotEqual("MoveToPlayersArea", State(Bots[1]));
        }

        [Fact]
        public void AnAlwaysBotLeavesItsFoodForFartherPreyAndAnIfPlayerCloserBotFinishesItsFoodFirst()
        {
            using var world = AtMainMenu();
            // One bot finishes its food unless the player is closer, and the other always leaves
            // its food for prey.
            BotTypes(Hunter(BotFoodRetargetTypes.IfPlayerCloser), Hunter(BotFoodRetargetTypes.Always));
            world.Tap("playButton", 4);
            world.Run(3.5f);
            Self.transform.position = new Vector3(10, 0, -40); // out of sight, on the floor south of the playing area
            // Both bots at level 1 make the player at level 0 prey.
            foreach (var b in Bots) b.Points.Value = 10; // level 1: the player at level 0 is prey
            var away = Self.transform.position;

            foreach (var bot in Bots)
            {
                // Once the bot goes for a food item at least 2 units away, the player shows up a unit farther away than that.
                var target = bot.BotAI.Value.Get<object>("_actualFoodTarget");
                Until(world, () => State(bot) == "MoveToFood" && Gap(target) > 2);
                var food = target.Get<FoodInfoComponent>("Food").transform.position;
                // Puts the player on the far side of the bot from its food, one unit farther than
                // the food. For a gap of 3 the player stands 4 units away, opposite the food.
                Self.transform.position = bot.transform.position + (Flat(bot.transform.position) - Flat(food)).normalized * (Gap(target) + 1);
                world.Run(0.2f);
                if (bot.BotAI.Value.Get<BotTypeData>("_typeData").FoodToPlayerRetarget == BotFoodRetargetTypes.Always)
                    Assert.Equal("Pursuit", State(bot));
                else
                {
                    Assert.Equal("MoveToFood", State(bot));
                    // The IfPlayerCloser bot keeps to its food, then starts its pursuit within 2
                    // seconds.
                    Until(world, () => State(bot) == "Pursuit", 2);
                }
                // The player goes back out of sight before the next bot is checked.
                Self.transform.position = away;
            }
        }

        [Fact]
        public void OccludersBetweenTheCameraAndThePlayerTurnSeeThroughAndWhatNoCameraSeesStopsColliding()
        {
            using var world = AtMainMenu();
            world.Tap("playButton", 4);
            var shelf = Object.FindObjectOfType<TransparentableObject>();
            var view = shelf.GetComponentInChildren<Renderer>();
            Self.transform.position = shelf.transform.position + new Vector3(0, 0, 1.5f); // just behind it, seen from the camera
            world.Run(0.5f);
            // The shelf between the camera and the player turns see-through at 0.3 alpha, and
            // turns solid again once the player steps 6 units east.
            Assert.Equal(0.3f, view.material.color.a, 3);
            Self.transform.position += new Vector3(6, 0, 0);
            world.Run(0.5f);
            Assert.Equal(1f, view.material.color.a, 3);

            // The camera looks north and down at the player: on the floor 20 south of it is behind it, 15 north in view.
            var camera = World.Resolve<CCameraManager>().GameCamera.Value.transform;
            // The food must be alive, visible and non-kinematic, so the culling below has
            // something to turn off.
            var food = Match.AllFoods.First(f => f.IsAlive.Value && f.IsVisible.Value && !f.Rigidbody.isKinematic);
            var bot = Bots[0];
            Arena.Put(food, camera.position - Vector3.forward * 20);
            Arena.Put(bot, camera.position - Vector3.forward * 20 + Vector3.right * 3);
            world.Run(0.2f);
            // Out of every camera's view, the food stops colliding and turns kinematic, and the
            // bot's skin and mouth colliders are turned off.
            Assert.False(food.IsVisible.Value || food.Colliders[0].enabled || !food.Rigidbody.isKinematic);
            Assert.False(bot.IsVisible.Value || bot.Collisions.Value.SkinCollider.enabled || bot.CurrentSkinStage.Value.MouthCollider.enabled);
            food.gameObject.SetActive(false); // reused out of view, as from a pool
            food.gameObject.SetActive(true);
            // Moved 15 units north, the food comes into view and collides again.
            Arena.Put(food, camera.position + Vector3.forward * 15);
            world.Run(0.2f);
            Assert.True(food.IsVisible.Value && food.Colliders[0].enabled && !food.Rigidbody.isKinematic);

            // The player goes back behind the shelf so it turns see-through again. Turning the
            // ingame systems off must then restore its full alpha.
            Self.transform.position = shelf.transform.position + new Vector3(0, 0, 1.5f);
            world.Run(0.5f);
            World.Resolve<CMain>().SetIngameSystemsActive.Execute(false); // as the match ends
            Assert.Equal(1f, view.material.color.a, 3);
        }
    }
}
