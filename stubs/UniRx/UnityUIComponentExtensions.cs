// Replacement for UniRx's UnityUIComponentExtensions: UI events as observables, and text binding.
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Rx.Create<Unit>(o =>
            {
                UnityAction h = () => Durable.Raise(() => o.OnNext(Unit.Default));
                button.onClick.AddListener(h);
                return () => button.onClick.RemoveListener(h);
            });

        /// <summary>The toggle's current value on subscribe, then each change.</summary>
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => WithCurrent(() => toggle.isOn, toggle.onValueChanged);

        /// <summary>The field's current text on subscribe, then each change.</summary>
        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField) =>
            WithCurrent(() => inputField.text, inputField.onValueChanged);

        public static IObservable<string> OnEndEditAsObservable(this InputField inputField) => Listen(inputField.onEndEdit);

        public static IDisposable SubscribeToText(this IObservable<string> source, Text text) =>
            System.ObservableExtensions.Subscribe(source, x => text.text = x);

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text) =>
            System.ObservableExtensions.Subscribe(source, x => text.text = x?.ToString());

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text, Func<T, string> selector) =>
            System.ObservableExtensions.Subscribe(source, x => text.text = selector(x));

        static IObservable<T> Listen<T>(UnityEvent<T> ev) =>
            Rx.Create<T>(o =>
            {
                UnityAction<T> h = v => Durable.Raise(() => o.OnNext(v));
                ev.AddListener(h);
                return () => ev.RemoveListener(h);
            });

        static IObservable<T> WithCurrent<T>(Func<T> current, UnityEvent<T> ev) =>
            Rx.Create<T>(o =>
            {
                Durable.Raise(() => o.OnNext(current()));
                return Listen(ev).Subscribe(o);
            });
    }
}
