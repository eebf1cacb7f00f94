/*
 * Drives a computer-controlled player through a NavMeshAgent using a small state machine: wander
 * between random navmesh waypoints, walk to food, chase weaker players, flee stronger ones, fall,
 * or head toward the local player. OnEnable resolves the match, config and map services and
 * registers every other player as an enemy stat. It also starts a coroutine that builds the
 * waypoint list. When the match first reaches the Game state, a random delay passes, then the
 * agent is enabled and InitBindings wires one per-frame handler per state. The public
 * CheckPlayersInRadius and CheckFoodInRadius refill the threat, prey and food data those handlers
 * read, and SetAttractedByPlayer adds a periodic check that can pull the bot toward the local
 * player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Common;
using UnityEngine.AI;
using SyvaNix.WelraTro.Managers;
using UniRx;

namespace SyvaNix.WelraTro.Components
{
    public class BotAiComponent : MonoBehaviour, IMoveComponent
    {
        /// <summary>
        /// Per-type tuning (speeds, view zone, retarget and escape flags), assigned through
        /// SetTypeData.
        /// </summary>
        [SerializeField, ShowOnly] private BotTypeData _typeData;
        /// <summary>
        /// Current search radius for players and food: it starts at ViewZoneRadius in SetTypeData,
        /// grows in CheckViewZone while wandering, and drops back to BaseViewRadius whenever a
        /// target is chosen.
        /// </summary>
        [SerializeField, ShowOnly] private float _actualViewRadius;
        [SerializeField, ShowOnly] private float _leftToPursuit;
        [SerializeField, ShowOnly] private State _state;
        /// <summary>
        /// Set by SetAttractedByPlayer; while true, CheckPlayersInRadius keeps the local player's
        /// edge-to-edge Distance up to date.
        /// </summary>
        [SerializeField, ShowOnly] private bool _isAttractedByPlayer;

        /// <summary>
        /// Falling has no per-frame handler; the bot stays in it until IsAlive turns true again.
        /// </summary>
        private enum State
        {
            Idle,
            RandomDirection,
            MoveToFood,
            Pursuit,
            Escape,
            Falling,
            MoveToPlayersArea
        }
        
        private NavMeshAgent _agent;
        private PlayerInfoComponent _info;
        private CMatchManager _match;
        private CConfig _config;
        private CMapManager _mapManager;

        /// <summary>
        /// Holds the subscriptions made in OnEnable and InitBindings; OnDisable and Stop clear it,
        /// which also ends every per-state update stream.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Amount removed from pursuit and attraction cooldowns on each CheckPlayersInRadius call,
        /// so those cooldowns count in seconds only if that method runs about every 0.06 s; a
        /// PursuitCooldown of 3 needs 50 calls.
        /// </summary>
        private const float ENEMIES_STATS_UPDATE_PERIOD = 0.06f;
        private const float FOOD_STATS_UPDATE_FRAME_INTERVAL = 8f;
        
        /// <summary>
        /// Rebuilt by CheckPlayersInRadius and sorted by ascending DistanceSq, so the first entry
        /// is the nearest edible player.
        /// </summary>
        private readonly List<EnemyTargetStat> _playersICanEat = new List<EnemyTargetStat>();
        private readonly List<EnemyTargetStat> _playersCanEatMe = new List<EnemyTargetStat>();
        /// <summary>
        /// One entry per other player, kept across scans so PursuitCooldown and distances persist
        /// between calls.
        /// </summary>
        private readonly List<EnemyTargetStat> _allEnemies = new List<EnemyTargetStat>();

        private enum TargetType
        {
            Player,
            Food
        }

        /// <summary>
        /// Lets ChooseTarget return either a food or a player; callers branch on Type and cast to
        /// the concrete class.
        /// </summary>
        private interface ITargetStats
        {
            float DistanceSq { get; }
            TargetType Type { get; }
        }
        
        [Serializable]
        private class FoodTargetStat : ITargetStats
        {
            public FoodInfoComponent Food;
            public float DistanceSq { get; set; }
            public TargetType Type => TargetType.Food;
        }
        
        private class EnemyTargetStat : ITargetStats
        {
            public PlayerInfoComponent Player;
            public float DistanceSq { get; set; }
            /// <summary>
            /// Edge-to-edge planar distance, filled only for the local player while attracted; it
            /// is negative when the two bodies overlap.
            /// </summary>
            public float Distance { get; set; }
            /// <summary>
            /// Seconds left before this player may be chosen again, set when a pursuit times out.
            /// </summary>
            public float PursuitCooldown;
            public TargetType Type => TargetType.Player;
        }

        /// <summary>
        /// Result of the latest CheckFoodInRadius; SetMoveToFood copies it into _actualFoodTarget,
        /// so later scans do not change the food being walked to.
        /// </summary>
        [SerializeField] private readonly FoodTargetStat _optimalFoodTarget = new FoodTargetStat();
        [SerializeField] private readonly FoodTargetStat _actualFoodTarget = new FoodTargetStat();
        
        public FoodInfoComponent OptimalFoodTarget => _optimalFoodTarget.Food;
        
        [SerializeField] private Transform _targetTransform;
        /// <summary>
        /// Navmesh positions filled by PrepareRandomPoints (at most 35); both wandering and
        /// escaping pick destinations from this list.
        /// </summary>
        private List<Vector3> _randomPoints = new List<Vector3>();
        /// <summary>
        /// Created in OnEnable after the first await and updated every frame once InitBindings has
        /// run.
        /// </summary>
        public BoolReactiveProperty IsMoving { get; private set; }

        /// <summary>
        /// Example: ViewZoneRadius 5, scale x 2 and PlayerUnitsRadius 0.5 give 5 + 2*0.5 = 6.
        /// </summary>
        private float BaseViewRadius => _typeData.ViewZoneRadius + transform.localScale.x*_config.Core.PlayerUnitsRadius;

        /// <summary>
        /// Runs as async void, so everything after the first await happens later. The agent is
        /// configured before that await, while the services and player list are set up after it.
        /// </summary>
        private async void OnEnable()
        {
            _agent = GetComponent<NavMeshAgent>();
            _agent.updateRotation = true;
            
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();

            IsMoving = new BoolReactiveProperty();
            // Random start delay in seconds, drawn once per enable, so bots do not all start on
            // the same frame.
            var waitTime = UnityEngine.Random.Range(_config.Core.Bots.MinStartDelay, _config.Core.Bots.MaxStartDelay);
            _mapManager = await App.Common.ResolveAsync<CMapManager>();
            _info = GetComponent<PlayerInfoComponent>();
            _leftToPursuit = 0;
            // Registers the players already present, skipping this bot's own info, and remembers
            // the local player's entry for attraction.
            _match.AllPlayers.ForEach(p =>
            {
                if (p == _info)
                    return;
                _allEnemies.Add(new EnemyTargetStat { Player = p });
                if(p.IsSelf.Value)
                    _selfPlayerTarget = _allEnemies.Last();
            });
            // Reacts only to the first switch to Game. Interval(...).First() then fires once after
            // waitTime, and only at that point does the bot get an enabled agent and its update
            // loops.
            _match.State.Where(s => s == MatchState.Game).First()
                .Subscribe(a =>
                {
                    _initDisposable = Observable.Interval(TimeSpan.FromSeconds(waitTime)).First().Subscribe((_) =>
                    {
                        _agent.enabled = true;
                        InitBindings();
                    });
                }).AddTo(_lifetimeDisposables);
            // Started by name so OnDisable can stop it with StopCoroutine using the same name.
            StartCoroutine(nameof(PrepareRandomPoints));
            // Players who join later get an entry too, again skipping this bot and noting the
            // local player.
            _match.AllPlayers.ObserveAdd().Subscribe(p =>
            {
                if (p.Value == _info)
                    return;
                _allEnemies.Add(new EnemyTargetStat {Player = p.Value});
                if(p.Value.IsSelf.Value)
                    _selfPlayerTarget = _allEnemies.Last();
            }).AddTo(_lifetimeDisposables);
            _targetTransform = new GameObject().transform;
            _targetTransform.SetParent(transform);
            _targetTransform.name = "Target";
            
            // Applies the same speed formula as SetMoveSpeed whenever visibility changes;
            // invisible bots are slowed by InvisMoveSpeedCoeff.
            _info.IsVisible.Subscribe(val =>
            {
                if (val)
                    _agent.speed = _lastPureSpeed * _typeData.MoveSpeedCoeff * _speedMultiplier;
                else
                    _agent.speed = _lastPureSpeed * _typeData.MoveSpeedCoeff * _speedMultiplier * _typeData.InvisMoveSpeedCoeff;
            }).AddTo(_lifetimeDisposables);
        }

        /// <summary>
        /// Clearing _allEnemies lets the next OnEnable rebuild it from AllPlayers without duplicate
        /// entries.
        /// </summary>
        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
            _pursuitReapointmentDisposable?.Dispose();
            _attractionRadiusCheckDisposable?.Dispose();
            _attractionReapointmentDisposable?.Dispose();
            _allEnemies.Clear();
            StopCoroutine(nameof(PrepareRandomPoints));
            _initDisposable?.Dispose();
        }

        private IDisposable _initDisposable;
        
        /// <summary>
        /// Each state has its own EveryUpdate stream filtered by _state. The filter is checked as
        /// each stream fires, so a state set by one handler can be handled by a later stream in the
        /// same frame.
        /// </summary>
        private void InitBindings()
        {
            Observable.EveryUpdate().Where(_ => _state == State.Idle).Subscribe(_ => UpdateIdle()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Where(_ => _state == State.RandomDirection).Subscribe(_ => UpdateRandomDirection()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Where(_ => _state == State.MoveToFood).Subscribe(_ => UpdateMoveToFood()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Where(_ => _state == State.Pursuit).Subscribe(_ => UpdatePursuit()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Where(_ => _state == State.Escape).Subscribe(_ => UpdateEscape()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Where(_ => _state == State.MoveToPlayersArea).Subscribe(_ => UpdateMoveToPlayersArea()).AddTo(_lifetimeDisposables);
            Observable.EveryUpdate().Subscribe(_ =>
            {
                // IsMoving is false while falling or while the agent is stopped.
                IsMoving.Value = _state != State.Falling && !_agent.isStopped;
            }).AddTo(_lifetimeDisposables);
            // Brings a fallen bot back: the agent is re-enabled and the bot goes Idle once it is
            // alive again.
            _info.IsAlive.Where(isAlive => isAlive && _state == State.Falling).Subscribe(val =>
            {
                _agent.enabled = true;
                SetIdle();
            }).AddTo(_lifetimeDisposables);
        }

        public void SetIdle()
        {
            // Debug logging happens only when exactly one bot is configured, here and in the other
            // Set methods.
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set idle");
            _state = State.Idle;
        }

        private void SetRandomDirection()
        {
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set RD");
            // With no waypoints yet, the state is left unchanged; an Idle bot simply retries every
            // frame until PrepareRandomPoints has added some.
            if (_randomPoints.Count < 1)
                return;
            _agent.SetDestination(_randomPoints.RandomElement());
            _state = State.RandomDirection;
        }

        private void SetMoveToFood(FoodTargetStat food)
        {
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set MoveToFood");
            _actualFoodTarget.Food = food.Food;
            _actualFoodTarget.DistanceSq = food.DistanceSq;
            _agent.SetDestination(food.Food.transform.position);
            _state = State.MoveToFood;
        }

        private IDisposable _pursuitReapointmentDisposable;
        private EnemyTargetStat _pursuitTarget;

        /// <summary>
        /// Replaces any previous re-path timer. The new one points the agent at the target's
        /// current position every 60 ms, and the pursuit clock restarts.
        /// </summary>
        private void SetPursuit(EnemyTargetStat enemy)
        {
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set Pursuit");
            _pursuitReapointmentDisposable?.Dispose();
            _pursuitTarget = enemy;
            _pursuitReapointmentDisposable = Observable.Interval(TimeSpan.FromMilliseconds(60)).Subscribe(_ =>
            {
                _agent.SetDestination(_pursuitTarget.Player.transform.position);
            });
            _pursuitTime = 0;
            _state = State.Pursuit;
        }

        private void SetEscape()
        {
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set Escape");
            // The escape destination is a random waypoint; CalcEscapePoint does not take the
            // threat's position into account.
            _agent.SetDestination(CalcEscapePoint());
            _state = State.Escape;
        }

        public void SetFall()
        {
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set Falling");
            // Both re-path timers are stopped so nothing calls SetDestination during the fall; the
            // attraction check keeps running but TrySetMoveToPlayersArea ignores Falling.
            _pursuitReapointmentDisposable?.Dispose();
            _attractionReapointmentDisposable?.Dispose();
            _state = State.Falling;
        }

        private void UpdateIdle()
        {
            if (CheckSetTarget())
                return;
            SetRandomDirection();
        }

        /// <summary>
        /// Escaping comes first, then picking a new waypoint on arrival. Dead bots skip targeting;
        /// otherwise a target is chosen, or the view zone is widened.
        /// </summary>
        private void UpdateRandomDirection()
        {
            if (ShouldEscape)
            {
                SetEscape();
                return;
            }

            if (HasReachedDestination())
            {
                SetRandomDirection();
                return;
            }

            if (!_info.IsAlive.Value) 
                return;
            if (CheckSetTarget())
                return;
            CheckViewZone();
        }

        private void UpdateMoveToFood()
        {
            if (ShouldEscape)
            {
                SetEscape();
                return;
            }
            // With Always, any edible player off cooldown interrupts the food run. With
            // IfPlayerCloser, this happens only if the nearest edible player is closer than the
            // food's distance recorded when the food was chosen.
            if (_playersICanEat.Count > 0)
            {
                if (_typeData.FoodToPlayerRetarget == BotFoodRetargetTypes.Always && TrySetPursuitFromMoveToFood())
                    return;
                if (_typeData.FoodToPlayerRetarget == BotFoodRetargetTypes.IfPlayerCloser 
                    && _actualFoodTarget.DistanceSq > _playersICanEat.GetFirst().DistanceSq
                    && TrySetPursuitFromMoveToFood())
                    return;
            }
            
            // Same height band as the filter in CheckFoodInRadius. These checks do not return
            // early, so several may call SetIdle in one frame, which has no extra effect.
            if (_actualFoodTarget.Food.transform.position.y < -1 || _actualFoodTarget.Food.transform.position.y > 2.5f)
            {
                SetIdle();
            }
            if (!_actualFoodTarget.Food.IsAlive.Value)
            {
                SetIdle();
            }
            // The strict 0.1-unit threshold makes the bot actually reach the food rather than stop
            // a body radius away.
            if (HasReachedDestinationStrict())
            {
                SetIdle();
            }
        }

        private float _pursuitTime;
        
        private void UpdatePursuit()
        {
            _pursuitTime += Time.deltaTime;
            // Fleeing during a chase is allowed only for types with CanStartEscapeInPursiut.
            if (_typeData.CanStartEscapeInPursiut && ShouldEscape)
            {
                _pursuitReapointmentDisposable.Dispose();
                SetEscape();
                return;
            }
            
            // The chase ends when the target dies, falls, or reaches this bot's level or higher.
            if (!_pursuitTarget.Player.IsAlive.Value || _pursuitTarget.Player.IsFalling.Value ||
                _pursuitTarget.Player.Level.Value >= _info.Level.Value)
            {
                _pursuitReapointmentDisposable.Dispose();
                SetIdle();
                return;
            }

            // A chase that runs too long puts the target on PursuitCooldown, so ChooseTarget
            // passes it over until CheckPlayersInRadius counts the cooldown down.
            if (_pursuitTime > _typeData.PursuitMaxTime)
            {
                _pursuitTarget.PursuitCooldown = _typeData.PursuitCooldown;
                _pursuitReapointmentDisposable.Dispose();
                SetIdle();
                return;
            }

            // The target's DistanceSq is refreshed only by CheckPlayersInRadius. Retargeting calls
            // SetPursuit, which disposes the old timer and resets _pursuitTime.
            if (_typeData.RetargetToClosestPlayerInPursuit && _playersICanEat.Count > 0
                && _pursuitTarget.DistanceSq > _playersICanEat.GetFirst().DistanceSq)
            {
                SetPursuit(_playersICanEat.GetFirst());
                return;
            }
        }

        /// <summary>
        /// The escape lasts while any threat remains in the list; each waypoint reached leads on to
        /// another random one.
        /// </summary>
        private void UpdateEscape()
        {
            if (!ShouldEscape)
            {
                SetIdle();
                return;
            }
                

            if (HasReachedDestination())
            {
                SetEscape();
                return;
            }
        }
        
        private float _lastPureSpeed;
        private float _speedMultiplier;
        /// <summary>
        /// Example: val 4, MoveSpeedCoeff 1.5, _speedMultiplier 1 and invisible with
        /// InvisMoveSpeedCoeff 0.5 give 4*1.5*0.5 = 3. The multiplier starts at 0, so speed stays 0
        /// until SetSpeedMultiplier is called. When _info is not yet set, the visibility factor is
        /// skipped.
        /// </summary>
        public void SetMoveSpeed(float val)
        {
            _lastPureSpeed = val;
            var multiplier = _speedMultiplier;
            if (_info != null)
                multiplier *= _info.IsVisible.Value ? 1 : _typeData.InvisMoveSpeedCoeff;
            _agent.speed = val * _typeData.MoveSpeedCoeff * multiplier;
        }

        /// <summary>
        /// Reapplies the last base speed so the new multiplier takes effect at once.
        /// </summary>
        public void SetSpeedMultiplier(float val)
        {
            _speedMultiplier = val;
            SetMoveSpeed(_lastPureSpeed);
        }

        /// <summary>
        /// The agent is looked up here if it is not set yet, so this may be called before OnEnable;
        /// the angular speed is set to 999 whatever val is.
        /// </summary>
        public void SetRotationSpeed(float val)
        {
            if(!_agent)
                _agent = GetComponent<NavMeshAgent>();
            _agent.angularSpeed = 999;
        }

        public void SetTypeData(BotTypeData typeData)
        {
            _typeData = typeData;
            // The view radius restarts at ViewZoneRadius alone, without the scale term that
            // BaseViewRadius adds.
            _actualViewRadius = _typeData.ViewZoneRadius;
        }

        public void Stop()
        {
            // isStopped is touched only on an enabled agent placed on the NavMesh, because Unity
            // rejects it otherwise.
            if(_agent != null && _agent.enabled && _agent.isOnNavMesh)
                _agent.isStopped = true;
            _lifetimeDisposables.Clear();
            _pursuitReapointmentDisposable?.Dispose();
            _allEnemies.Clear();
        }

        public void BlockInput(bool val)
        {
        }

        #region Checks

        private ITargetStats _targret;

        /// <summary>
        /// The arrival threshold scales with size: PlayerUnitsRadius 0.5 and SizeCoeff 2 give 0.9
        /// units.
        /// </summary>
        private bool HasReachedDestination()
        {
            return _agent.remainingDistance < _config.Core.PlayerUnitsRadius * _info.SizeCoeff.Value * 0.9f;
        }
        
        private bool HasReachedDestinationStrict()
        {
            return _agent.remainingDistance < 0.1f;
        }

        /// <summary>
        /// Succeeds only if ChooseTarget yields a player; a food result leaves the current food run
        /// unchanged.
        /// </summary>
        private bool TrySetPursuitFromMoveToFood()
        {
            var target = ChooseTarget();
            if (target == null) 
                return false;
            if (target.Type == TargetType.Player)
            {
                SetPursuit(target as EnemyTargetStat);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Players win over food. Because the prey list is sorted, the first one with no cooldown
        /// is the nearest eligible. Returns null when there is no prey and the last food scan found
        /// nothing.
        /// </summary>
        private ITargetStats ChooseTarget()
        {
            if (_playersICanEat.Count > 0)
            {
                var enemy = _playersICanEat.FirstOrDefault(p => p.PursuitCooldown <= 0);
                if (enemy != null)
                    return enemy;
            }
            if (_optimalFoodTarget.Food != null)
                return _optimalFoodTarget;
            return null;
        }
        
        /// <summary>
        /// Choosing any target resets view-zone growth: the notch timer goes to zero and the radius
        /// returns to BaseViewRadius.
        /// </summary>
        private bool CheckSetTarget()
        {
            var target = ChooseTarget();
            if (target != null)
            {
                if (target.Type == TargetType.Food)
                    SetMoveToFood(target as FoodTargetStat);
                else if (target.Type == TargetType.Player)
                    SetPursuit(target as EnemyTargetStat);
                _sinceLastNotch = 0;
                _actualViewRadius = BaseViewRadius;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A player counts as a threat only if it is higher level and inside the base radius. It
        /// counts as prey only if this bot is above PeaceLevel and the player is lower level; equal
        /// levels end up in neither list. Both lists also require the player to be inside the
        /// current radius.
        /// </summary>
        public void CheckPlayersInRadius()
        {
            _playersICanEat.Clear();
            _playersCanEatMe.Clear();
            var sqRadius = _actualViewRadius * _actualViewRadius;
            var sqBaseRadius = BaseViewRadius * BaseViewRadius;
            if (_attractionCooldown > 0)
                _attractionCooldown -= ENEMIES_STATS_UPDATE_PERIOD;
            _allEnemies.ForEach(e =>
            {
                // Bots that cannot pursue non-players ignore every entry but the local player, so
                // those entries' cooldowns are not counted down.
                if(!_typeData.CanPursueNonPlayers && !e.Player.IsSelf.Value)
                    return;
                if (e.PursuitCooldown > 0)
                    e.PursuitCooldown -= ENEMIES_STATS_UPDATE_PERIOD;
                if (_isAttractedByPlayer && e.Player.IsSelf.Value)
                {
                    // Computed before the alive check, so attraction distance is updated even
                    // while the local player is dead or falling.
                    e.Distance = Vector2.Distance(transform.position.GetXZ(), e.Player.transform.position.GetXZ());
                    e.Distance -= (_info.SizeCoeff.Value + e.Player.SizeCoeff.Value) * _config.Core.PlayerUnitsRadius;
                }
                if (!e.Player.IsAlive.Value || e.Player.IsFalling.Value)
                    return;
                e.DistanceSq = Utils.PlaneDistSquared(transform.position, e.Player.transform.position);
                if (e.DistanceSq > sqRadius)
                    return;
                if (e.Player.Level.Value > _info.Level.Value && e.DistanceSq <= sqBaseRadius)
                    _playersCanEatMe.Add(e);
                if (_info.Level.Value > _config.Core.Bots.PeaceLevel && e.Player.Level.Value < _info.Level.Value)
                    _playersICanEat.Add(e);
            });
            _playersICanEat.Sort((a, b) => a.DistanceSq > b.DistanceSq ? 1 : a.DistanceSq < b.DistanceSq ? -1 : 0);
            _playersCanEatMe.Sort((a, b) => a.DistanceSq > b.DistanceSq ? 1 : a.DistanceSq < b.DistanceSq ? -1 : 0);
        }

        private float _sinceLastNotch;
        
        /// <summary>
        /// Example: base radius 6 and ViewZoneIncreaseRate 0.5 add 3 units once per
        /// ViewZoneIncreasePeriod. The growth continues until CheckSetTarget picks a target.
        /// </summary>
        private void CheckViewZone()
        {
            if (_sinceLastNotch > _typeData.ViewZoneIncreasePeriod)
            {
                _sinceLastNotch = 0;
                _actualViewRadius += BaseViewRadius * _typeData.ViewZoneIncreaseRate;
            }
            _sinceLastNotch += Time.deltaTime;
        }

        private bool ShouldEscape => _playersCanEatMe.Count > 0;

        private Vector3 CalcEscapePoint()
        {
            return _randomPoints.RandomElement();
        }

        private NavMeshHit _testNMH;
        
        /// <summary>
        /// Scans food from this bot's level down to 0, keeping the closest valid item. Food that is
        /// dead, inactive, poisoned, moving, outside the height band, outside the radius or off the
        /// navmesh (within 0.5 units) is skipped. The result is written even when nothing is found:
        /// Food becomes null and DistanceSq becomes float.MaxValue.
        /// </summary>
        public void CheckFoodInRadius()
        {
            var sqRadius = _actualViewRadius * _actualViewRadius;
            var closestFood = default(FoodInfoComponent);
            var closestFoodDist = float.MaxValue;
            for (var level = _info.Level.Value; level >= 0; level--)
            {
                if (!_match.FoodStorage.TryGetValue(level, out var storage)) 
                    continue;
                storage.ForEach(f =>
                {
                    if (!f.IsAlive.Value) 
                        return;
                    if(!f.gameObject.activeSelf || !f.gameObject.activeInHierarchy)
                        return;
                    if(f.IsPoisoned)
                        return;
                    if(f.IsMoving)
                        return;
                    if(f.transform.position.y < -1 || f.transform.position.y > 2.5f)
                        return;
                    var planeDist = Utils.PlaneDistSquared(transform.position, f.transform.position);
                    // closestFoodDist carries over between levels, so a lower level replaces the
                    // pick only with a closer item.
                    if(planeDist > sqRadius || planeDist > closestFoodDist)
                        return;
                    if (!NavMesh.SamplePosition(f.transform.position, out _testNMH, 0.5f, 3))
                        return;
                    closestFood = f;
                    closestFoodDist = planeDist;
                });
                // With TopLevelFoodFirst, the search stops at the highest level that has any valid
                // food.
                if(_typeData.TopLevelFoodFirst && closestFood != null)
                    break;
            }
            _optimalFoodTarget.DistanceSq = closestFoodDist;
            _optimalFoodTarget.Food = closestFood;
        }
        
        /// <summary>
        /// Makes 35 attempts, one per frame. Each takes a random map point and tries up to 30
        /// offsets within 25 units, keeping the first one found within 1 unit of the navmesh. An
        /// attempt with no hit adds nothing.
        /// </summary>
        private IEnumerator PrepareRandomPoints()
        {
            var range = 25f;
            for (var i = 0; i < 35; i++)
            {
                var point = _mapManager.GetRandomInMapPoint();
                for (var j = 0; j < 30; j++)
                {
                    var v = UnityEngine.Random.insideUnitCircle;
                    var p = new Vector3(v.x, 0f, v.y) * range;
                    if (NavMesh.SamplePosition(point + p, out var nmh, 1f, NavMesh.AllAreas))
                    {
                        _randomPoints.Add(nmh.position);
                        break;
                    }
                }
                yield return null;
            }

            if (_randomPoints.Count == 0)
            {
                Debug.LogError($"No random points generated for bot {_info.Name.Value}");
            }
        }

        #endregion

        #region Attraction

        /// <summary>
        /// Entry of the local player (IsSelf) in _allEnemies; attraction reads its Distance.
        /// </summary>
        private EnemyTargetStat _selfPlayerTarget;
        private IDisposable _attractionRadiusCheckDisposable;
        private IDisposable _attractionReapointmentDisposable;
        private Transform _attractionTarget;
        private float _attractionTime;
        /// <summary>
        /// Seconds before attraction may start again, counted down in CheckPlayersInRadius.
        /// </summary>
        private float _attractionCooldown;
        
        /// <summary>
        /// Passing false only stops the periodic check. A bot already moving to the player
        /// continues until UpdateMoveToPlayersArea ends that state.
        /// </summary>
        public void SetAttractedByPlayer(bool val)
        {
            _isAttractedByPlayer = val;
            _attractionRadiusCheckDisposable?.Dispose();
            if (val)
                InitAttraction();
        }

        private void InitAttraction()
        {
            var interval = _config.Core.Bots.AttractionRadiusCheckInterval;
            // SetAttractedByPlayer disposes the previous periodic check first, so only this one runs.
            _attractionRadiusCheckDisposable = Observable.Interval(TimeSpan.FromSeconds(interval))
                .Subscribe(__ => TrySetMoveToPlayersArea());
            // Checked once right away as well, rather than waiting for the first interval.
            TrySetMoveToPlayersArea();
        }

        private void TrySetMoveToPlayersArea()
        {
            if (!_info.IsAlive.Value)
                return;
            if(_attractionCooldown > 0)
                return;
            if(_state == State.MoveToPlayersArea || _state == State.Falling)
                return;
            // Distance starts at 0, so attraction cannot begin before CheckPlayersInRadius has
            // measured the local player while attracted.
            if (_selfPlayerTarget.Distance < _config.Core.Bots.AttractionRadius)
                return;
            if (_config.Core.Bots.TotalCount == 1)
                Debug.Log("Set MoveToPlayersArea");
            // Attraction can take over from any state except Falling, including Pursuit and
            // Escape; the pursuit timer is stopped and replaced by a 120 ms re-path toward the
            // local player.
            _pursuitReapointmentDisposable?.Dispose();
            _attractionReapointmentDisposable?.Dispose();
            _attractionTarget = _selfPlayerTarget.Player.transform;
            _attractionReapointmentDisposable = Observable.Interval(TimeSpan.FromMilliseconds(120)).Subscribe(_ =>
            {
                _agent.SetDestination(_attractionTarget.position);
            });
            _attractionTime = 0;
            _state = State.MoveToPlayersArea;
        }

        private void UpdateMoveToPlayersArea()
        {
            _attractionTime += Time.deltaTime;
            // Fleeing while attracted is allowed only for types with CanStartEscapeWhenAttracted.
            if (_typeData.CanStartEscapeWhenAttracted && ShouldEscape)
            {
                _attractionReapointmentDisposable.Dispose();
                SetEscape();
                return;
            }
            
            // Timing out starts AttractionCooldown, which blocks TrySetMoveToPlayersArea until it
            // runs down.
            if (_attractionTime > _config.Core.Bots.MaxAttractionTime)
            {
                _attractionCooldown = _config.Core.Bots.AttractionCooldown;
                _attractionReapointmentDisposable.Dispose();
                SetIdle();
                return;
            }
            
            // Arriving within the radius ends attraction without a cooldown, so the periodic check
            // can start it again once the distance grows.
            if (_selfPlayerTarget.Distance <= _config.Core.Bots.AttractionRadius)
            {
                _attractionReapointmentDisposable.Dispose();
                SetIdle();
                return;
            }
        }

        #endregion
    }
}
