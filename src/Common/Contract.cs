using System;

namespace Common
{
    /// <summary>
    /// Base of every contract: a plain object of reactive inputs and outputs that a manager fills and
    /// registers, and that other code resolves. Input and Output mark which side writes a member.
    /// </summary>
    public abstract class Contract
    {
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
        public sealed class InputAttribute : Attribute { }

        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
        public sealed class OutputAttribute : Attribute { }

        /// <summary>
        /// Called once when the contract is created; sub-contracts are made here.
        /// </summary>
        protected virtual void Initialize() { }

        internal static T Create<T>() where T : Contract, new()
        {
            var contract = new T();
            contract.Initialize();
            return contract;
        }
    }

    public abstract class Contract<T> : Contract where T : Contract<T>, new()
    {
        public TSub GetSub<TSub>() where TSub : Contract<TSub>, new() => Create<TSub>();
    }

    /// <summary>
    /// A flow that runs each time the command it is subscribed to fires.
    /// </summary>
    public abstract class Scenario<TParam>
    {
        public abstract void Run(TParam p);
    }
}
