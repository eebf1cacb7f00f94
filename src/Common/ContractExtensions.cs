using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common;
using UniRx;
using UnityEngine;

/// <summary>
/// Gives each owner its own contract of a type, made on first request and kept for later ones, and
/// runs scenarios from commands.
/// </summary>
public static class ContractExtensions
{
    private static readonly ConditionalWeakTable<Component, Dictionary<Type, Contract>> Owned =
        new ConditionalWeakTable<Component, Dictionary<Type, Contract>>();

    public static T Get<T>(this Component owner) where T : Contract<T>, new()
    {
        var contracts = Owned.GetOrCreateValue(owner);
        if (!contracts.TryGetValue(typeof(T), out var contract))
            contracts[typeof(T)] = contract = Contract.Create<T>();
        return (T)contract;
    }

    public static IDisposable SubscribeScenario<T>(this IObservable<T> command, Scenario<T> scenario) =>
        command.Subscribe(scenario.Run);
}
