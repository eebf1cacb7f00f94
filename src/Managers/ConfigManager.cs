/*
 * Publishes the active game configuration through the CConfig contract. On enable it fills the
 * contract from the default container and registers it, then waits for user data and swaps in the
 * classic or single-mode container whenever the selected mode changes. Each swap replaces the
 * core, view and dev parts together.
 */
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class ConfigManager : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        [SerializeField]
        private ConfigContainer _defaultConfig = null;

        [SerializeField]
        private ConfigContainer _classicMode = null;

        [SerializeField]
        private ConfigContainer _singleMode = null;

        private CConfig                         _contract = null;
        private CUserDataManager                _userData = null;

        private async void OnEnable()
        {
            _contract = this.Get<CConfig>();
            // Binding before Register means the contract already holds default values by the time
            // it is registered.
            BindConfig(_defaultConfig);
            App.Common.Register(_contract);

            _userData = await App.Common.ResolveAsync<CUserDataManager>();
            _userData.SelectedMode
                .Subscribe(val =>
                {
                    // Only Classic picks the classic container; every other mode value falls back
                    // to the single-mode container.
                    if (val == GameModes.Classic)
                    {
                        BindConfig(_classicMode);
                    }
                    else
                    {
                        BindConfig(_singleMode);
                    }
                })
                .AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        private void BindConfig(ConfigContainer config)
        {
            _contract.CoreRx.Value   = config.Core;
            _contract.ViewRx.Value   = config.View;
            _contract.DevRx.Value    = config.Dev;
        }
    }
}
