/*
 * Turns the local player's and the match's events into haptic feedback: a vibration on death, on
 * any drop in points, on timed ticks while speed boosted, and on each countdown tick. The
 * component first awaits the player manager and the first non-null self player. All subscriptions
 * share one disposable collection, which is cleared on disable.
 */
using System.Linq;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
    public class PlayerVibrationsSystem : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private Managers.CMatchManager _match;

        private async void OnEnable()
        {
            var player = await (await App.Common.ResolveAsync<Managers.CPlayerManager>()).SelfPlayer.First(p => p != null);

            player.IsAlive.Where(isAlive => !isAlive).Subscribe(_ => Managers.VibrationManager.VibrateEvent(VibrationEvents.Death))
                .AddTo(_lifetimeDisposables);

            // This is a snapshot that the handler advances after each emission, so only decreases
            // vibrate: 10→7 vibrates, but 7→12 does not.
            var playerPoints = player.Points.Value;

            player.Points.Subscribe(value =>
            {
                if (value < playerPoints)
                {
                    Managers.VibrationManager.VibrateEvent(VibrationEvents.Damage);
                }
                playerPoints = value;
            }).AddTo(_lifetimeDisposables);

            // Throttles boost ticks to at most one per 0.3 seconds of level time. If a boost
            // starts long after enable, the first tick fires at once.
            float lastBoostNotch = Time.timeSinceLevelLoad;
            
            Observable.EveryUpdate()
                .Where(a => player.IsSpeedBoosted.Value)
                .Where(a => Time.timeSinceLevelLoad - lastBoostNotch > .3)
                .Subscribe(a =>
                {
                    lastBoostNotch = Time.timeSinceLevelLoad;
                    Managers.VibrationManager.VibrateEvent(VibrationEvents.BoostTick);
                })
                .AddTo(_lifetimeDisposables);
            
            // Awaited after the player subscriptions, so those already run while this resolves.
            _match = await App.IngameVisibleOnly.ResolveAsync<Managers.CMatchManager>();

            // Vibrates on each remaining-ticks change, but only during the start or end countdown.
            _match.RemainingTicks.Where(_ => _match.State.Value == MatchState.StartCountdown || _match.State.Value == MatchState.EndCountdown).Subscribe(_ => Managers.VibrationManager.VibrateEvent(VibrationEvents.Tick)).AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }
    }
}
