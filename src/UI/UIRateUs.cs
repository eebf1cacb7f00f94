/*
 * Shows a rate-the-game prompt and decides when it should appear. NeedToShowRateUs checks the
 * player's stored rating flag, then compares two match statistics from the PlayFab profile payload
 * with a stored next-request match count. CalcNextRequest runs whenever the panel starts hiding
 * and moves that count five matches past the current total. The button opens the store page,
 * records the rating, saves and closes the menu, so later checks return false.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Managers;
using PlayFab.ClientModels;
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIRateUs : UIBase
    {
        [SerializeField]
        private Button _actionButton;

        /// <summary>
        /// Holds the button subscription. OnDisable clears it so that each enable adds one fresh
        /// subscription instead of stacking them.
        /// </summary>
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

        private CUserDataManager _userData;
        private CPlayFabManager _playFab;

        private async void OnEnable()
        {
            _actionButton
                .OnClickAsObservable()
                .Subscribe(_ =>
                {
                    OnRateUsButtonClick();
                })
                .AddTo(_lifeTimeDisposables);

            // The managers are resolved after subscribing. NeedToShowRateUs resolves them itself
            // if they are still null.
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _userData = await App.Common.ResolveAsync<CUserDataManager>();
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // A false pauseStatus means the app has resumed, for example after the store page
            // opened by the button. Only then is this menu closed, and only if it is still the
            // current menu.
            if (!pauseStatus && UIManager.CurrentMenuType.Value == Menus.RateUs)
            {
                UIManager.CloseCurrentMenu.Execute(true);
            }
        }

        #region overrides

        protected override Task OnHideBegin()
        {
            // This runs on every hide, whether or not the player rated, so each close pushes the
            // next prompt five matches ahead.
            CalcNextRequest();
            return Task.CompletedTask;
        }

        private void OnRateUsButtonClick()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=burger.io");
            // Once this is set, NeedToShowRateUs returns false at its first check.
            _userData.PlayerGaveRating.Value = true;
            _userData.SaveUserData.Execute();
            UIManager.CloseCurrentMenu.Execute(true);
        }
        #endregion

        /// <summary>
        /// Nedd to show rate window?
        /// </summary>
        public async Task<bool> NeedToShowRateUs()
        {
            if (_userData == null)
                _userData = await App.Common.ResolveAsync<CUserDataManager>();
            if (_playFab == null)
                _playFab = await App.Common.ResolveAsync<CPlayFabManager>();

            if (_userData.PlayerGaveRating.Value)
                return false;

            // A missing payload, profile or statistics list yields null, and the method falls
            // through to false.
            var statistics = _playFab.Payload.Value?.PlayerProfile?.Statistics;
            if (statistics != null)
            {
                var statisticWins = statistics.Find(s => s.Name == StatisticNameEnum.Total_MatchesWins.ToString());
                var statisticMatches = statistics.Find(s => s.Name == StatisticNameEnum.Total_MatchesPlayed.ToString());
                if (statisticWins != null && statisticMatches != null)
                {
                    // 1-st conditional
                    if (_userData.NextRequestAboutRateUs.Value == 0)
                    {
                        // Example: 1 win after 2 matches returns true, but 1 win after 1 match
                        // does not.
                        if (statisticWins.Value >= 1 && statisticMatches.Value >= 2)
                        {
                            Debug.Log("First win! Try to show \"RATE US\"");
                            return true;
                        }
                        // if player play 5 times without wins
                        else if (statisticWins.Value == 0 && statisticMatches.Value == 5)
                        {
                            Debug.Log("Played matches without wins = 5. Try to show \"RATE US\".");
                            return true;
                        }
                        // player play less than 5 times without wins - do nothing.
                    }
                    // NextRequestAboutRateUs == totalMatches
                    else if (_userData.NextRequestAboutRateUs.Value == statisticMatches.Value)
                    {
                        Debug.Log("Try to show \"RATE US\" every fifth match.");
                        return true;
                    }
                }
            }

            return false;
        }

        private void CalcNextRequest()
        {
            var statistics = _playFab.Payload.Value?.PlayerProfile?.Statistics;
            // If the payload, profile or statistic is missing, the chain yields null and the
            // method returns without saving.
            var statisticMatches = statistics?.Find(s => s.Name == StatisticNameEnum.Total_MatchesPlayed.ToString());

            if (statisticMatches == null)
                return;

            // Example: 7 matches played stores 12 and saves it immediately.
            _userData.NextRequestAboutRateUs.Value = statisticMatches.Value + 5;
            _userData.SaveUserData.Execute();
        }
    }
}
