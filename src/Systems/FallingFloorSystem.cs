/*
 * Picks a random falling-floor tier each time it is enabled and publishes it through the static
 * ActiveTier property. On disable it resets ActiveTier to -1, so readers can tell that no tier is
 * active. The inspector field mirrors the chosen value for display.
 */
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
    public class FallingFloorSystem : MonoBehaviour
    {
        [ShowOnly]
        [SerializeField] int _currentTier;
        #region READONLY

        public static readonly ReactiveProperty<int> ActiveTier = new ReactiveProperty<int>(-1);
        readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private CConfig _config;
        #endregion


        #region LIFECYCLE
        void OnEnable()
        {
            _config = App.Common.Resolve<CConfig>();
            // Integer Random.Range excludes its upper bound, so the +1 lets FallingFloorMaxTier
            // itself be chosen: the result runs from 1 through the maximum.
            ActiveTier.Value = Random.Range(1, _config.Core.FallingFloorMaxTier + 1);
            Debug.Log("ACTIVE FF TIER :" + ActiveTier);
            _currentTier = ActiveTier.Value;
        }

        void OnDisable()
        {
            ActiveTier.Value = -1;
            _lifetimeDisposables.Clear();
        }

        #endregion


        #region LOGICS
        void OnPlayerReachedBottom(PlayerInfoComponent player)
        {
            
            // Only logs; no death or point change happens here.
            Debug.LogError($"Player {player.name} died form falling ot abyss");
        }

        void OnSomethingReachedBottom(Collider foodCollider)
        {
             
        }
        #endregion
    }
}
