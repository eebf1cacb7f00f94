/*
 * Sends point statistics to PlayFab and seeds every statistic with zero when the logged-in profile
 * lacks some of them. On enable it resolves the PlayFab manager, then listens to its login event
 * and to the statistics contract's update command; disabling clears both subscriptions. Each
 * successful upload executes UpdatePayload so the manager refreshes its player data.
 */
using System.Collections.Generic;
using SyvaNix.WelraTro.Managers;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SyvaNix.WelraTro.Cloud
{
    public class StatisticController : MonoBehaviour
    {
        /// <summary>
        /// The subscriptions attach only after the awaited resolve finishes, so login events or
        /// update commands raised before then are not observed.
        /// </summary>
        private async void OnEnable()
        {
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _playFab.OnLogin.Subscribe(_ => OnPlayFabLoginHandler()).AddTo(_lifeTimeDisposables);
            _contract = _playFab.Statistics;
            _contract.UpdateStatistics.Subscribe(UpdatePointsStatistics).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void OnPlayFabLoginHandler()
        {
            var playerProfile = _playFab.Payload.Value.PlayerProfile;

            // With no profile in the payload, the current values cannot be checked, so every
            // statistic is uploaded with zero.
            if (playerProfile == null)
            {
                UploadAllStatisticsValues();

                return;
            }

            var stats = _contract.GetOnlyLastVersionsOfStats(playerProfile.Statistics);

            // The count is compared with the enum size, so a profile holding 3 of 4 statistics
            // gets all 4 reset to zero, including the ones already present.
            if (stats == null || stats.Count != StatsCount)
            {
                UploadAllStatisticsValues();
            }
        }

        private void UpdatePointsStatistics(int points)
        {
            // When not logged in, the points are dropped rather than queued.
            if (!_playFab.IsLogged)
            {
                return;
            }

            var pointsStatistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = StatisticNameEnum.Daily_Points.ToString(),
                    Value = points
                },
                new StatisticUpdate
                {
                    StatisticName = StatisticNameEnum.Weekly_Points.ToString(),
                    Value = points
                },
                new StatisticUpdate
                {
                    StatisticName = StatisticNameEnum.Monthly_Points.ToString(),
                    Value = points
                },
                new StatisticUpdate
                {
                    StatisticName = StatisticNameEnum.Highscore.ToString(),
                    Value = points
                }
            };
            
            
            // Entries build up in the contract's shared list, and the request sends that same
            // list; after a failed call they stay, so the next update sends them again along with
            // the new ones.
            _contract.StatisticsForUpdate.AddRange(pointsStatistics);
            
            var requestValues = new UpdatePlayerStatisticsRequest
            {
                Statistics = _contract.StatisticsForUpdate
            };
            
            PlayFab.PlayFabClientAPI.UpdatePlayerStatistics(requestValues, result =>
            {
                Debug.Log("Successfully updated player points statistics!");
                // The pending list is cleared only on success, after which the manager refreshes
                // its payload.
                _contract.StatisticsForUpdate.Clear();
                _playFab.UpdatePayload.Execute();
            }, error => { Debug.LogError(error.ErrorMessage); });
        }

        private void UploadAllStatisticsValues()
        {
            var statsList = new List<StatisticUpdate>();

            // Adds one zero-valued entry for each enum value, named by its ToString text.
            foreach (var value in System.Enum.GetValues(typeof(StatisticNameEnum)))
            {
                statsList.Add(new StatisticUpdate()
                {
                    StatisticName = value.ToString(),
                    Value = 0
                });
            }

            PlayFab.PlayFabClientAPI.UpdatePlayerStatistics(
                new UpdatePlayerStatisticsRequest() {Statistics = statsList}, result =>
                {
                    Debug.Log("Successfully uploaded all statistics with default values!");
                    _playFab.UpdatePayload.Execute();
                },
                error => { Debug.LogError(error.ErrorMessage); });
        }

        /// <summary>
        /// Number of enum values, used as the expected number of statistics in the login check.
        /// </summary>
        private int StatsCount => System.Enum.GetValues(typeof(StatisticNameEnum)).Length;
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private List<StatisticUpdate> _toSendStatistics;
        private CPlayFabManager _playFab;
        private CStatisticController _contract;
    }
}
