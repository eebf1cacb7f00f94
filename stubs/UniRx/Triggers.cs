// Replacement for UniRx.Triggers' trigger observables: a hidden relay on the GameObject turns its OnTrigger* messages into streams.
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component) => Relay(component, r => r.enter);
        public static IObservable<Collider> OnTriggerStayAsObservable(this Component component) => Relay(component, r => r.stay);
        public static IObservable<Collider> OnTriggerExitAsObservable(this Component component) => Relay(component, r => r.exit);

        static IObservable<Collider> Relay(Component component, Func<ObservableTriggerTrigger, Subject<Collider>> pick)
        {
            if (component == null) return System.Reactive.Linq.Observable.Empty<Collider>();
            var go = component.gameObject;
            return pick(go.GetComponent<ObservableTriggerTrigger>() ?? go.AddComponent<ObservableTriggerTrigger>());
        }
    }

    /// <summary>Added once per GameObject; receives the physics messages sent to that object (and so to its body's object).</summary>
    internal sealed class ObservableTriggerTrigger : MonoBehaviour
    {
        internal readonly Subject<Collider> enter = new Subject<Collider>(), stay = new Subject<Collider>(), exit = new Subject<Collider>();
        void OnTriggerEnter(Collider other) => Durable.Raise(() => enter.OnNext(other));
        void OnTriggerStay(Collider other) => Durable.Raise(() => stay.OnNext(other));
        void OnTriggerExit(Collider other) => Durable.Raise(() => exit.OnNext(other));
        void OnDestroy() { enter.OnCompleted(); stay.OnCompleted(); exit.OnCompleted(); }
    }
}
