// Stand-in for Unity's Mobile Notifications for Android (Unity.Notifications.Android): nothing is posted; registered
// channels and scheduled notifications are held in static lists so the host and tests can read them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications.Android
{
    public enum Importance { High }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public string LargeIcon { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        static int _lastId;
        public static readonly List<AndroidNotificationChannel> Channels = new List<AndroidNotificationChannel>();
        /// <summary>Scheduled notifications not cancelled: id, notification, channel id.</summary>
        public static readonly List<(int id, AndroidNotification notification, string channelId)> Pending =
            new List<(int, AndroidNotification, string)>();
        static AndroidNotificationCenter() { Engine.Resetting += () => { _lastId = 0; Channels.Clear(); Pending.Clear(); }; }

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            Channels.RemoveAll(c => c.Id == channel.Id);
            Channels.Add(channel);
        }

        /// <summary>Schedules the notification on a registered channel and answers its id (never 0).</summary>
        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            if (!Channels.Exists(c => c.Id == channelId)) throw new InvalidOperationException($"Channel '{channelId}' is not registered");
            Pending.Add((++_lastId, notification, channelId));
            return _lastId;
        }

        public static void CancelNotification(int id) => Pending.RemoveAll(p => p.id == id);
    }
}
