/*
 * Checks the service container and the scenario plumbing on their own. ResolveAsync waits until a
 * contract is registered. Disposing a registration removes just that entry and leaves a later one.
 * A scenario subscribed to a reactive command runs once for each Execute, with its value.
 */
using System.Collections.Generic;
using Common;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ResolveAsyncCompletesWhenTheContractIsRegistered()
        {
            using var world = new World(boot: false);
            var owner = new GameObject().transform;
            var early = App.Common.ResolveAsync<CConfig>();
            // Nothing is registered yet, so the awaiter stays pending.
            Assert.False(early.IsCompleted);

            var config = owner.Get<CConfig>();
            App.Common.Register(config);

            // Registering completes the earlier wait with the same instance, and later requests
            // resolve at once.
            Assert.Same(config, early.GetResult());
            Assert.Same(config, App.Common.ResolveAsync<CConfig>().GetResult());
            Assert.Same(config, owner.Get<CConfig>());
        }

        [Fact]
        public void DisposingARegistrationRemovesOnlyItsOwnContract()
        {
            using var world = new World(boot: false);
            var first = new GameObject().transform.Get<CConfig>();
            var second = new GameObject().transform.Get<CConfig>();
            var firstRegistration = App.IngameVisibleOnly.Register(first);
            var secondRegistration = App.IngameVisibleOnly.Register(second);

            firstRegistration.Dispose();
            // With the first removed, the second still answers, so disposal takes out only its own
            // entry and not everything of that type.
            Assert.Same(second, App.IngameVisibleOnly.Resolve<CConfig>());

            secondRegistration.Dispose();
            Assert.Null(App.IngameVisibleOnly.Resolve<CConfig>());
            // Common doesn't return it either, since the entries were registered only in
            // IngameVisibleOnly.
            Assert.Null(App.Common.Resolve<CConfig>());
        }

        [Fact]
        public void AScenarioRunsEachTimeItsCommandFires()
        {
            var command = new ReactiveCommand<bool>();
            var scenario = new Recorder();
            command.SubscribeScenario(scenario);

            command.Execute(true);
            command.Execute(false);

            Assert.Equal(new[] { true, false }, scenario.Runs);
        }

        /// <summary>
        /// Records each argument that Run receives, in order.
        /// </summary>
        sealed class Recorder : Scenario<bool>
        {
            public readonly List<bool> Runs = new List<bool>();
            public override void Run(bool p) => Runs.Add(p);
        }
    }
}
