/*
 * Declares the reactive surface used to drive player and bot setup: input commands that take the
 * player's GameObject, a bot type, an array of bot difficulties, a match-end signal and a match
 * result to store, plus outputs for the local player's info, the list of bot AI components and the
 * last match result.
 */
using SyvaNix.WelraTro.Components;
using UniRx;
using UnityEngine;
using Common;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Use For init bots and player, listen all events about food/player eventing
    /// </summary>
    public class CPlayerManager : Contract<CPlayerManager>
    {
        [Input]
        public readonly ReactiveCommand<GameObject> InitPlayer = new ReactiveCommand<GameObject>();
        [Input]
        public readonly ReactiveCommand<BotTypeData> CreateBotPlayersByType = new ReactiveCommand<BotTypeData>();
        [Input]
        public readonly ReactiveCommand<BotDifficulty[]> CreateBotsByDifficulties = new ReactiveCommand<BotDifficulty[]>();
        [Input]
        public readonly ReactiveCommand OnMatchEnded = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand<PlayerMatchResult> SetLastMatchResult = new ReactiveCommand<PlayerMatchResult>();

        [Output]
        public readonly ReactiveProperty<PlayerInfoComponent> SelfPlayer = new ReactiveProperty<PlayerInfoComponent>();
        [Output]
        public readonly ReactiveCollection<BotAiComponent> AllBots = new ReactiveCollection<BotAiComponent>();
        /// <summary>
        /// Unlike the other members this is neither readonly nor initialised here, so it stays null
        /// until something assigns it.
        /// </summary>
        [Output]
        public ReadOnlyReactiveProperty<PlayerMatchResult> LastMatchResults;
    }
}
