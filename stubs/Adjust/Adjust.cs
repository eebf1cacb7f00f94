// Stand-in for the Adjust attribution SDK (com.adjust.sdk): tracked events are recorded in Adjust.Tracked and logged.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
        public string eventToken { get; }
        public double? revenue { get; private set; }
        public string currency { get; private set; }
        public string transactionId { get; private set; }
        public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
        public void setTransactionId(string transactionId) => this.transactionId = transactionId;
    }

    public static class Adjust
    {
        /// <summary>Every tracked event, in order. Cleared on Engine.Reset.</summary>
        public static readonly List<AdjustEvent> Tracked = new List<AdjustEvent>();
        static Adjust() { Engine.Resetting += Tracked.Clear; }

        /// <summary>
        /// Nothing is sent to Adjust's servers here, unlike the real SDK, which reports each
        /// tracked event to Adjust.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            Tracked.Add(adjustEvent);
            Debug.Log($"[Adjust] {adjustEvent.eventToken} revenue={adjustEvent.revenue} {adjustEvent.currency} tx={adjustEvent.transactionId}");
        }
    }
}
