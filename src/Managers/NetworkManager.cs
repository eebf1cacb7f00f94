/*
 * Checks internet reachability on demand and publishes the outcome. A value sent to
 * UpdateConnectionStatus is a time budget in seconds; each call cancels any check in progress,
 * sets the status to None and starts CheckConnection. That coroutine launches ConnectionRequest
 * whenever no attempt is pending or the last one failed, and the two coroutines coordinate through
 * _lastAttemptState. When an attempt succeeds or the budget runs out, the status becomes Connected
 * or NotReachable and is exposed read-only through the contract's InternetStatus.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Common;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace SyvaNix.WelraTro.Managers
{
    public class CNetworkManager : Contract<CNetworkManager>
    {
        [Output]
        public ReadOnlyReactiveProperty<NetworkManager.InternetStatus> InternetStatus;
        [Input]
        public readonly ReactiveCommand<float> UpdateConnectionStatus = new ReactiveCommand<float>();
    }

    public class NetworkManager : MonoBehaviour
    {
        private Coroutine _waiterForInternet;
        private CNetworkManager _contract;
        private ConnectionAttemptState _lastAttemptState;
        private Coroutine _connectionRequestRoutine;
        private WWW _www;

        /// <summary>
        /// None means no check has finished since the last request; only CheckConnection sets
        /// Connected or NotReachable.
        /// </summary>
        private readonly ReactiveProperty<InternetStatus> _state = new ReactiveProperty<InternetStatus>(InternetStatus.None);
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

        public enum InternetStatus
        {
            None,
            Connected,
            NotReachable
        }

        private enum ConnectionAttemptState
        {
            None,
            Wait,
            Success,
            Error
        }

        private void OnEnable()
        {
            _contract = this.Get<CNetworkManager>();

            _contract.UpdateConnectionStatus
                .Subscribe(OnCheckInternetConnection)
                .AddTo(_lifeTimeDisposables);

            // Wraps _state so consumers can observe the status but not set it.
            _contract.InternetStatus = new ReadOnlyReactiveProperty<InternetStatus>(_state);

            App.Common.Register(_contract);
        }

        /// <summary>
        /// Stops both coroutines and the request; _state keeps its last value.
        /// </summary>
        private void OnDisable()
        {
            if (_waiterForInternet != null)
            {
                StopCoroutine(_waiterForInternet);
            }

            if (_connectionRequestRoutine != null)
            {
                StopCoroutine(_connectionRequestRoutine);
            }

            _www?.Dispose();
            _lifeTimeDisposables.Clear();
        }

        /// <summary>
        /// Checks the internet connection.
        /// </summary>
        /// <param name="timer"></param>
        private void OnCheckInternetConnection(float timer)
        {
            _state.Value = InternetStatus.None;
            if (_waiterForInternet != null)
            {
                StopCoroutine(_waiterForInternet);
            }

            if (_connectionRequestRoutine != null)
            {
                StopCoroutine(_connectionRequestRoutine);
            }

            _www?.Dispose();

            // The budget is counted in summed Time.deltaTime, e.g. a timer of 5 lasts about 5
            // seconds of frame time.
            _waiterForInternet = StartCoroutine(CheckConnection(timer));
        }

        /// <summary>
        /// Wait for connection till timer ends
        /// </summary>
        /// <param name="timer"></param>
        private IEnumerator CheckConnection(float timer)
        {
            var t = 0f;
            _lastAttemptState = NetworkManager.ConnectionAttemptState.None;

            while (t < timer && _lastAttemptState != NetworkManager.ConnectionAttemptState.Success)
            {
                // A new request starts only when none is waiting, so at most one runs at a time;
                // after an error the next frame retries.
                if (_lastAttemptState == NetworkManager.ConnectionAttemptState.None || _lastAttemptState == NetworkManager.ConnectionAttemptState.Error)
                {
                    _connectionRequestRoutine = StartCoroutine(nameof(ConnectionRequest));
                }

                t += Time.deltaTime;
                yield return null;
            }
            // If time runs out while a request is still waiting, the result is NotReachable.
            if (_lastAttemptState == NetworkManager.ConnectionAttemptState.Success)
            {
                _state.Value = InternetStatus.Connected;
            }
            else
            {
                _state.Value = InternetStatus.NotReachable;
            }

            if (_connectionRequestRoutine != null)
            {
                StopCoroutine(_connectionRequestRoutine);
            }
            _www?.Dispose();
        }

        /// <summary>
        /// Try to get some web answer as a checking for internet.
        /// </summary>
        /// <returns></returns>
        private IEnumerator ConnectionRequest()
        {
            // Wait is set before the request is sent, keeping CheckConnection from starting
            // another while this one is pending.
            _lastAttemptState = NetworkManager.ConnectionAttemptState.Wait;
            //Create request to ping something from the external world.
            _www = new WWW("http://google.com");
            yield return _www;

            // Any error reported by the request counts as a failed attempt; otherwise it is a
            // success.
            if (_www.error != null)
            {
                _lastAttemptState = NetworkManager.ConnectionAttemptState.Error;
            }
            else
            {
                _lastAttemptState = NetworkManager.ConnectionAttemptState.Success;
            }
            _www?.Dispose();
        }
    }
}
