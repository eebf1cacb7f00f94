/*
 * Holds Arena, the shared harness that starts a match past its countdown, stops the bots and
 * collects logged exceptions. HazardTests uses it to drive bombs, fire and fog traps, poison and
 * boost food, falling floor tiles and their tiers, and the end-of-round apocalypse. It also covers
 * food conveyors, carts that crash and walking NPC food. The tests move the game's own objects and
 * set points so that levels and radii are known. They then run frames with world.Run or Until and
 * compare points, flags, match stats and queued statistics against values worked out from the
 * config. Arena's members are static and shared by every test, so Start resets the error list each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Arena;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>A match running as the host builds it, and the game's own objects a test puts in place.</summary>
    static class Arena
    {
        /// <summary>
        /// Resolved on each read, so it follows the match of the world that the current test
        /// started.
        /// </summary>
        public static CMatchManager Match => App.IngameVisibleOnly.Resolve<CMatchManager>();
        public static PlayerInfoComponent Self => World.Resolve<CPlayerManager>().SelfPlayer.Value;
        /// <summary>
        /// A new list on each read, filtered from AllPlayers in its order.
        /// </summary>
        public static List<PlayerInfoComponent> Bots => Match.AllPlayers.Where(p => !p.IsSelf.Value).ToList();
        /// <summary>The exceptions logged since the match started.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>A match past its countdown, the config changed first (the match reads it as it starts), its bots stopped.</summary>
        public static World Start(Action<CoreData> core = null)
        {
            var world = World.Returning();
            core?.Invoke(World.Resolve<CConfig>().Core);
            Assert.True(Game.Tap("playButton"));
            // Eight seconds covers the countdown, and the next assert fails the test if the match
            // is not yet in MatchState.Game.
            world.Run(8);
            Assert.Equal(MatchState.Game, Match.State.Value);
            // Stopped bots stay where a test puts them, so every position and every eat is set by
            // the test alone.
            foreach (var bot in World.Resolve<CPlayerManager>().AllBots) bot.Stop();
            // Errors is static, so it is cleared at each start and then holds only this match's
            // exceptions.
            Errors.Clear();
            // Removing the handler before adding it keeps exactly one Log handler, however many
            // tests call Start.
            Application.logMessageReceived -= Log;
            Application.logMessageReceived += Log;
            return world;
        }

        static void Log(string text, string stack, LogType type)
        {
            // Only exceptions are kept, each with its stack trace; messages logged as errors or
            // warnings are ignored.
            if (type == LogType.Exception) Errors.Add(text + "\n" + stack);
        }

        /// <summary>A plain food item of the level still lying on the map.</summary>
        public static FoodInfoComponent Food(int level) => Match.AllFoods.First(f => f.Level == level && f.gameObject.activeSelf
            && !f.IsHuman && !f.IsConveyable && !f.IsPoisoned && !f.IsSpeedBoost);

        /// <summary>Clears the map of food but the given items, so that nothing is eaten on the way.</summary>
        public static void NoFood(params FoodInfoComponent[] keep)
        {
            // With no arguments, Except keeps nothing, so every food is switched off.
            foreach (var food in Match.AllFoods.Except(keep)) food.gameObject.SetActive(false);
        }

        /// <summary>Moves the thing on the floor plane.</summary>
        public static void Put(Component c, Vector3 at) => c.transform.position = new Vector3(at.x, c.transform.position.y, at.z);
        /// <summary>
        /// A point along the player's facing direction; a negative distance gives a point behind
        /// it.
        /// </summary>
        public static Vector3 Ahead(PlayerInfoComponent p, float distance) => p.transform.position + p.transform.forward * distance;

        /// <summary>Sets a player's points and lets its level follow (a step a frame).</summary>
        public static void SetPoints(World world, PlayerInfoComponent p, int points)
        {
            p.Points.Value = points;
            // Half a second of frames lets the level, which moves one step a frame, catch up over
            // several levels.
            world.Run(.5f);
        }

        /// <summary>The self player's speed with the stick held forward.</summary>
        public static float Speed(World world)
        {
            // The stick is held for 0.1 s so the velocity settles before it is read, then released
            // and run for 0.05 s more.
            Game.Joystick(0, 1);
            world.Run(.1f);
            var speed = Self.Rigidbody.Value.velocity.magnitude;
            Game.Joystick(0, 0);
            world.Run(.05f);
            return speed;
        }

        /// <summary>
        /// Adds up every pending update of that statistic, so two eats queued separately count as
        /// 2, and the result is zero when there are none.
        /// </summary>
        public static int Queued(StatisticNameEnum name) =>
            World.Resolve<CPlayFabManager>().Statistics.StatisticsForUpdate.Where(s => s.StatisticName == name.ToString()).Sum(s => s.Value);

        /// <summary>Runs frames until the condition holds, at most the given time.</summary>
        public static void Until(World world, Func<bool> condition, float seconds = 5)
        {
            // Runs whole frames, and if seconds is 0 or the condition already holds, it runs none
            // and only asserts.
            for (var t = 0f; t < seconds && !condition(); t += Engine.FrameTime) world.Run(Engine.FrameTime);
            // Fails the test when the time runs out before the condition holds.
            Assert.True(condition());
        }
    }

    /// <summary>The hazards and the map's props in a running match.</summary>
    public class HazardTests
    {
        /// <summary>
        /// The first bomb found in the scene.
        /// </summary>
        static BombInfoComponent Bomb => Object.FindObjectsOfType<BombInfoComponent>()[0];
        /// <summary>
        /// Includes inactive tiles, and GetComponentsInChildren returns them in hierarchy order,
        /// which the even and odd tier tests index by.
        /// </summary>
        static FloorTile[] Tiles => Object.FindObjectOfType<MapSetup>().transform.parent.GetComponentsInChildren<FloorTile>(true);

        [Fact]
        public void ABombAPlayerComesNearGoesOffAfterItsFuseBlastingPointsAwayAndFoodAside()
        {
            using var world = Start();
            var self = Self;
            var bomb = Bomb;
            var food = Food(0);
            NoFood(food);
            // The food lies 2 units on the far side of the bomb from where the player will stand,
            // for the blast to push it outward.
            Put(food, bomb.transform.position + Vector3.right * -2);
            // 200 points gives the player a margin to lose in the blast.
            SetPoints(world, self, 200);
            int hits = Match.MatchStats.HitBomb, stat = Queued(StatisticNameEnum.Total_BlowUpOnBomb);
            Put(self, bomb.transform.position + Vector3.right * 2);
            world.Run(.2f);
            Assert.True(bomb.IsTriggeredRx.Value);

            // 1.7 s after the trigger the bomb is still up and no points are lost, so the blast
            // waits for the fuse.
            world.Run(1.5f);
            Assert.True(bomb.IsAliveRx.Value);
            Assert.Equal(200, self.Points.Value);
            Until(world, () => !bomb.IsAliveRx.Value, 1.5f); // 20 ticks of 0.1 s, each on a frame that reaches it
            Assert.False(bomb.transform.Find("View").gameObject.activeSelf);
            Assert.True(bomb.transform.Find("Explosion").gameObject.activeSelf);
            // Standing 2 units away costs between 1 and 10 points.
            Assert.InRange(self.Points.Value, 190, 199);
            Assert.Equal(hits + 1, Match.MatchStats.HitBomb);
            Assert.Equal(stat + 1, Queued(StatisticNameEnum.Total_BlowUpOnBomb));
            world.Run(1);
            // Food that began 2 units from the bomb now lies more than 2.2 away on the floor
            // plane.
            Assert.True(Common.Utils.PlaneDistSquared(food.transform.position, bomb.transform.position) > 2.2f * 2.2f);
            bomb.gameObject.SetActive(false); // reused, as from a pool
            bomb.gameObject.SetActive(true);
            // Once reactivated, every animator in the bomb runs again.
            Assert.All(bomb.GetComponentsInChildren<Animator>(), a => Assert.True(a.enabled));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFiringTrapSetsAPlayerOnFireWhichBurnsItsPointsForAWhile()
        {
            using var world = Start();
            var self = Self;
            NoFood();
            SetPoints(world, self, 200);
            // Only a trap that is firing right now can set the player alight at once.
            var trap = Object.FindObjectsOfType<FireTrap>().First(t => t.IsFiring);
            var hits = Match.MatchStats.HitFire;
            Put(self, trap.transform.position + Vector3.right);
            world.Run(.1f);
            Assert.True(self.IsOnFire.Value);
            Assert.Equal(hits + 1, Match.MatchStats.HitFire);

            Put(self, trap.transform.position + Vector3.right * 6);
            // Six units away it still burns, so burning lasts beyond contact.
            world.Run(2.5f);
            Assert.True(self.IsOnFire.Value);
            Assert.InRange(self.Points.Value, 170, 196); // a share of the next level's points each half second
            world.Run(1);
            // The fire is out 3.5 s after contact.
            Assert.False(self.IsOnFire.Value);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFireTrapTurnedOffAndOnAgainStartsItsCycleAfresh()
        {
            using var world = Start();
            // With _startWithIdle false, the trap begins in its firing phase.
            var trap = Object.FindObjectsOfType<FireTrap>().First(t => !t.Get<bool>("_startWithIdle")); // fires 3 s, idles 3 s
            var firing = trap.IsFiring;
            // Waits for the first switch, from firing to idle, so the phase becomes known.
            Until(world, () => trap.IsFiring != firing, 3.5f);
            world.Run(1);
            // The trap is toggled 1 s into its idle phase.
            trap.enabled = false;
            trap.enabled = true;
            world.Run(2.5f);
            Assert.True(trap.IsFiring);
            world.Run(1);
            // A fresh cycle fires for 3 s after the toggle, so at 3.5 s it is idle. A cycle left
            // running would be 4.5 s past the start of idle and firing again, so this assert tells
            // the two apart.
            Assert.False(trap.IsFiring);
        }

        [Fact]
        public void FogSlowsAPlayerWhileItStandsInIt()
        {
            using var world = Start();
            var self = Self;
            var fog = Object.FindObjectOfType<FogTrap>();
            var hits = Match.MatchStats.HitFreeze;
            Put(self, fog.transform.position);
            world.Run(.2f);
            Assert.True(self.IsSlowedByFog.Value);
            // In fog the speed is 6 × 0.6 = 3.6.
            Assert.Equal(6f * .6f, Speed(world), 2);
            Assert.Equal(hits + 1, Match.MatchStats.HitFreeze);

            Put(self, fog.transform.position + Vector3.right * 6);
            world.Run(.2f);
            Assert.False(self.IsSlowedByFog.Value);
            Assert.Equal(6f, Speed(world), 2);
            Assert.Empty(Errors);
        }

        [Fact]
        public void PoisonFoodDrainsPointsAndBoostFoodSpeedsUpForTheirTime()
        {
            using var world = Start();
            var self = Self;
            var poison = Match.AllFoods.First(f => f.IsPoisoned);
            var boost = Match.AllFoods.First(f => f.IsSpeedBoost);
            NoFood(poison, boost);
            SetPoints(world, self, 200);
            Assert.False(self.IsPoisoned.Value);
            var hits = Match.MatchStats.HitPoison;
            Put(poison, Ahead(self, .5f));
            // Poison placed half a unit ahead is eaten within 0.5 s.
            world.Run(.5f);
            Assert.True(self.IsPoisoned.Value);
            Assert.Equal(hits + 1, Match.MatchStats.HitPoison);
            world.Run(3);
            Assert.InRange(self.Points.Value, 185, 197); // a share of the next level's points each second
            world.Run(1.5f);
            // The poison has worn off 5 s after it was placed.
            Assert.False(self.IsPoisoned.Value);

            var energy = Match.MatchStats.EatEnergy;
            Put(boost, Ahead(self, .5f));
            world.Run(.5f);
            Assert.True(self.IsSpeedBoosted.Value);
            Assert.Equal(energy + 1, Match.MatchStats.EatEnergy);
            var boosted = Speed(world);
            world.Run(4);
            Assert.False(self.IsSpeedBoosted.Value);
            // A boost multiplies the speed by 1.5, so the boosted speed divided by 1.5 gives the
            // plain speed back.
            Assert.Equal(boosted / 1.5f, Speed(world), 2);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFloorTileSteppedOnFallsAndThePlayerFallsThroughToARespawnPoint()
        {
            using var world = Start();
            var self = Self;
            var tile = Object.FindObjectsOfType<FloorTile>().First();
            var fell = Match.MatchStats.FellHole;
            Put(self, tile.transform.position);
            // A tile the player steps on is triggered within 0.2 s and has fallen 1 s later, on
            // the FallingFloor layer.
            world.Run(.2f);
            Assert.Equal(FloorTileState.Triggered, tile.State);
            world.Run(1);
            Assert.Equal(FloorTileState.Fallen, tile.State);
            Assert.Equal(LayerMask.NameToLayer("FallingFloor"), tile.gameObject.layer);

            // The player first starts falling, then drops below the floor, then dies, each step
            // within Until's 5 s.
            Until(world, () => self.IsFalling.Value);
            Until(world, () => self.IsUnderfloor.Value);
            Until(world, () => !self.IsAlive.Value);
            // The respawn point nearest the tile on the floor plane, with height ignored.
            var nearest = Object.FindObjectsOfType<FallRespawnPoint>().Select(p => p.transform.position)
                .OrderBy(p => (new Vector3(p.x, 0, p.z) - new Vector3(tile.transform.position.x, 0, tile.transform.position.z)).sqrMagnitude).First();
            // The player is placed at that point with its height set to 0.
            Assert.Equal(new Vector3(nearest.x, 0, nearest.z), self.transform.position);
            Assert.Equal(fell + 1, Match.MatchStats.FellHole);
            Assert.NotNull(Object.FindObjectOfType<SyvaNix.WelraTro.UI.UIRespawn>());
            world.Run(4);
            Assert.True(self.IsAlive.Value);
            Assert.False(self.IsFalling.Value);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATileTurnedOffBeforeATierIsPublishedStaysOff()
        {
            using var world = Start(core => core.FallingFloorMaxTier = 1);
            var system = Object.FindObjectOfType<FallingFloorSystem>();
            var tile = Tiles[0]; // even tiles fall in tier 1
            // With the system off, no tier is active while the tile is toggled.
            system.enabled = false; // no tier
            tile.enabled = false;
            tile.enabled = true;
            tile.enabled = false;
            // The tile is left disabled, and turning the system back on neither enables it nor
            // lets a player on it step it down.
            system.enabled = true;
            Put(Self, tile.transform.position);
            world.Run(.5f);
            Assert.False(tile.enabled);
            Assert.Equal(FloorTileState.Calm, tile.State);
        }

        [Fact]
        public void TheApocalypseComesNearTheEndOfTheRound()
        {
            // A 40 s round brings the apocalypse within the test's waits.
            using var world = Start(core => core.RoundTime = 40);
            var self = Self;
            var banner = Object.FindObjectOfType<UIGameMain>().Get<Image>("_apocalypseImage");
            var edge = Tiles.Max(t => t.transform.position.x) + 4; // pieces land on the tiles too
            Put(self, new Vector3(edge, 0, Tiles[4].transform.position.z));
            Assert.False(banner.gameObject.activeSelf);

            // Waits until fewer than 30 ticks remain, for at most 15 s.
            Until(world, () => Match.RemainingTicks.Value < 30, 15);
            world.Run(.5f);
            Assert.True(banner.gameObject.activeSelf);
            // By then exactly two bots are drawn toward the player.
            Assert.Equal(2, World.Resolve<CPlayerManager>().AllBots.Count(b => b.Get<bool>("_isAttractedByPlayer")));
            world.Run(3); // pieces rain round the player, and round the wider ring at each shake
            var pieces = Object.FindObjectsOfType<AppocalypseFallingPiece>();
            Assert.NotEmpty(pieces);
            // Every piece lands within 9 units of the player on the plane, which is 81 when
            // squared.
            Assert.All(pieces, p => Assert.InRange(Common.Utils.PlaneDistSquared(p.transform.position, self.transform.position), 0, 9 * 9));
            world.Run(8); // past their lifetime they drop through the floor, unfelt by the tiles they lay on
            Assert.Contains(Object.FindObjectsOfType<AppocalypseFallingPiece>(), p => p.transform.position.y < -1);
            // Pieces lying on tiles never trigger them, so every tile stays Calm.
            Assert.All(Tiles, t => Assert.Equal(FloorTileState.Calm, t.State));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AConveyorCarriesItsFoodAlongItsWaypointsAndBackToTheStart()
        {
            using var world = Start();
            // Waypoint positions in child order, with route[0] and route[3] as the belt's two
            // ends.
            var route = Object.FindObjectOfType<FoodConveyor>().GetComponentsInChildren<FoodConveyorWaypoint>().Select(w => w.transform.position).ToArray();
            var food = Match.AllFoods.Where(f => f.IsConveyable).ToArray();
            World.Resolve<CCameraManager>().GameCamera.Value.Cam.fieldOfView = 150; // the whole belt in view: food out of view has its colliders off and never gets onto it
            // Ten units forward of the belt's middle keeps the player off the belt.
            Put(Self, (route[0] + route[3]) / 2 + Vector3.forward * 10);
            var start = food.Select(f => f.transform.position).ToArray();
            world.Run(1);
            var toEnd = (route[3] - route[0]).normalized;
            // All carried food lines up at the first waypoint's z.
            Assert.All(food, f => Assert.Equal(route[0].z, f.transform.position.z, 2));
            // Each item moves between 1 and 2.5 units toward the end in 1 s.
            Assert.All(food.Zip(start), p => Assert.InRange(Vector3.Dot(p.First.transform.position - p.Second, toEnd), 1f, 2.5f));

            // The item furthest along is the first to reach the end.
            var last = food.OrderBy(f => Vector3.Dot(f.transform.position - route[0], toEnd)).Last(); // the nearest the end
            float Along() => Vector3.Dot(last.transform.position - route[0], toEnd);
            // Waits, for at most 15 s, until that item is within 1 unit of the start again, which
            // means it has gone round.
            Until(world, () => Along() < 1, 15); // back at the start
            world.Run(1);
            // One second later it is moving forward again, 1 to 3 units along.
            Assert.InRange(Along(), 1f, 3f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AConveyorLetsGoOfFoodWhoseChildColliderLeavesItAndCarriesFoodOverARaisedWaypoint()
        {
            using var world = Start();
            var route = Object.FindObjectOfType<FoodConveyor>().GetComponentsInChildren<FoodConveyorWaypoint>().Select(w => w.transform).ToArray();
            var food = Match.AllFoods.Where(f => f.IsConveyable).ToArray();
            World.Resolve<CCameraManager>().GameCamera.Value.Cam.fieldOfView = 150; // the whole belt in view
            Put(Self, (route[0].position + route[3].position) / 2 + Vector3.forward * 10);
            // This item gets a child box collider of the same size and layer in place of its own,
            // so the conveyor sees only a child collider.
            var child = food[0];
            var box = new GameObject("Body").AddComponent<BoxCollider>(); // its collider on a child of its body
            box.transform.SetParent(child.transform, false);
            box.size = ((BoxCollider)child.Colliders[0]).size;
            box.gameObject.layer = child.gameObject.layer;
            child.Colliders[0].enabled = false;
            child.Colliders = new Collider[] { box };
            // Raises the last waypoint 3 units above the others.
            route[3].position += Vector3.up * 3; // the last waypoint a step above the others
            world.Run(.5f);
            // Two units forward takes the item off the belt.
            Put(child, child.transform.position + Vector3.forward * 2); // off the belt
            world.Run(.2f);
            var left = child.transform.position.x;
            world.Run(1);
            // Its x holds still for 1 s, so the belt no longer carries it.
            Assert.Equal(left, child.transform.position.x, 2);

            // One of the other items comes back to within 0.1 (squared, on the plane) of the start
            // after passing the raised waypoint.
            Until(world, () => food.Skip(1).Any(f => Common.Utils.PlaneDistSquared(f.transform.position, route[0].position) < .1f)); // over the step and back at the start
            Assert.Empty(Errors);
        }

        [Fact]
        public void ACartAPlayerRunsIntoAndAFridgeABotPassesOffScreenCrashIntoPieces()
        {
            using var world = Start();
            // A cart that is not a fridge, since FoodFridge is itself a FoodCart.
            var cart = Object.FindObjectsOfType<FoodCart>().First(c => !(c is FoodFridge));
            var fridge = Object.FindObjectOfType<FoodFridge>();
            Put(Self, cart.transform.position + Vector3.right * 1.5f);
            world.Run(.2f);
            // Still solid 0.2 s after contact, and crashed by 0.7 s.
            Assert.Equal(CrashState.Solid, cart.Get<CrashState>("_state"));
            world.Run(.5f);
            Assert.Equal(CrashState.Crashed, cart.Get<CrashState>("_state"));
            Assert.False(cart.Get<GameObject>("_solidAnchor").activeSelf);
            Assert.True(cart.Get<GameObject>("_breakableAnchor").activeSelf);
            // 6.5 s after the crash, the cart is gone.
            world.Run(6.5f); // its pieces lie for their lifespan, then the cart goes
            Assert.False(cart.gameObject.activeSelf);
            cart.gameObject.SetActive(true); // reused: whole again
            Assert.True(cart.Get<GameObject>("_solidAnchor").activeSelf);
            Assert.False(cart.Get<GameObject>("_breakableAnchor").activeSelf);

            Assert.False(fridge.IsVisible.Value); // 40 east of the player: out of the camera's view
            Put(Bots[0], fridge.transform.position + Vector3.right * 1.8f);
            world.Run(1);
            // The fridge crashes even though it is out of view.
            Assert.Equal(CrashState.Crashed, fridge.Get<CrashState>("_state"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void NpcFoodWalksItsWayFleesAPlayerThatCouldEatItAndIsEatenForItsPoints()
        {
            using var world = Start();
            var worker = Object.FindObjectOfType<Worker>();
            var kurman = Object.FindObjectOfType<Kurman>();
            var from = worker.transform.position;
            world.Run(1);
            // The worker walks 2 units in 1 s, to one decimal place.
            Assert.Equal(2f, (worker.transform.position - from).magnitude, 1); // along its way at its speed

            var self = Self;
            SetPoints(world, self, 25);
            Put(self, kurman.transform.position + Vector3.right * 3);
            var calm = kurman.transform.position;
            world.Run(1);
            // It flees 3 to 3.5 units in 1 s once a level 2 player stands 3 units away.
            Assert.InRange((kurman.transform.position - calm).magnitude, 3f, 3.5f); // running off at its escape speed
            var fallen = kurman.transform.position;
            world.Run(3);
            // Over the next 3 s it stays within 8 units.
            Assert.True((kurman.transform.position - fallen).magnitude < 8f);

            int points = self.Points.Value, eaten = self.FoodEaten.Value;
            Put(worker, Ahead(self, .8f));
            world.Run(1);
            Assert.False(worker.gameObject.activeSelf);
            // The worker is worth 15 points.
            Assert.Equal(points + 15, self.Points.Value);
            Assert.Equal(eaten + 1, self.FoodEaten.Value);
            Assert.Empty(Errors);
        }

        [Fact]
        public void NpcFoodTurnedOffAndOnAgainMovesAgain()
        {
            using var world = Start();
            SetPoints(world, Self, 25);
            var npcs = new MonoBehaviour[] { Object.FindObjectOfType<Worker>(), Object.FindObjectOfType<Kurman>(), Object.FindObjectOfType<Person>() };
            Put(Self, npcs[2].transform.position + Vector3.right * 3); // a person stands still until a player that could eat it comes
            // Each NPC is toggled before the run, so each must restart its movement.
            foreach (var npc in npcs) { npc.enabled = false; npc.enabled = true; }
            var from = npcs.Select(n => n.transform.position).ToArray();
            world.Run(1);
            // Each NPC moves between 1 and 4 units within 1 s.
            Assert.All(npcs.Zip(from), p => Assert.InRange((p.First.transform.position - p.Second).magnitude, 1f, 4f));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ABlastTakesLessFartherAwayNothingPastItsRadiusAndNeverBelowTheLevelsPoints()
        {
            using var world = Start();
            NoFood();
            var bomb = Bomb;
            var players = new[] { Self, Bots[0], Bots[1], Bots[2] };
            foreach (var p in players) SetPoints(world, p, 240); // level 7, from 190 points, 1.175 in radius
            // 195 points is 5 above level 7's floor of 190.
            SetPoints(world, players[3], 195);
            var at = bomb.transform.position;
            Put(players[0], at + Vector3.forward * 1.3f); // the players of one level keep 2.35 apart
            Put(players[1], at + Vector3.right * -4);
            Put(players[2], at + Vector3.right * 7);
            Put(players[3], at + Vector3.forward * -1.3f);
            // Distance is measured from the body's edge: 1.3 − 1.175 = 0.125, 4 − 1.175 = 2.825
            // and 7 − 1.175 = 5.825, and the last is past the radius of 5.
            Until(world, () => !bomb.IsAliveRx.Value);

            Assert.InRange(players[0].Points.Value, 200, 201); // 40 × (1 - 0.125 / 5)
            Assert.InRange(players[1].Points.Value, 222, 223); // 40 × (1 - 2.825 / 5)
            Assert.Equal(240, players[2].Points.Value);
            // At 0.125 it would lose about 39 points, but it is held at its level's 190.
            Assert.Equal(190, players[3].Points.Value);
        }

        [Fact]
        public void FogAndFireSpareAPlayerAboveTheirLevelCapAndFogLetsGoOfOneThatGrowsPastIt()
        {
            // Both hazards affect players only up to level 1.
            using var world = Start(core => core.Fog.MaxAffectingLevel = core.FireBurning.MaxAffectingLevel = 1);
            var self = Self;
            NoFood();
            var fog = Object.FindObjectOfType<FogTrap>();
            SetPoints(world, self, 25);
            Put(self, fog.transform.position);
            world.Run(.2f);
            // At level 2 the fog has no effect.
            Assert.False(self.IsSlowedByFog.Value);
            SetPoints(world, self, 10);
            // Dropping back to level 1 while still in the fog slows the player without it moving.
            Assert.True(self.IsSlowedByFog.Value);
            SetPoints(world, self, 25);
            Assert.False(self.IsSlowedByFog.Value);
            // Growing past the cap lifts the slow and brings the multiplier back to 1.
            Assert.Equal(1f, self.SpeedMultiplier.Value);

            Put(self, Object.FindObjectsOfType<FireTrap>().First(t => t.IsFiring).transform.position);
            world.Run(.1f);
            // A level 2 player is spared by the fire, while at 10 points it catches.
            Assert.False(self.IsOnFire.Value);
            SetPoints(world, self, 10);
            // The trap is looked up again because traps change phase over time.
            Put(self, Object.FindObjectsOfType<FireTrap>().First(t => t.IsFiring).transform.position);
            world.Run(.1f);
            Assert.True(self.IsOnFire.Value);
        }

        [Fact]
        public void OnlyAPlayerStepsATileOfTheActiveTierDownAndThingsLandingOnItDoNot()
        {
            using var world = Start(core => core.FallingFloorMaxTier = 1);
            var self = Self;
            var (even, odd) = (Tiles[0], Tiles[1]); // odd tiles fall in tiers 2 and 3 only
            // A max tier of 1 leaves tier 1 as the active tier.
            Assert.Equal(1, FallingFloorSystem.ActiveTier.Value);
            var food = Food(0);
            // Food dropped from 1.5 units above the even tile lands on it, and the tile stays
            // Calm.
            food.transform.position = even.transform.position + Vector3.up * 1.5f;
            world.Run(1);
            Assert.Equal(FloorTileState.Calm, even.State);

            Put(self, odd.transform.position);
            world.Run(1.5f);
            Assert.Equal(FloorTileState.Calm, odd.State);
            Assert.True(self.IsAlive.Value);
            // One unit right of the centre is still on the tile.
            Put(self, even.transform.position + Vector3.right);
            world.Run(.2f);
            Assert.Equal(FloorTileState.Triggered, even.State);
            world.Run(1);
            Assert.Equal(FloorTileState.Fallen, even.State);
        }
    }
}
