/*
 * Shows one stage of a character skin at a time and turns trigger contacts on that stage's
 * colliders into reactive commands. SetStage activates the chosen stage, hides the rest and
 * rebinds trigger events: the mouth collider reports food or players entering and leaving, and the
 * potential-eat-zone collider reports players entering, leaving and staying. A menu copy marked
 * with MarkAsForUI only switches stages and binds no triggers. Bindings are cleared on disable and
 * not restored on enable, so SetStage must run again after re-enabling for events to flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using UniRx.Triggers;

namespace SyvaNix.WelraTro.Components
{
    public class SkinComponent: MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("_skinSteps")] List<SkinStage> _skinStages;
        [SerializeField] public Transform EatingEffectsAnchor;

        SkinStage _currentSkinStage;
        /// <summary>
        /// Checked in OnEnable and SetStage, so MarkAsForUI has to run before those calls to change
        /// them.
        /// </summary>
        bool _isInstanceForMenu;
        private readonly CompositeDisposable _stageBindings = new CompositeDisposable();

        /// <summary>
        /// Number of stages; valid SetStage indices are 0 to StepsCount - 1, and any other index
        /// throws.
        /// </summary>
        public int StepsCount => _skinStages.Count;

        void OnEnable()
        {
            if (_isInstanceForMenu == true)
            {
                return;
            }

            // Hides every stage until SetStage picks one, so a freshly enabled instance shows no
            // skin.
            _skinStages.ForEach(s=>s.gameObject.SetActive(false));
        }

        void OnDisable()
        {
            _stageBindings.Clear();
        }

        public void SetStage(int i)
        {
            _skinStages.ForEach(s=>s.gameObject.SetActive(false));
            _currentSkinStage = _skinStages[i];
            _currentSkinStage.gameObject.SetActive(true);

            // Drops the previous stage's subscriptions before binding the new colliders, so events
            // come from one stage only.
            _stageBindings.Clear();
            if (_isInstanceForMenu == true)
            {
                return;
            }
            _currentSkinStage.MouthCollider.OnTriggerEnterAsObservable().Subscribe(OnObjectEntersMouth).AddTo(_stageBindings);
            _currentSkinStage.MouthCollider.OnTriggerExitAsObservable().Subscribe(OnObjectExitsMouth).AddTo(_stageBindings);
            _currentSkinStage.PotentialEatZoneCollider.OnTriggerEnterAsObservable().Subscribe(OnObjectEntersPotentialEatZone).AddTo(_stageBindings);
            _currentSkinStage.PotentialEatZoneCollider.OnTriggerExitAsObservable().Subscribe(OnObjectExitsPotentialEatZone).AddTo(_stageBindings);
            _currentSkinStage.PotentialEatZoneCollider.OnTriggerStayAsObservable().Subscribe(OnObjectStaysInPotentialEatZone).AddTo(_stageBindings);
        }

        public SkinStage GetCurrentStage()
        {
            return _currentSkinStage;
        }

        public void MarkAsForUI()
        {
            _isInstanceForMenu = true;
        }
        
        /// <summary>
        /// Raised from the trigger callbacks below; subscribers get the FoodInfoComponent or
        /// PlayerInfoComponent found on the other collider's attached rigidbody.
        /// </summary>
        public ReactiveCommand<FoodInfoComponent> OnFoodEntersMouthRx = new ReactiveCommand<FoodInfoComponent>();
        public ReactiveCommand<FoodInfoComponent> OnFoodExitsMouthRx = new ReactiveCommand<FoodInfoComponent>();
        public ReactiveCommand<PlayerInfoComponent> OnPlayerEntersMouthRx = new ReactiveCommand<PlayerInfoComponent>();
        public ReactiveCommand<PlayerInfoComponent> OnPlayerExitsMouthRx = new ReactiveCommand<PlayerInfoComponent>();
        public ReactiveCommand<PlayerInfoComponent> OnPlayerEntersPotentialEatZoneRx = new ReactiveCommand<PlayerInfoComponent>();
        public ReactiveCommand<PlayerInfoComponent> OnPlayerExitsPotentialEatZoneRx = new ReactiveCommand<PlayerInfoComponent>();
        public ReactiveCommand<PlayerInfoComponent> OnPlayerStaysInPotentialEatZoneRx = new ReactiveCommand<PlayerInfoComponent>();
        
        /// <summary>
        /// Food wins: an object carrying both components is reported only as food. Colliders with
        /// no attached rigidbody raise nothing.
        /// </summary>
        void OnObjectEntersMouth(Collider other)
        {
            FoodInfoComponent foodInfoComponent = other.attachedRigidbody?.GetComponent<FoodInfoComponent>();
            if (foodInfoComponent!=null)
            {
                OnFoodEntersMouthRx.Execute(foodInfoComponent);
                return;
            }
            
            PlayerInfoComponent playerInfoComponent = other.attachedRigidbody?.GetComponent<PlayerInfoComponent>();
            if (playerInfoComponent != null)
            {
                OnPlayerEntersMouthRx.Execute(playerInfoComponent);
                return;
            }
        }
        
        void OnObjectExitsMouth(Collider other)
        {
            FoodInfoComponent foodInfoComponent = other.attachedRigidbody?.GetComponent<FoodInfoComponent>();
            if (foodInfoComponent!=null)
            {
                OnFoodExitsMouthRx.Execute(foodInfoComponent);
                return;
            }
            
            PlayerInfoComponent playerInfoComponent = other.attachedRigidbody?.GetComponent<PlayerInfoComponent>();
            if (playerInfoComponent != null)
            {
                OnPlayerExitsMouthRx.Execute(playerInfoComponent);
                return;
            }
        }
        
        /// <summary>
        /// The eat zone reports players only; food passing through raises nothing.
        /// </summary>
        void OnObjectEntersPotentialEatZone(Collider other)
        {
            PlayerInfoComponent playerInfoComponent = other.attachedRigidbody?.GetComponent<PlayerInfoComponent>();
            if (playerInfoComponent != null)
            {
                OnPlayerEntersPotentialEatZoneRx.Execute(playerInfoComponent);
                return;
            }
        }
        
        void OnObjectExitsPotentialEatZone(Collider other)
        {
            PlayerInfoComponent playerInfoComponent = other.attachedRigidbody?.GetComponent<PlayerInfoComponent>();
            if (playerInfoComponent != null)
            {
                OnPlayerExitsPotentialEatZoneRx.Execute(playerInfoComponent);
                return;
            }
        }
        
        /// <summary>
        /// Runs on each physics step that a player's collider stays inside the zone.
        /// </summary>
        void OnObjectStaysInPotentialEatZone(Collider other)
        {
            PlayerInfoComponent playerInfoComponent = other.attachedRigidbody?.GetComponent<PlayerInfoComponent>();
            if (playerInfoComponent != null)
            {
                OnPlayerStaysInPotentialEatZoneRx.Execute(playerInfoComponent);
                return;
            }
        }
    }
}
