// Stand-in for the DevToDev analytics SDK: events are recorded in Analytics.Events and logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DevToDev
{
    public class CustomEventParams
    {
        /// <summary>The parameters in the order added (a key may repeat).</summary>
        public readonly List<KeyValuePair<string, object>> Params = new List<KeyValuePair<string, object>>();
        public void AddParam(string key, string value) => Params.Add(new KeyValuePair<string, object>(key, value));
        public void AddParam(string key, int value) => Params.Add(new KeyValuePair<string, object>(key, value));
        public override string ToString() => string.Join(", ", Params.Select(p => p.Key + "=" + p.Value));
    }

    public static class Analytics
    {
        /// <summary>Every event sent, in order: its name and parameters (RealPayment as "RealPayment" with its four values). Cleared on Engine.Reset.</summary>
        public static readonly List<(string name, CustomEventParams parameters)> Events = new List<(string, CustomEventParams)>();
        static Analytics() { Engine.Resetting += Events.Clear; }

        public static void CustomEvent(string eventName) => CustomEvent(eventName, new CustomEventParams());

        public static void CustomEvent(string eventName, CustomEventParams eventParams)
        {
            Events.Add((eventName, eventParams));
            Debug.Log($"[DevToDev] {eventName} {eventParams}");
        }

        public static void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            var p = new CustomEventParams();
            p.Params.Add(new KeyValuePair<string, object>("paymentId", paymentId));
            p.Params.Add(new KeyValuePair<string, object>("inAppPrice", inAppPrice));
            p.Params.Add(new KeyValuePair<string, object>("inAppName", inAppName));
            p.Params.Add(new KeyValuePair<string, object>("inAppCurrencyISOCode", inAppCurrencyISOCode));
            CustomEvent("RealPayment", p);
        }
    }
}
