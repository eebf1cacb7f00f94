/*
 * Watches a skin's mouth and eat-zone event streams, switches the physics of food in the player's
 * mouth, and every second frame decides from raycasts whether the player is falling. OnEnable
 * caches the info and animation components, and OnSetSkin then binds to a skin. All subscriptions,
 * including the falling timer, go into _skinBindings, so OnDisable stops them and OnSetSkin must
 * run again after the component is re-enabled. State is shared through PlayerInfoComponent:
 * FoodInMouth, IsFalling, Level, IsSelf and the Rigidbody value.
 */
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using UniRx;
using UnityEngine;
using UnityEngine.AI;

namespace SyvaNix.WelraTro.Components
{
    public class PlayerCollisionsComponent : MonoBehaviour
    {
        PlayerInfoComponent _info;

        SkinShapePoint _centerPoint;
        List<SkinShapePoint> _shapePoints;

        public Collider SkinCollider { get; private set; }

        readonly CompositeDisposable _skinBindings = new CompositeDisposable();

        PlayerAnimationComponent _anim;

        private void OnEnable() {
            _info = GetComponent<PlayerInfoComponent>();
            _anim = GetComponent<PlayerAnimationComponent>();
        }

        private void OnDisable() {
            _skinBindings.Clear();
        }

        // == Methods ==

        public void OnSetSkin( SkinComponent skin ) {
            // The collider is taken from the skin's first child.
            SkinCollider = skin.transform.GetChild( 0 ).GetComponent<Collider>();

            // Disposing the previous bindings first keeps a skin swap from leaving old handlers
            // and a second falling timer running.
            _skinBindings.Clear();

            skin.OnFoodEntersMouthRx          .Subscribe( OnFoodEntersMouth )           .AddTo( _skinBindings );
            skin.OnFoodExitsMouthRx           .Subscribe( OnFoodExitsMouth )            .AddTo( _skinBindings );
            skin.OnPlayerEntersMouthRx        .Subscribe( OnPlayerEntersMouth )         .AddTo( _skinBindings );
            skin.OnPlayerExitsMouthRx         .Subscribe( OnPlayerExitsMouth )          .AddTo( _skinBindings );
            skin.OnPlayerEntersPotentialEatZoneRx.Subscribe( OnPlayerEntersPotentialEatZone ).AddTo( _skinBindings );
            skin.OnPlayerExitsPotentialEatZoneRx .Subscribe( OnPlayerExitsPotentialEatZone ).AddTo( _skinBindings );
            skin.OnPlayerStaysInPotentialEatZoneRx.Subscribe( OnPlayerStaysInPotentialEatZone ).AddTo( _skinBindings );

            var points = GetComponentsInChildren<SkinShapePoint>();
            // First throws if no child point is marked as centre, so the skin hierarchy must
            // contain one.
            _centerPoint = points.First( p => p.IsCenter );
            _shapePoints = points.Where( p => p.IsCenter == false ).ToList();
            
            // The alive filter skips checks while dead, so the fall state stays as it was at
            // death.
            Observable.IntervalFrame( 2 )
                      .Where( _ => _info.IsAlive.Value )
                      .Subscribe( _ => {
                           CheckFalling();
                       } )
                      .AddTo( _skinBindings );
        }

        /// <summary>
        /// Food is recorded before any checks, so inactive, magnetic or higher-level food is still
        /// tracked. Only active non-magnetic food at or below the player's level becomes passable.
        /// Example: at player level 2, level-3 food stays solid.
        /// </summary>
        void OnFoodEntersMouth( FoodInfoComponent food ) {
            _info.FoodInMouth.Add( food );

            if( food.gameObject.activeSelf == false )
                return;


            if( food.IsNonMagnetic == false )
                return;


            if( _info.Level.Value < food.Level )
                return;

            food.Colliders.ForEach( c => c.isTrigger = true );
            food.NavMeshObstacles.ForEach( o => o.enabled = false );

            // Only bodies not flagged by HasKinameticRB are toggled, so the exit handler leaves
            // bodies that are meant to stay kinematic as they were.
            if( food.HasKinameticRB == false ) 
                food.Rigidbody.isKinematic = true;
        }

        /// <summary>
        /// Mirrors the enter handler but has no level check, so the food is restored whatever the
        /// player's level.
        /// </summary>
        void OnFoodExitsMouth( FoodInfoComponent food ) {
            _info.FoodInMouth.Remove( food );

            if( food.gameObject.activeSelf == false )
                return;
            
            if( food.IsNonMagnetic == false )
                return;
            
            food.Colliders.ForEach( c => c.isTrigger = false );
            food.NavMeshObstacles.ForEach( o => o.enabled = true );

            if( food.HasKinameticRB == false ) 
                food.Rigidbody.isKinematic = false;
        }

        void OnPlayerEntersMouth( PlayerInfoComponent player ) {
             
        }

        void OnPlayerExitsMouth( PlayerInfoComponent player ) {
 
        }

        void OnPlayerEntersPotentialEatZone( PlayerInfoComponent player ) {

        }

        void OnPlayerStaysInPotentialEatZone( PlayerInfoComponent player ) {
            // Runs on every stay notification, so the attack animation is requested repeatedly
            // while CanEat holds.
            if( !PlayerEatingSystem.CanEat( _info, player ) ) return;
            _anim.PlayAttackAnimation();
        }

        void OnPlayerExitsPotentialEatZone( PlayerInfoComponent player ) {

        }

        void CheckFalling() {
            // The non-centre points are cast only when the centre cast returns true. Example: with
            // five points of which three report CanFall the player falls, and with two the fall
            // state resets.
            if( _centerPoint.DoRaycast() ) {
                _shapePoints.ForEach( p => {
                    p.DoRaycast();
                } );

                if( _shapePoints.Count( p => p.CanFall ) >= 3 ) {
                    SetPlayerToFall();
                } else {
                    ResetFallState();
                }

            } else {
                ResetFallState();
            }

            // Snaps a self player who is not falling back to y = 0 when drift exceeds 0.1 (0.15 is
            // snapped, 0.05 is not). Constraints are lifted around the move and then refrozen.
            if( _info.IsSelf.Value && !_info.IsFalling.Value && Mathf.Abs( _info.transform.position.y ) > 0.1f ) { 
                _info.Rigidbody.Value.constraints = RigidbodyConstraints.None;
                _info.Rigidbody.Value.transform.position = new Vector3( _info.Rigidbody.Value.transform.position.x, 0f, _info.Rigidbody.Value.transform.position.z );
                _info.Rigidbody.Value.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }
        }


        /// <summary>
        /// Guarded by IsFalling, so repeated ticks are no-ops. It removes every constraint so
        /// custom gravity can pull the body down, and bots also lose their NavMeshAgent and switch
        /// AI to falling.
        /// </summary>
        void SetPlayerToFall() {
            if( _info.IsFalling.Value )
                return;

            _info.IsFalling.Value = true;

            _info.GetComponent<CustomGravityComponent>().enabled = true;

            _info.Rigidbody.Value.constraints = RigidbodyConstraints.None;

            if( _info.IsSelf.Value == false ) {
                _info.GetComponent<NavMeshAgent>().enabled = false;
                _info.GetComponent<BotAiComponent>().SetFall();
            }
        }

        /// <summary>
        /// Reverses SetPlayerToFall only while falling: it turns gravity off, puts y back at 0,
        /// refreezes Y position and X/Z rotation, and returns bots to NavMesh and idle.
        /// </summary>
        void ResetFallState() {
            if( _info.IsFalling.Value == false )
                return;

            _info.IsFalling.Value = false;

            _info.GetComponent<CustomGravityComponent>().enabled = false;

            _info.Rigidbody.Value.transform.position = new Vector3( _info.Rigidbody.Value.transform.position.x, 0f, _info.Rigidbody.Value.transform.position.z );

            _info.Rigidbody.Value.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;


            if( _info.IsSelf.Value == false ) {
                _info.GetComponent<NavMeshAgent>().enabled = true;
                _info.GetComponent<BotAiComponent>().SetIdle();
            }
        }

    }
}
