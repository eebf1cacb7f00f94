/*
 * Drives a running match through Arena's helpers and checks eating and growth. It covers food
 * eaten by the mouth or from under the body, and players eating smaller ones that later respawn.
 * It checks which eats count toward the self player's statistics and match stats, and it checks
 * the respawn screen. It also checks how points set a level, and how the level then sets size,
 * mass, speed, camera distance, collisions and the info bars. Each test starts with Start, clears
 * or places food with NoFood and Put, sets points with SetPoints and runs frames, and Errors must
 * stay empty.
 */
using System.Linq;
using Host;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Arena;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Eating, growing, dying and the player's view in a running match.</summary>
    public class EatingTests
    {
        [Fact]
        public void FoodThatEntersAPlayersMouthIsEatenForItsPoints()
        {
            using var world = Start();
            var self = Self;
            // Ten points put the self player on level 1, the food's own level.
            var food = Food(1); // food above level 0
            NoFood(food);
            SetPoints(world, self, 10);
            // These counts are read before the eat, so the asserts check a rise of exactly one
            // rather than absolute counts that earlier frames may already have moved.
            int eaten = self.FoodEaten.Value, stat = Queued(StatisticNameEnum.Total_EatenFood);
            // 0.6 along the facing direction puts the food in front of the body, where the mouth
            // reaches.
            Put(food, Ahead(self, .6f));
            world.Run(1);

            Assert.False(food.gameObject.activeSelf);
            Assert.Equal(10 + food.Points, self.Points.Value);
            Assert.Equal(eaten + 1, self.FoodEaten.Value);
            Assert.Equal(stat + 1, Queued(StatisticNameEnum.Total_EatenFood));
            Assert.Empty(Errors);
        }

        [Fact]
        public void FoodOfTheEatersLevelUnderItsBodyIsEatenOutsideTheMouth()
        {
            using var world = Start();
            var self = Self;
            var food = Food(1);
            NoFood(food);
            SetPoints(world, self, 10); // level 1
            self.CurrentSkinStage.Value.MouthCollider.enabled = false; // only the food storage's scan can find it
            // A negative distance puts the food half a unit behind the centre, under the body and
            // away from the mouth.
            Put(food, Ahead(self, -.5f));
            world.Run(1);

            Assert.False(food.gameObject.activeSelf);
            Assert.Equal(10 + food.Points, self.Points.Value);
        }

        [Fact]
        public void ABiggerPlayerEatsASmallerOneWhichComesBackAfterTheRespawnTime()
        {
            using var world = Start();
            var self = Self;
            var bot = Bots[0];
            NoFood();
            // 25 points is level 2, while the bot keeps its start points, so only the self player
            // can do the eating.
            SetPoints(world, self, 25);
            Put(bot, self.transform.position);
            // The victim sits right on the eater, so 0.2 s is enough for the eat.
            world.Run(.2f);

            Assert.False(bot.IsAlive.Value);
            Assert.Equal(25 + 5, self.Points.Value); // a level 0 player's PlayerEatenPoints
            Assert.Equal(1, Match.MatchStats.EatenEnemies);
            Put(self, self.transform.position + Vector3.right * 5); // out of reach of the revived bot
            // The bot is still gone 2.2 s after the eat and is back by 4.2 s, which brackets the
            // respawn time.
            world.Run(2);
            Assert.False(bot.IsAlive.Value);
            world.Run(2);
            Assert.True(bot.IsAlive.Value);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheStatisticsAndMatchStatsCountWhatTheSelfPlayerEatsAndNotWhatTheBotsEat()
        {
            using var world = Start();
            var self = Self;
            // The eater must start with no boost and no poison, so that the asserts on IsPoisoned
            // and IsSpeedBoosted can only be met by the items it eats here.
            var eater = Bots.First(b => !b.IsSpeedBoosted.Value && !b.IsPoisoned.Value);
            var victim = Bots.First(b => b != eater);
            var poisons = Match.AllFoods.Where(f => f.IsPoisoned && f.gameObject.activeSelf).Take(2).ToArray();
            var boosts = Match.AllFoods.Where(f => f.IsSpeedBoost && f.gameObject.activeSelf).Take(2).ToArray();
            var food = Food(0);
            // Keeps two poisons and two boosts, one pair for the bot and one for the self player,
            // plus the plain food.
            NoFood(poisons.Concat(boosts).Append(food).ToArray());
            var names = new[] { StatisticNameEnum.Total_EatenFood, StatisticNameEnum.Total_BePoisoned, StatisticNameEnum.Total_EatenEnergy, StatisticNameEnum.Total_ReachMaxLevel };
            var stats = names.Select(Queued).ToArray();
            var match = (Match.MatchStats.EatenEnemies, Match.MatchStats.HitPoison, Match.MatchStats.EatEnergy);
            // 320 points is the top level, so the self player reaching it later adds one
            // Total_ReachMaxLevel, while the bot reaching it must add nothing.
            SetPoints(world, eater, 320); // the last level
            // Five units forward keeps the bot's eats away from the self player.
            Put(eater, self.transform.position + Vector3.forward * 5);
            Put(victim, eater.transform.position);
            Put(food, eater.transform.position);
            Put(poisons[0], Ahead(eater, .5f));
            Put(boosts[0], Ahead(eater, .5f));
            world.Run(1);

            Assert.False(victim.IsAlive.Value);
            Assert.False(food.gameObject.activeSelf);
            Assert.True(eater.IsPoisoned.Value);
            Assert.True(eater.IsSpeedBoosted.Value);
            // Everything the bot ate leaves the queued statistics and the match stats as they
            // were.
            Assert.Equal(stats, names.Select(Queued));
            Assert.Equal(match, (Match.MatchStats.EatenEnemies, Match.MatchStats.HitPoison, Match.MatchStats.EatEnergy));

            SetPoints(world, self, 320);
            Put(poisons[1], Ahead(self, .5f));
            Put(boosts[1], Ahead(self, .5f));
            world.Run(1);
            Assert.True(self.IsPoisoned.Value);
            // Total_EatenFood rises by 2 because the poison and the boost each count as eaten
            // food, and the other three rise by one each.
            Assert.Equal(new[] { stats[0] + 2, stats[1] + 1, stats[2] + 1, stats[3] + 1 }, names.Select(Queued));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEatenPlayerSeesItsKillerAndSendsEmotionsUntilItComesBack()
        {
            using var world = Start();
            var self = Self;
            var bot = Bots[0];
            // At 25 points (level 2) the bot eats the self player when the self player is placed
            // on it.
            SetPoints(world, bot, 25);
            Put(self, bot.transform.position);
            world.Run(.2f);

            Assert.False(self.IsAlive.Value);
            Assert.Equal(1, Match.MatchStats.EatenByEnemy);
            var respawn = Object.FindObjectOfType<UIRespawn>();
            Assert.Equal(bot.Name.Value, respawn.Get<Text>("_killerNameText").text);
            // The countdown starts at 3 seconds.
            Assert.Equal("3", respawn.Get<Text>("_timeLeft").text);
            // Moved away so that the bot can't eat the self player again as soon as it revives.
            Put(bot, bot.transform.position + Vector3.right * 5);
            Assert.True(Game.Tap("emotion"));
            world.Run(.5f);
            // A sent emotion shows as a cloned image named emotionImage.
            Assert.Contains(Object.FindObjectsOfType<Image>(), i => i.name == "emotionImage(Clone)");

            world.Run(3); // the emotion stays for the countdown it was sent in
            Assert.True(self.IsAlive.Value);
            Assert.Null(Object.FindObjectOfType<UIRespawn>());
            Assert.DoesNotContain(Object.FindObjectsOfType<Image>(), i => i.name == "emotionImage(Clone)");
            Assert.Empty(Errors);
        }

        [Fact]
        public void PointsMoveAPlayerUpAndDownTheLevelsWithItsSizeMassSpeedCameraAndCollisions()
        {
            using var world = Start();
            var self = Self;
            var camera = World.Resolve<CCameraManager>().GameCamera.Value.transform;
            // The camera's distance to the player, which grows with the level.
            float Distance() => (camera.position - self.transform.position).magnitude;
            var near = Distance();
            // 6 units a second is the start level's speed with the stick held forward.
            Assert.Equal(6f, Speed(world), 2);

            SetPoints(world, self, 25);
            world.Run(3);
            Assert.Equal(2, self.Level.Value);
            Assert.Equal(1.3f, self.SizeCoeff.Value);
            Assert.Equal(2f, self.Rigidbody.Value.mass); // BaseMass + MassStep per level
            // Level 2 runs at 0.96 of the base speed: 6 × 0.96 = 5.76.
            Assert.Equal(6f * .96f, Speed(world), 2);
            Assert.True(Distance() > near + 1);

            // Bodies on different levels pass through each other, those on one level push apart.
            var (small, peer) = (Bots[0], Bots[1]);
            // The level 0 bot sits 0.8 from a level 2 body and neither pushes the other, so the
            // 0.8 gap holds and no eat happens.
            Put(small, self.transform.position + Vector3.right * .8f);
            world.Run(.5f);
            Assert.Equal(.8f, (small.transform.position - self.transform.position).magnitude, 2);
            Assert.True(small.IsAlive.Value); // out of the bigger one's eating reach
            SetPoints(world, peer, 25);
            Put(small, self.transform.position + Vector3.right * 5);
            Put(peer, self.transform.position + Vector3.right * .8f);
            world.Run(.5f);
            // A peer on the same level is pushed out to at least 1.29 away, so bodies of one level
            // collide.
            Assert.True((peer.transform.position - self.transform.position).magnitude >= 1.29f);

            // One point below level 2's threshold of 25 drops the level back to 1 within the
            // helper's half second.
            SetPoints(world, self, 24);
            Assert.Equal(1, self.Level.Value);
            Assert.Equal(1.15f, self.SizeCoeff.Value);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ThePlayerInfoBarShowsThePointsWithinTheLevelOnBindingAndAfterALevelUp()
        {
            using var world = Start();
            NoFood();
            SetPoints(world, Self, 5);
            var info = new GameObject("playerInfo").AddComponent<UIPlayerInfo>();
            var fill = new GameObject("fill").AddComponent<Image>();
            info.Set("_playerLevelText", new GameObject("level").AddComponent<Text>()).Set("_progressBackImage", new GameObject("back").AddComponent<Image>())
                .Set("_progressFillImage", fill);
            // Binds the bar to the self player, and the fill is read after a frame has run.
            info.BindingInfo();
            world.Run(.1f);
            Assert.Equal(.5f, fill.fillAmount, 2); // 5 of level 1's 0 to 10

            SetPoints(world, Self, 30);
            Assert.Equal(2, Self.Level.Value);
            Assert.Equal(.25f, fill.fillAmount, 2); // 5 of level 3's 25 to 45
        }

        [Fact]
        public void APlayersViewShowsItsSkinAndStageNameCrestLevelAndPointPopups()
        {
            using var world = Start();
            NoFood();
            var self = Self;
            var bot = Bots[0];
            // Searches inactive children too, so a disabled name label can still be checked.
            static Text Label(PlayerInfoComponent p, string name) => p.GetComponentsInChildren<Text>(true).Single(t => t.name == name);
            static SkinComponent Skin(PlayerInfoComponent p) => p.GetComponentInChildren<SkinComponent>();
            Assert.Equal("Skin" + bot.SkinType.Value + "(Clone)", Skin(bot).name);
            Assert.Equal(bot.Name.Value, Label(bot, "Name").text);
            Assert.False(Label(self, "Name").enabled); // names show over the others only
            Assert.Equal("1", Label(bot, "Level").text);
            Assert.Same(World.Resolve<CMain>().ItemsData.Value.GetCrestSpriteById(bot.CrestId.Value),
                bot.GetComponentsInChildren<Image>(true).Single(i => i.name == "Crest").sprite);
            Assert.Equal("Stage0", Skin(self).GetCurrentStage().name);

            SetPoints(world, self, 10);
            world.Run(1.5f); // its popup gone
            SetPoints(world, self, 25);
            // The label shows Level.Value + 1, so level 2 reads "3".
            Assert.Equal("3", Label(self, "Level").text);
            Assert.Equal("Stage1", Skin(self).GetCurrentStage().name); // level 2 is the skins' first switch
            // The 1.5 s run let the first popup fade, so only one popup remains, and it shows 25 −
            // 10 = 15.
            Assert.Equal("+15", self.GetComponentsInChildren<UIPopupText>().Single().GetComponent<Text>().text); // since the last popup
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheOverheadBarFillsTowardTheNextLevelAfterASkinIsSetAndItsCanvasScaleHoldsOverAReEnable()
        {
            using var world = Start();
            NoFood();
            var self = Self;
            var display = self.InfoDisplay.Value;
            display.OnSetSkin(self.Skin.Value); // at the first level, whose threshold is 0
            SetPoints(world, self, 5);
            Assert.Equal(.5f, self.GetComponentsInChildren<Image>(true).Single(i => i.name == "ProgressFill").fillAmount, 2); // 5 of the next level's 10

            var canvas = self.GetComponentsInChildren<Canvas>(true).Single(c => c.name == "InfoCanvas").transform;
            SetPoints(world, self, 25);
            world.Run(3);
            // After 3 s at level 2 the canvas has reached a scale of 1.2.
            Assert.Equal(1.2f, canvas.localScale.x, 2); // level 2's camera distance coefficient
            display.enabled = false;
            display.enabled = true;
            SetPoints(world, self, 10);
            world.Run(3);
            // Re-enabling the display does not freeze the scale, which follows the level back down
            // to 1.1 at level 1.
            Assert.Equal(1.1f, canvas.localScale.x, 2);
            Assert.Empty(Errors);
        }

        [Fact]
        public void OnlyALevelAboveTheVictimsAndNotBelowTheEatStartLevelEatsAndALevelFollowsThePointsOneStepAFrame()
        {
            using var world = Start();
            var self = Self;
            var (peer, small) = (Bots[0], Bots[1]);
            SetPoints(world, self, 25);
            SetPoints(world, peer, 25);
            // CanEat needs a strictly higher level, so two level 2 players can't eat each other.
            Assert.False(PlayerEatingSystem.CanEat(self, peer));
            Assert.True(PlayerEatingSystem.CanEat(self, small));
            Assert.False(PlayerEatingSystem.CanEat(small, self));
            World.Resolve<CConfig>().Core.PlayersConfig.EatStartLevel = 3;
            // An EatStartLevel of 3 stops a level 2 eater even though its victim is lower.
            Assert.False(PlayerEatingSystem.CanEat(self, small));

            self.Points.Value = 320; // the top level's points
            // A single frame moves the level only one step, from 2 to 3, and one more second lets
            // it climb to the top level 9.
            world.Run(Engine.FrameTime);
            Assert.Equal(3, self.Level.Value);
            world.Run(1);
            Assert.Equal(9, self.Level.Value);
            // Points past the top keep level 9, and 99 points bring the level down to 4 within
            // half a second.
            SetPoints(world, self, 100000);
            Assert.Equal(9, self.Level.Value);
            SetPoints(world, self, 99);
            Assert.Equal(4, self.Level.Value);
            Assert.Empty(Errors);
        }
    }
}
