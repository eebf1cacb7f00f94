/*
 * Builds the mission progress list published through the contract by pairing each configured
 * mission with the latest version of its matching player statistic. The list is recomputed on
 * login when the payload has a profile, and on every payload change whose profile carries
 * statistics. Each run builds a new list instead of editing the previous one. OnEnable must finish
 * resolving both services before either handler is subscribed.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using Common;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class MissionController : MonoBehaviour
    {
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private List<Mission> _missions;
        private CMissionController _contract;
        private CMain _main;
        private CPlayFabManager _playFab;

        private async void OnEnable()
        {
            _main = await App.Common.ResolveAsync<CMain>();
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();

            _contract = _playFab.Missions;

            _playFab.OnLogin.Subscribe(unit =>
            {
                //Called after we recieved profile with statistics
                if (_playFab.Payload.Value.PlayerProfile == null) return;
                
                GetMissionsProgress(_playFab.Payload.Value.PlayerProfile.Statistics);
            })
            .AddTo(_lifeTimeDisposables);
            
            _playFab.Payload.Subscribe(OnPayloadChangedHandler)
                .AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void OnPayloadChangedHandler(GetPlayerCombinedInfoResultPayload payload)
        {
            if (payload?.PlayerProfile?.Statistics != null)
            {
                GetMissionsProgress(payload.PlayerProfile?.Statistics);
            }
        }

        private void GetMissionsProgress(List<StatisticModel> stats)
        {
            _missions = new List<Mission>();
            // Iterates the mission definitions from CMain; MissionsData must already hold a value
            // whenever a handler runs.
            foreach (var missionDataElement in _main.MissionsData.Value.missions)
            {
                var mission = new Mission();
                mission.Id = missionDataElement.MissionId;
                mission.Description = missionDataElement.Description;
                
                // The latest-version filter runs once per mission over the full statistics list. A
                // statistic missing from the profile leaves currentStat null and progress 0.
                var currentStat = _playFab.Statistics.GetOnlyLastVersionsOfStats(stats)
                    .Find(s => s.Name == missionDataElement.MatchingStat.ToString());
                
                // The matched name and the configured name are equal after the Find. If parsing
                // fails, statName gets the enum's default value.
                Enum.TryParse(currentStat != null ? currentStat.Name : missionDataElement.MatchingStat.ToString(), out StatisticNameEnum statName);
                mission.MatchingStat = statName;
                mission.CurrentProgress = currentStat != null ? currentStat.Value : 0;
                mission.RequiredValueForCompleted = missionDataElement.RequiredValueToCompleted;
                mission.RewardId = missionDataElement.RewardId;
                
                _missions.Add(mission);
            }

            // A new list instance is assigned on every run, so subscribers receive it even when
            // the mission data is unchanged.
            _contract.MissionsProgress.Value = _missions;
        }
    }
}
