/*
 * Answers leaderboard requests from the contract by calling the PlayFab client API and writing the
 * returned entries into the contract's output properties. OnEnable resolves the PlayFab manager
 * asynchronously, then subscribes to both input commands. OnDisable clears those subscriptions.
 * Both request kinds share the last requested statistic name, so a reply is dropped if a request
 * for a different statistic was made after it was sent.
 */
using System;
using SyvaNix.WelraTro.Managers;
using Common;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class LeaderboardController : MonoBehaviour
    {
        [SerializeField] private int _maxResultsCount;
        [SerializeField] private PlayerProfileViewConstraints _profileViewConstraintsForLeaderboard;
        
        /// <summary>
        /// Shared by both request kinds, so a newer top-list request also discards a pending
        /// around-player reply for another statistic.
        /// </summary>
        private StatisticNameEnum _currentStatName;

        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private CPlayFabManager _playFab;
        private CLeaderboardController _contract;

        private async void OnEnable()
        {
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _contract = _playFab.Leaderboard;
            
            _contract.GetLeaderboard
                .Subscribe(GetLeaderboard)
                .AddTo(_lifeTimeDisposables);

            _contract.GetLeaderboardAroundPlayer
                .Subscribe(GetLeaderboardAroundPlayer)
                .AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            // Clear disposes the subscriptions but keeps the composite usable, so the next
            // OnEnable can add new ones.
            _lifeTimeDisposables.Clear();
        }

        private void GetLeaderboard(StatisticNameEnum statName)
        {
            _currentStatName = statName;

            var request = new GetLeaderboardRequest
            {
                MaxResultsCount = _maxResultsCount,
                StatisticName = statName.ToString(),
                ProfileConstraints = _profileViewConstraintsForLeaderboard
            };
            
            PlayFabClientAPI.GetLeaderboard(request,
                (result) =>
                {
                    // If GetLeaderboard(A) is followed by GetLeaderboard(B), the reply for A is
                    // ignored and only B's list is published.
                    if (_currentStatName != statName) return;
                    
                    _contract.Leaders.Value = result.Leaderboard;
                },
                error => { Debug.LogError(error.GenerateErrorReport()); });
        }

        private void GetLeaderboardAroundPlayer(StatisticNameEnum statName)
        {
            _currentStatName = statName;

            var request = new GetLeaderboardAroundPlayerRequest
            {
                MaxResultsCount = 2, // Hardcoded so leaderboard around player always show player
                StatisticName = statName.ToString(),
                ProfileConstraints = _profileViewConstraintsForLeaderboard
            };

            PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
                (result) =>
                {
                    // Same stale-reply check as above, applied to the around-player list.
                    if (_currentStatName != statName) return;

                    _contract.LeadersAroundPlayer.Value = result.Leaderboard;
                },
                error => { Debug.LogError(error.GenerateErrorReport()); });
        }
    }
}
