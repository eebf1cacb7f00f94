using System;
using System.Collections.Generic;
using UniRx;

namespace App
{
    /// <summary>
    /// One scope of registered contracts, one per type: the last registration wins, and disposing a
    /// registration removes the contract only while it is still the registered one.
    /// </summary>
    internal sealed class Container
    {
        private readonly Dictionary<Type, object> _contracts = new Dictionary<Type, object>();
        private readonly Dictionary<Type, List<Action<object>>> _waiters = new Dictionary<Type, List<Action<object>>>();

        public IDisposable Register<T>(T contract)
        {
            _contracts[typeof(T)] = contract;
            if (_waiters.Remove(typeof(T), out var waiters))
                foreach (var waiter in waiters) waiter(contract);

            return Disposable.Create(() =>
            {
                if (_contracts.TryGetValue(typeof(T), out var current) && ReferenceEquals(current, contract))
                    _contracts.Remove(typeof(T));
            });
        }

        public T Resolve<T>() => _contracts.TryGetValue(typeof(T), out var contract) ? (T)contract : default;

        public AsyncSubject<T> ResolveAsync<T>()
        {
            var result = new AsyncSubject<T>();
            void Complete(object contract)
            {
                result.OnNext((T)contract);
                result.OnCompleted();
            }

            if (_contracts.TryGetValue(typeof(T), out var registered))
                Complete(registered);
            else
            {
                if (!_waiters.TryGetValue(typeof(T), out var waiters)) _waiters[typeof(T)] = waiters = new List<Action<object>>();
                waiters.Add(Complete);
            }
            return result;
        }
    }

    /// <summary>
    /// Contracts that live as long as the game.
    /// </summary>
    public static class Common
    {
        private static Container Contracts = new Container();
        public static IDisposable Register<T>(T contract) => Contracts.Register(contract);
        public static T Resolve<T>() => Contracts.Resolve<T>();
        public static AsyncSubject<T> ResolveAsync<T>() => Contracts.ResolveAsync<T>();
    }

    /// <summary>
    /// Contracts that exist only while a match is shown.
    /// </summary>
    public static class IngameVisibleOnly
    {
        private static Container Contracts = new Container();
        public static IDisposable Register<T>(T contract) => Contracts.Register(contract);
        public static T Resolve<T>() => Contracts.Resolve<T>();
        public static AsyncSubject<T> ResolveAsync<T>() => Contracts.ResolveAsync<T>();
    }
}
