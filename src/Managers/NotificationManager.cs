/*
 * Schedules a local Android reminder 24 hours ahead whenever the contract's
 * ScheduleNew24hNotification command fires. On enable it registers a notification channel,
 * subscribes to the command and registers the contract with App.Common. Both registrations are
 * tied to a CompositeDisposable that is cleared on disable. Each schedule cancels the previously
 * saved notification id before sending a new one and saving its id, so only one reminder stays
 * pending.
 */
using System;
using SyvaNix.WelraTro.Systems;
using I2.Loc;
using Unity.Notifications.Android;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class CNotificationManager : Common.Contract<CNotificationManager>
    {
        [Common.Contract.Input]
        public readonly ReactiveCommand ScheduleNew24hNotification = new ReactiveCommand();
    }
    
    public class NotificationManager : MonoBehaviour
    {
        private CNotificationManager _contract;
        
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        
        private void OnEnable()
        {
            var channel = new AndroidNotificationChannel()
            {
                Id = "1",
                Name = "Burger news",
                Importance = Importance.High,
                Description = "Burger.io notifications",
            };
            AndroidNotificationCenter.RegisterNotificationChannel(channel);
            
            _contract = this.Get<CNotificationManager>();
            _contract.ScheduleNew24hNotification.Subscribe(_ => Schedule24hNotification()).AddTo(_lifetimeDisposables);
            
            App.Common.Register(_contract).AddTo(_lifetimeDisposables);
        }
        
        /// <summary>
        /// Clear, rather than Dispose, leaves the collection usable, so re-enabling can add the
        /// subscriptions again.
        /// </summary>
        private void OnDisable() => _lifetimeDisposables.Clear();

        private void Schedule24hNotification()
        {
            ScheduleAndroidNotification();
        }

        private void ScheduleAndroidNotification()
        {
            // Cancelling the stored id first means repeated calls move the reminder forward
            // instead of stacking several.
            AndroidNotificationCenter.CancelNotification(SaveSystem.Load24NotificationAndroidId());
            
            var notification = new AndroidNotification()
            {
                Title = LocalizationManager.GetTranslation("Лист1/STR_PUSH_24_HOURS"),
                Text = LocalizationManager.GetTranslation("Лист1/STR_PUSH_24_HOURS_1"),
                FireTime = DateTime.Now.AddHours(24),
                LargeIcon = "large_1",
            };
            // Sent on channel "1", the channel registered in OnEnable; the returned id is what the
            // next call cancels.
            var id = AndroidNotificationCenter.SendNotification(notification, "1");
            
            SaveSystem.Save24hNotificationAndroidId(id);
        }
    }
}
