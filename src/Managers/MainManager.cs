/*
 * Acts as a persistent bootstrap component. On enable it survives scene loads, fills the CMain
 * contract with serialized item and mission data, and subscribes scene loading plus the toggles
 * for the in-game manager and system roots. It then binds the three scenarios, registers the
 * contract in App.Common and awaits the PlayFab manager. Start triggers the first menu load. All
 * subscriptions go into _disposables, which is cleared on disable.
 */
using System;
using SyvaNix.WelraTro.Scenarios;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SyvaNix.WelraTro.Managers
{
    public class MainManager : MonoBehaviour
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private CMain _contract;
        private CPlayFabManager _playFab;

        [SerializeField]
        private Data.ItemsData _itemsData;

        [SerializeField]
        private Data.MissionsData _missionsData;

        [SerializeField]
        private GameObject _ingameManagersRoot;

        [SerializeField]
        private GameObject _ingameSystemsRoot;

        private async void OnEnable()
        {
            // Keeps this object, and the roots it toggles, alive when SceneManager loads a new
            // scene.
            DontDestroyOnLoad(gameObject);

            _contract = this.Get<CMain>();

            _contract.ItemsData.Value    = _itemsData;
            _contract.MissionsData.Value = _missionsData;

            _contract
               .Scenes.Load
               .Subscribe(LoadSceneAsync)
               .AddTo(_disposables);

            BindScenarios();

            _contract
               .SetIngameManagersActive
               .Subscribe(val => _ingameManagersRoot.SetActive(val))
               .AddTo(_disposables);

            _contract
               .SetIngameSystemsActive
               .Subscribe(val => _ingameSystemsRoot.SetActive(val))
               .AddTo(_disposables);

            // Registered only after every subscription is in place, so anything resolving CMain
            // gets a fully wired contract.
            App.Common.Register(_contract);

            // Because OnEnable is async void, it returns to Unity at this await, and Start can run
            // before _playFab is assigned.
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
        }

        /// <summary>
        /// Unity calls Start after every OnEnable of the scene, so all managers are registered
        /// before the first menu load begins.
        /// </summary>
        private void Start()
        {
            _contract.MenuScenarios.Load.Execute(LoadMenuReferrer.Start);
        }

        private void BindScenarios()
        {
            _contract.MenuScenarios.Load.SubscribeScenario(new LoadMenuScenario());
            _contract.GameScenarios.LoadGame.SubscribeScenario(new StartGameScenario());
            _contract.GameScenarios.MatchEnded.SubscribeScenario(new MatchEndedScenario());
        }

        private void LoadSceneAsync(Scenes scene)
        {
            CMain.CScenes contract = _contract.Scenes;

            // Progress is reset before OnBeginLoading fires, so listeners do not see the previous
            // load's final value.
            contract.Progress.Value = 0f;
            contract.OnBeginLoading.Execute(scene);

            // The scene is loaded by the enum value's name, so each Scenes value must match a
            // scene name. Progress reports update Progress, and OnEndLoading fires only on
            // completion.
            SceneManager
               .LoadSceneAsync(scene.ToString())
               .AsAsyncOperationObservable(new Progress<float>(p => contract.Progress.Value = p))
               .Subscribe(
                    _ => {},
                    () => contract.OnEndLoading.Execute(scene));
        }

        private void OnDisable()
        {
            // Clear disposes the subscriptions but leaves the composite usable, so a later
            // OnEnable can add new ones.
            _disposables.Clear();
        }
    }
}
