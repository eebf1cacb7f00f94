using UniRx;

namespace App
{
    /// <summary>
    /// Events that any part of the game may raise or watch.
    /// </summary>
    public static class SharedEvents
    {
        public static readonly ReactiveCommand OnAnyPlayerLevelChanged = new ReactiveCommand();
    }
}
