/*
 * Keeps each match player's view, info display, movement, collision and animation components in
 * step with that player's reactive state. OnEnable waits for the match manager and resolves the
 * other managers. It also keeps _playersConfig current from the core config stream, waits one
 * frame, then lets InitBindings subscribe per player. Every subscription goes into one composite
 * disposable that OnDisable clears, so disabling drops all bindings and re-enabling builds them
 * again. After a view update, the level handler re-fires several state properties so that their
 * handlers below reapply to the new skin stage.
 */
using System;
using System.Linq;
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Managers;

namespace SyvaNix.WelraTro.Systems
{
    public class PlayerViewSystem : MonoBehaviour
    {
        /// <summary>
        /// Holds every subscription made here. Clear disposes them but leaves the composite usable,
        /// so the next OnEnable can add new ones.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private CMatchManager _matchManager;
        private CPlayerManager _playerManager;
        private CObjectManager _objectManager;
        private CConfig _config;
        private CUserDataManager _userData;
        private PlayerConfig _playersConfig;

        async void OnEnable()
        {
            _matchManager = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            _playerManager = App.Common.Resolve<CPlayerManager>();
            _objectManager = App.Common.Resolve<CObjectManager>();
            _userData = App.Common.Resolve<CUserDataManager>();
            _config = App.Common.Resolve<CConfig>();
            // The level handler reads _playersConfig, so it relies on this subscription having
            // delivered a value before any level is handled.
            _config.CoreRx
                .Subscribe(val => _playersConfig = val.PlayersConfig)
                .AddTo(_lifetimeDisposables);

            // Bindings start only after this one-frame wait completes. Because OnEnable is async
            // void, an exception here reaches no caller.
            await Observable.IntervalFrame(1).First();
            
            InitBindings();
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        /// <summary>
        /// Each player's component values are read once at the top of the loop, so the handlers
        /// keep using those instances even if the player's properties later point elsewhere.
        /// </summary>
        private void InitBindings()
        {
            _matchManager.AllPlayers.ForEach(p =>
            {
                var move = p.Move.Value;
                var collisions = p.Collisions.Value;
                var view = p.View.Value;
                var displayInfo = p.InfoDisplay.Value;
                var animations = p.Animations.Value;

                if (p.IsSelf.Value)
                {
                    view.InitAsSelf();
                    displayInfo.InitAsSelf();
                }
                else
                {
                    view.InitAsOther();
                    displayInfo.InitAsOther();
                }
                
                // p.Skin is assigned before the view, collisions and display are told, and the
                // level handler later reads p.Skin.Value to get the current stage. List.Find
                // returns null when no skin entry matches the type.
                p.SkinType
                    .Subscribe(skinType =>
                    {
                        var skinData = _config.View.Skins.Find(x => x.Type == skinType);
                        var skinComponent = _objectManager.GetSkin(skinType);
                        p.Skin.Value = skinComponent;
                        view.SetSkin(skinData, skinComponent);
                        collisions.OnSetSkin(skinComponent);
                        displayInfo.OnSetSkin(skinComponent);
                    })
                    .AddTo(_lifetimeDisposables);

                p.Name
                    .Subscribe(playerName => displayInfo.SetName(playerName))
                    .AddTo(_lifetimeDisposables);

                p.CrestId
                    .Subscribe(cId => displayInfo.SetCrest(cId))
                    .AddTo(_lifetimeDisposables);

                // Progress
                p.Level
                    .Subscribe(level =>
                    {
                        // Levels is indexed directly by level, so every level value must lie
                        // within the configured array. Mass grows linearly: base 1, step 0.5 and
                        // level 4 give 3. Angular drag divides by a float, so level 7 gives 0.8 +
                        // 2 = 2.8.
                        var levelData = _playersConfig.Levels[level];
                        p.SizeCoeff.Value = levelData.SizeCoeff;
                        p.Rigidbody.Value.mass = _playersConfig.BaseMass + _playersConfig.MassStep * level;
                        p.Rigidbody.Value.angularDrag = 0.8f + level / 3.5f;
                        // The view decides through doUpdate whether the stage refresh at the end
                        // of this handler runs; the speed and radius settings before it apply on
                        // every level change.
                        view.SetLevel(level, p.SizeCoeff.Value, out var doUpdate);
                        displayInfo.SetLevel(level, p.SizeCoeff.Value);
                        move.SetRotationSpeed(_playersConfig.BaseRotationSpeed * levelData.RotationSpeedCoeff);

                        // Bots move at the bot base speed and get a NavMeshAgent radius scaled by
                        // the level's size coefficient. The self player uses the normal base speed
                        // and has its agent left alone.
                        if (!p.IsSelf.Value)
                        {
                            move.SetMoveSpeed(_playersConfig.BaseBotMoveSpeed * levelData.MoveSpeedCoeff);
                            p.GetComponent<NavMeshAgent>().radius = _config.Core.PlayerUnitsRadius * levelData.SizeCoeff;
                        }
                        else
                        {
                            move.SetMoveSpeed(_playersConfig.BaseMoveSpeed * levelData.MoveSpeedCoeff);
                        }
                        
                        if (!doUpdate)
                            return;

                        // Force-notifying with unchanged values re-runs the moving, poison, boost,
                        // fire, fog and speed multiplier handlers below, so they act on the stage
                        // just set.
                        p.CurrentSkinStage.Value = p.Skin.Value.GetCurrentStage();
                        animations.OnSkinStageChanged(p.CurrentSkinStage.Value);
                        move.IsMoving.SetValueAndForceNotify(move.IsMoving.Value);
                        p.IsPoisoned.SetValueAndForceNotify(p.IsPoisoned.Value);
                        p.IsSpeedBoosted.SetValueAndForceNotify(p.IsSpeedBoosted.Value);
                        p.IsOnFire.SetValueAndForceNotify(p.IsOnFire.Value);
                        p.IsSlowedByFog.SetValueAndForceNotify(p.IsSlowedByFog.Value);
                        p.SpeedMultiplier.SetValueAndForceNotify(p.SpeedMultiplier.Value);
                    })
                    .AddTo(_lifetimeDisposables);
                
                move.IsMoving
                    .Subscribe(isMoving =>
                    {
                        if (isMoving)
                        {
                            animations.OnStartWalk();
                        }
                        else
                        {
                            animations.OnStartStay();
                        }
                    })
                    .AddTo(_lifetimeDisposables);

                p.IsAlive
                    .Subscribe(isAlive =>
                    {
                        if (isAlive)
                        {
                            view.SetAlive();
                            displayInfo.SetAlive();
                            // On revival the fog handler is re-fired so the current fog state is
                            // shown again.
                            p.IsSlowedByFog.SetValueAndForceNotify(p.IsSlowedByFog.Value);
                        }
                        else
                        {
                            view.SetDead();
                            displayInfo.SetDead();
                        }
                    })
                    .AddTo(_lifetimeDisposables);

                p.Points
                    .Subscribe(points =>
                    {
                        displayInfo.ShowProgress(points);
                        displayInfo.ShowPopupText(points);
                    })
                    .AddTo(_lifetimeDisposables);

                p.IsPoisoned
                    .Subscribe(isPoisoned => view.SetPoisoned(isPoisoned))
                    .AddTo(_lifetimeDisposables);

                p.IsOnFire
                    .Subscribe(isOnFire => view.SetOnFire(isOnFire))
                    .AddTo(_lifetimeDisposables);

                p.SpeedMultiplier
                    .Subscribe(_ =>
                    {
                        // Movement and animation both take the same multiplier, keeping walk speed
                        // and animation speed matched.
                        move.SetSpeedMultiplier(p.SpeedMultiplier.Value);
                        animations.OnSetSpeedMultiplier(p.SpeedMultiplier.Value);
                    })
                    .AddTo(_lifetimeDisposables);
                
                p.IsSpeedBoosted
                    .Subscribe(isBoosted => view.OnSpeedBoosted(isBoosted))
                    .AddTo(_lifetimeDisposables);
                
                p.IsSlowedByFog
                    .Subscribe(val =>
                    {
                        // The map selection picks which effect shows the same slowed state: fog on
                        // the simple-collisions map, bubbles on every other map.
                        if (_userData.SelectedMap.Value == Scenes.GameSimpleCollisions)
                            view.OnAffectedByFog(val);
                        else
                            view.GotInBubbles(val);
                    })
                    .AddTo(_lifetimeDisposables);

                p.IsUnderfloor
                    .Subscribe(val =>
                    {
                        // Input is blocked while underfloor and unblocked when it clears; the dead
                        // display and tumble below run only on entering.
                        move.BlockInput(val);

                        if (!val)
                            return;
                        
                        displayInfo.SetDead();
                        // The torque is large on x with a random sign, and on z it is a random
                        // integer in [-10000, 10000). Multiplying by the player's rotation turns
                        // it into world space before the impulse is applied.
                        var rotation = new Vector3(
                            30000 * (UnityEngine.Random.value > 0.5f ? -1 : 1),
                            0,
                            UnityEngine.Random.Range(-10000, 10000));
                        p.Rigidbody.Value.AddTorque(p.transform.rotation * rotation, ForceMode.Impulse);
                    })
                    .AddTo(_lifetimeDisposables);

                // CombineLatest emits when either source changes, keeping only the visibility
                // value. A stage change therefore reapplies the current visibility to the new
                // stage's mouth and eat-zone colliders.
                Observable.CombineLatest(p.IsVisible, p.CurrentSkinStage, (a, b) => a)
                    .Subscribe(isVisible =>
                    {
                        p.CurrentSkinStage.Value.MouthCollider.enabled = isVisible;
                        p.CurrentSkinStage.Value.PotentialEatZoneCollider.enabled = isVisible;
                    })
                    .AddTo(_lifetimeDisposables);
                
                p.IsVisible
                    .Subscribe(val => { p.Collisions.Value.SkinCollider.enabled = val; })
                    .AddTo(_lifetimeDisposables);
            });
        }
    }
}
