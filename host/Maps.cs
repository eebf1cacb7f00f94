// The map scenes: a builder for each Scenes member but Menu, making what the map code looks up (MapSetup, floor, food, props).
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using static Host.Placeholders;

namespace Host
{
    public static class Maps
    {
        /// <summary>A map's playing area (MapSize around Center), its food count, the seed of the food's placement, and
        /// whether the props stand mirrored east to west.</summary>
        sealed class Layout
        {
            public Vector3 Center;
            public Vector2 Size;
            public int Food, Seed;
            public bool Mirror;
        }

        static Layout LayoutOf(Scenes scene) => scene == Scenes.Party
            ? new Layout { Center = new Vector3(10, 0, 0), Size = new Vector2(56, 36), Food = 180, Seed = 2, Mirror = true }
            : new Layout { Center = Vector3.zero, Size = new Vector2(40, 40), Food = 140, Seed = 1 };

        /// <summary>The project's layers for falling pieces, tile triggers and food: its collision matrix keeps pieces and
        /// food (NPCs too) off the tiles' step triggers, which only players may set off (FloorTile reads every body entering
        /// as a player).</summary>
        const int PiecesLayer = 9, TileTriggerLayer = 10, FoodLayer = 11;

        public static void Register()
        {
            Physics.IgnoreLayerCollision(PiecesLayer, TileTriggerLayer);
            Physics.IgnoreLayerCollision(FoodLayer, TileTriggerLayer);
            foreach (Scenes scene in Enum.GetValues(typeof(Scenes)))
                if (scene != Scenes.Menu)
                {
                    var layout = LayoutOf(scene);
                    Engine.RegisterScene(scene.ToString(), () => Build(layout));
                }
        }

        /// <summary>The floor reaches this far past the playing area (bots wander up to 25 units off a point inside it).</summary>
        const float Margin = 27f;
        const float Tile = 4f;

        /// <summary>
        /// Everything hangs under one root, so every collider has a parent (TranparencySystem looks there). The floor is
        /// boxes 4 units thick with their top at y = 0 (the NavMesh stand-in's plane), around a 3×3 field of falling
        /// tiles just west of the playing area, where no food lies and the NPCs, who keep to the playing area, never walk.
        /// </summary>
        static void Build(Layout l)
        {
            var rng = new System.Random(l.Seed);
            var map = Placeholders.Object("Map").transform;
            Vector3 c = l.Center, h = new Vector3(l.Size.x / 2, 0, l.Size.y / 2);
            Vector3 At(float u, float v) => c + new Vector3((l.Mirror ? -u : u) * h.x, 0, v * h.z);
            var taken = new List<(Vector3 at, float r)>();
            Vector3 Take(float u, float v, float r) { taken.Add((At(u, v), r)); return At(u, v); }

            float x0 = c.x - h.x - Margin, x1 = c.x + h.x + Margin, z0 = c.z - h.z - Margin, z1 = c.z + h.z + Margin;
            float tx1 = c.x - h.x - 1, tx0 = tx1 - 3 * Tile, tz0 = c.z - 1.5f * Tile, tz1 = c.z + 1.5f * Tile;
            var floor = Placeholders.Object("Floor", map).transform;
            foreach (var (a, b, d, e) in new[] { (x0, tx0, z0, z1), (tx1, x1, z0, z1), (tx0, tx1, z0, tz0), (tx0, tx1, tz1, z1) })
                Box("Slab", floor, new Vector3((a + b) / 2, -2, (d + e) / 2), new Vector3(b - a, 4, e - d));
            // Walls round the floor keep pushed food, debris and players on it: falls happen through the tile field.
            foreach (var (x, z, sx, sz) in new[] { (c.x, z0 - .5f, x1 - x0 + 2, 1f), (c.x, z1 + .5f, x1 - x0 + 2, 1f), (x0 - .5f, c.z, 1f, z1 - z0), (x1 + .5f, c.z, 1f, z1 - z0) })
                Box("Wall", floor, new Vector3(x, 1.5f, z), new Vector3(sx, 3, sz));
            // Even tiles fall in every tier, odd ones in tiers 2 and 3 only.
            for (var i = 0; i < 9; i++)
                FallingTile(map, new Vector3(tx0 + (i % 3 + .5f) * Tile, 0, tz0 + (i / 3 + .5f) * Tile),
                    i % 2 == 0 ? new List<int> { 1, 2, 3, 4, 5 } : new List<int> { 2, 3 });

            Bomb(map, Take(.3f, .6f, 2)); // outside the spawn regions, so no one spawns within a bomb's trigger
            Bomb(map, Take(-.3f, -.6f, 2));
            Fire(map, Take(-.3f, .45f, 2), false, 3f, 3f);
            Fire(map, Take(.45f, -.4f, 2), true, 2f, 4f);
            Node<FogTrap>("FogTrap", map, Take(.05f, -.45f, 3.5f)).Set("_coverageRadius", 3f);
            Breakable<FoodCart>(map, Take(-.7f, .7f, 2), new Vector3(2, 1, 1.2f));
            Breakable<FoodFridge>(map, Take(.7f, .7f, 2), new Vector3(1.2f, 2.2f, 1));
            Obstacle(map, "Counter", Take(-.7f, -.65f, 3), new Vector3(4, 1, 1.5f));
            Obstacle(map, "Shelf", Take(.1f, .75f, 2.5f), new Vector3(3, 4, .8f)).AddComponent<TransparentableObject>();
            for (var u = -.45f; u <= .46f; u += .15f) Take(u, -.85f, 1.5f);
            Conveyor(map, At(-.45f, -.85f), At(.45f, -.85f));
            Human<Kurman>(map, Take(.25f, -.2f, 1), 1, 8).Set("_walkSpeed", 1.5f).Set("_escapeSpeed", 3.5f)
                .Set("_viewRadius", 5f).Set("_timeToFall", 3f).gameObject.AddComponent<NpcAnimator>().Rule("Fall", "Fall", null, 2.5f);
            Human<Person>(map, Take(-.2f, .25f, 1), 1, 8).Set("_walkSpeed", 1.2f).Set("_runSpeed", 3f).Set("_viewRadius", 5f);
            Human<Person>(map, Take(.55f, .1f, 1), 1, 8).Set("_walkSpeed", 1.2f).Set("_runSpeed", 3f).Set("_viewRadius", 5f);
            var way = Node<WorkerWay>("WorkerWay", map, At(-.5f, -.3f));
            var stops = new List<Transform>();
            for (var i = 0; i < 3; i++) stops.Add(Node<Transform>("Point" + i, way.transform, Take(-.75f + i * .25f, -.3f, 1)));
            way.Set("_waypoints", stops);
            Human<Worker>(map, stops[0].position, 2, 15).Set("_moveSpeed", 2f).Set("_way", way)
                .gameObject.AddComponent<NpcAnimator>().Rule("HasStopped", "Idle", "IsPlayingIdle", 2f);

            var foods = Placeholders.Object("Food", map).transform;
            for (var n = 0; n < l.Food; n++)
            {
                var roll = rng.NextDouble();
                bool poisoned = n % 29 == 3, boost = n % 37 == 5;
                var (level, size, points) = poisoned || boost || roll < .58 ? (0, .4f, 1) : roll < .8 ? (1, .7f, 3)
                    : roll < .91 ? (2, 1f, 8) : roll < .97 ? (3, 1.5f, 20) : (4, 2.2f, 50);
                for (var tries = 0; tries < 30; tries++)
                {
                    var at = c + new Vector3((float)(rng.NextDouble() * 2 - 1) * (h.x - 1.5f), 0, (float)(rng.NextDouble() * 2 - 1) * (h.z - 1.5f));
                    if (taken.Exists(t => (t.at - at).magnitude < t.r + size)) continue;
                    taken.Add((at, size));
                    var food = Food(foods, at, level, size, points);
                    food.IsPoisoned = poisoned;
                    food.IsSpeedBoost = boost;
                    food.IsNonMagnetic = level >= 3;
                    break;
                }
            }

            var setup = new MapSetupData
            {
                MapCenter = Node<Transform>("MapCenter", map, c),
                MapSize = new Vector3(l.Size.x, 0, l.Size.y),
                PlayersParent = Node<Transform>("Players", map, Vector3.zero),
                EatenFoodAnchor = Node<Transform>("EatenFood", map, Vector3.zero),
                PointLights = new List<Light> { Node<Light>("PointLight", map, At(-.5f, 0) + Vector3.up * 6), Node<Light>("PointLight", map, At(.5f, 0) + Vector3.up * 6) },
                SpawnRegions = new List<SpawnRegion>
                {
                    new SpawnRegion { Center = Node<Transform>("SpawnRegion", map, At(-.4f, 0)), Radius = Mathf.Min(h.x, h.z) * .4f },
                    new SpawnRegion { Center = Node<Transform>("SpawnRegion", map, At(.4f, 0)), Radius = Mathf.Min(h.x, h.z) * .4f },
                },
                ApocalypseSettings = new ApocalypseSettings
                {
                    Time = 30, ShakeInterval = 5, ShakeDuration = .6f, ShakeForce = .4f, ShakeVibrato = 12, ShakeAdditionalSpawnCount = 3,
                    AdditionalSpawnRadius = 8, FallRadius = 5, FallInterval = new Vector2(.4f, 1.2f), FallenPiecesLifetime = 5,
                },
                ViewData = new MapSetupViewData
                {
                    FloorTiles = new FallingTilesData { ShakeRotation = true, RotationAmplitude = 5, RotationVibrato = 10, ShakePosition = true, PositionApmlitude = .1f, PositionVibrato = 10 },
                    ApocalypseFallObjects = Debris(),
                },
            };
            foreach (var (u, v) in new[] { (-.5f, -.5f), (-.5f, .5f), (.5f, -.5f), (.5f, .5f) }) Node<FallRespawnPoint>("FallRespawnPoint", map, At(u, v));
            Node<MapSetup>("MapSetup", map, c).Set("_mapSetupData", setup);
            Fill(map.gameObject);
        }

        /// <summary>A new object at a world position carrying T (a plain object for Transform).</summary>
        static T Node<T>(string name, Transform parent, Vector3 at) where T : Component
        {
            var go = Placeholders.Object(name, parent);
            go.transform.position = at;
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static BoxCollider Box(string name, Transform parent, Vector3 center, Vector3 size, bool trigger = false)
        {
            var box = Node<BoxCollider>(name, parent, center);
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static Renderer View(Transform parent) => Make<MeshRenderer>("View", parent);

        /// <summary>A food item resting on the floor: a solid box with a body and a nav obstacle, as FoodInfoComponent lists them.</summary>
        static FoodInfoComponent Food(Transform parent, Vector3 at, int level, float size, int points)
        {
            var box = Box("Food" + level, parent, at + Vector3.up * size / 2, Vector3.one * size);
            var body = box.gameObject.AddComponent<Rigidbody>();
            body.mass = 1 + level;
            body.drag = 3f; // the physics stand-in has no friction: without drag pushed food slides off the map
            var food = AsFood(box.gameObject, level, points, body, box);
            food.NavMeshObstacles = new[] { box.gameObject.AddComponent<NavMeshObstacle>() };
            return food;
        }

        static FoodInfoComponent AsFood(GameObject go, int level, int points, Rigidbody body, Collider collider)
        {
            View(go.transform);
            go.layer = FoodLayer;
            var food = go.AddComponent<FoodInfoComponent>();
            food.Level = level;
            food.Points = points;
            food.Rigidbody = body;
            food.DoesMakeSound = true;
            food.Colliders = new[] { collider };
            food.NavMeshObstacles = new NavMeshObstacle[0];
            food.View = go.AddComponent<FoodViewComponent>();
            return food;
        }

        /// <summary>NPC food: a walking capsule on a kinematic body (its NavMeshAgent moves it), with its animator.</summary>
        static T Human<T>(Transform parent, Vector3 at, int level, int points) where T : MonoBehaviour
        {
            var go = Placeholders.Object(typeof(T).Name, parent);
            go.transform.position = at;
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = .35f;
            capsule.height = 1.8f;
            capsule.center = Vector3.up * .9f;
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<Animator>().Play("Walk");
            AsFood(go, level, points, body, capsule).IsHuman = true;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A tile with its top at y = 0 on a kinematic body. Its crash trigger sits just above it, clear of the floor and of
        /// the other tiles: FloorTile takes every solid body entering it for a player.
        /// </summary>
        static void FallingTile(Transform parent, Vector3 at, List<int> tiers)
        {
            var tile = Box("FloorTile", parent, at + Vector3.down * .25f, new Vector3(Tile - .1f, .5f, Tile - .1f));
            var body = tile.gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var trigger = Box("CrashTrigger", tile.transform, at + Vector3.up * .3f, new Vector3(Tile - .5f, .5f, Tile - .5f), true);
            trigger.gameObject.layer = TileTriggerLayer;
            tile.gameObject.AddComponent<FloorTile>().Set("_tiers", tiers).Set("_waitTime", 1f).Set("_crashTrigger", trigger)
                .Set("_viewTransform", View(tile.transform).transform);
        }

        /// <summary>A fire trap firing and idling in turn for the given seconds.</summary>
        static void Fire(Transform parent, Vector3 at, bool startIdle, params float[] phases)
        {
            var trap = Node<FireTrap>("FireTrap", parent, at);
            trap.Set("_coverageRadius", 1.2f).Set("_burningFactor", 1f).Set("_fireView", Make<ParticleSystem>("Fire", trap.transform))
                .Set("_startWithIdle", startIdle).Set("_alternationFigure", new List<float>(phases));
        }

        static void Bomb(Transform parent, Vector3 at)
        {
            var bomb = Node<BombInfoComponent>("Bomb", parent, at);
            bomb.IsAliveRx = new BoolReactiveProperty(true);
            bomb.IsTriggeredRx = new BoolReactiveProperty(false);
            bomb.TriggerRadiusRx = new FloatReactiveProperty(1.5f);
            bomb.TimerRx = new FloatReactiveProperty(2f);
            bomb.BlastRadius = 5f;
            bomb.BlastForce = 30f;
            bomb.BlastPoints = 40f;
            bomb.DamageSpread = AnimationCurve.Linear(0, 1, 1, 0);
            var view = Placeholders.Object("View", bomb.transform);
            var renderer = view.AddComponent<MeshRenderer>();
            renderer.materials = new[] { new Material(), new Material() }; // the second one's bubbles scroll
            var explosion = Make<ParticleSystem>("Explosion", bomb.transform);
            explosion.gameObject.SetActive(false);
            bomb.gameObject.AddComponent<BombViewComponent>().Set("_viewAnchror", view).Set("_renderer", renderer)
                .Set("_explosionEffect", explosion).Set("_triggeredEffect", Make<ParticleSystem>("Triggered", bomb.transform))
                .Set("_bubblesSpeed", .5f).Set("_animator1", view.AddComponent<Animator>()).Set("_animator2", Make<Animator>("Fuse", view.transform));
        }

        /// <summary>A cart or fridge: a body with a solid part, four loose pieces shown once it breaks, and a crash trigger
        /// around it lifted off the floor (anything else entering it breaks it).</summary>
        static void Breakable<T>(Transform parent, Vector3 at, Vector3 size) where T : FoodCart
        {
            var go = Placeholders.Object(typeof(T).Name, parent);
            go.transform.position = at;
            var body = go.AddComponent<Rigidbody>();
            body.mass = 10f;
            var solid = Box("Solid", go.transform, at + Vector3.up * size.y / 2, size).gameObject;
            var broken = Placeholders.Object("Broken", go.transform, false);
            for (var i = 0; i < 4; i++)
                Box("Piece", broken.transform, at + new Vector3((i % 2 - .5f) * size.x / 2, size.y / 4, (i / 2 - .5f) * size.z / 2),
                    new Vector3(size.x / 2 - .05f, size.y / 2, size.z / 2 - .05f)).gameObject.AddComponent<Rigidbody>();
            var trigger = Box("CrashTrigger", go.transform, at + Vector3.up * (size.y / 2 + .2f), size + new Vector3(.6f, 0, .6f), true);
            go.AddComponent<T>().Set("_cartRigidbody", body).Set("_crashTrigger", trigger).Set("_solidAnchor", solid)
              .Set("_breakableAnchor", broken).Set("_filterRenderer", View(solid.transform)).Set("_crashTimeout", .5f).Set("_crashedLifespan", 3f);
        }

        /// <summary>A static CollidableMesh; its collider is a child, so a TransparentableObject on it is found from the collider.</summary>
        static GameObject Obstacle(Transform parent, string name, Vector3 at, Vector3 size)
        {
            var mesh = Node<CollidableMesh>(name, parent, at);
            var box = Box("Collider", mesh.transform, at + Vector3.up * size.y / 2, size);
            mesh.Set("_colliders", new Collider[] { box }).Set("_filterRenderer", View(mesh.transform));
            return mesh.gameObject;
        }

        /// <summary>
        /// A straight teleporting belt: a trigger over it, four waypoints as its first children (their sibling order is the
        /// route), the scrolling belt under it and five conveyable food items on it at the waypoints' height.
        /// </summary>
        static void Conveyor(Transform parent, Vector3 from, Vector3 to)
        {
            var conveyor = Node<FoodConveyor>("FoodConveyor", parent, (from + to) / 2);
            for (var i = 0; i < 4; i++) Node<FoodConveyorWaypoint>("Waypoint" + i, conveyor.transform, Vector3.Lerp(from, to, i / 3f) + Vector3.up * .2f);
            var trigger = conveyor.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(Mathf.Abs(to.x - from.x) + 1, 1, 1.6f);
            trigger.center = Vector3.up * .5f;
            conveyor.Speed = 2f;
            conveyor.Set("_cyclePointIndex", 0).Set("_teleport", true);
            var belt = Node<MeshRenderer>("ConveyorBelt", parent, (from + to) / 2);
            belt.gameObject.AddComponent<ConveyorsAnimComponent>().Set("_speed", .5f);
            for (var i = 0; i < 5; i++)
            {
                var food = Food(parent, Vector3.Lerp(from, to, (i + .5f) / 5), 0, .4f, 1);
                food.IsConveyable = food.IsMoving = true;
            }
        }

        static void Piece(GameObject go)
        {
            go.layer = PiecesLayer;
            var body = go.AddComponent<Rigidbody>();
            body.mass = 5;
            body.drag = 1; // stands in for the floor's friction, which the physics stand-in lacks
            View(go.transform);
        }

        static List<GameObject> _debris;

        /// <summary>The apocalypse's falling pieces (ApocalypseSystem adds their AppocalypseFallingPiece), made once.</summary>
        static List<GameObject> Debris()
        {
            if (_debris != null && _debris[0]) return _debris;
            return _debris = new List<GameObject>
            {
                Prefab("Debris", go => { Piece(go); go.AddComponent<BoxCollider>().size = Vector3.one * 1.2f; }),
                Prefab("Lamp", go => { Piece(go); go.AddComponent<SphereCollider>().radius = .7f; }),
            };
        }
    }

    /// <summary>
    /// Plays the one transition of an NPC's missing animator controller that its script waits on (the Animator stand-in
    /// has no state machine): when the trigger is set it enters the state, holding the flag on while it plays, and after
    /// the clip's length it goes back to "Walk". Kurman waits for "Fall" after its Fall trigger and for "Walk" after it;
    /// Worker waits for IsPlayingIdle to rise and fall after its HasStopped trigger.
    /// </summary>
    public sealed class NpcAnimator : MonoBehaviour
    {
        public string Trigger, State, Flag;
        public float Length;
        Animator _animator;
        float _endsAt = -1f;

        public NpcAnimator Rule(string trigger, string state, string flag, float length)
        {
            Trigger = trigger; State = state; Flag = flag; Length = length;
            return this;
        }

        void Awake() => _animator = GetComponent<Animator>();

        void Update()
        {
            if (_endsAt < 0f && _animator.GetBool(Trigger))
            {
                _animator.ResetTrigger(Trigger);
                _animator.Play(State);
                if (!string.IsNullOrEmpty(Flag)) _animator.SetBool(Flag, true);
                _endsAt = Time.time + Length;
            }
            else if (_endsAt >= 0f && Time.time >= _endsAt)
            {
                _endsAt = -1f;
                if (!string.IsNullOrEmpty(Flag)) _animator.SetBool(Flag, false);
                _animator.Play("Walk");
            }
        }
    }
}
