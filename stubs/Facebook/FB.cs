// Stand-in for the Facebook SDK (Facebook.Unity): Init succeeds at once and is counted.
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>How many times Init was called. Cleared on Engine.Reset.</summary>
        public static int InitCalls { get; private set; }
        static FB() { Engine.Resetting += () => { IsInitialized = false; InitCalls = 0; }; }

        public static void Init()
        {
            InitCalls++;
            IsInitialized = true;
            Debug.Log("[Facebook stand-in] initialized");
        }
    }
}
