/*
 * Initializes the Facebook SDK once the network manager reports a connection, unless the
 * serialized flag turns this logic off.
 */
using SyvaNix.WelraTro.Managers;
using Common;
using Facebook.Unity;
using UnityEngine;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class FacebookController : MonoBehaviour
    {
        [SerializeField] private bool _disableLogic;
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private CNetworkManager _network;
        
        private async void Start()
        {
            if (_disableLogic) return;

            _network = await App.Common.ResolveAsync<CNetworkManager>();
            
            // Waits for the first status above zero before subscribing to later status values.
            await _network.InternetStatus.Where(s => s > 0).First();
            _network.InternetStatus.Subscribe(async val =>
            {
                if (val != NetworkManager.InternetStatus.Connected) return;
                // Reconnecting does not initialize the SDK a second time.
                if (!FB.IsInitialized)
                {
                    FB.Init();
                }
            }).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            // Dispose, unlike Clear, leaves the composite disposed, so anything added to it
            // afterwards is disposed at once.
            _lifeTimeDisposables.Dispose();
        }
    }
}
