/*
 * Drives the move into the main menu: it shows the loading screen, waits for the network check and
 * the login attempt to settle, turns off in-game managers and systems, and loads the menu scene.
 * After that it either runs a version check (on app start) or reports match stats (otherwise).
 * Each wait awaits the first matching value of a reactive stream, so the steps run strictly in
 * order across frames. The skin helpers read the store catalog and pick a random skin to open in
 * the store after a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using Common;
using I2.Loc;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Scenarios
{
    public class LoadMenuScenario : Scenario<LoadMenuReferrer>
    {
        /// <summary>
        /// Being async void, the caller cannot await it or observe its exceptions. The referrer
        /// decides which branch runs once the menu scene is ready.
        /// </summary>
        public override async void Run(LoadMenuReferrer referrer)
        {
            var uiManager = await App.Common.ResolveAsync<CUIManager>();
            var main = App.Common.Resolve<CMain>();
            var config = App.Common.Resolve<CConfig>();
            uiManager.ShowMenu.Execute(Menus.Loading);

            var network = await App.Common.ResolveAsync<CNetworkManager>();
            if (network.InternetStatus.Value == NetworkManager.InternetStatus.None)
            {
                // Waiting for the internet check to finish
                network.UpdateConnectionStatus.Execute(config.Core.DurationCheckOnLoadMenu);
                // Resumes on the first status other than None, whether connected or not.
                await network.InternetStatus.Where(s => s != NetworkManager.InternetStatus.None).First();
            }
            
            var playfab = await App.Common.ResolveAsync<CPlayFabManager>();
            // Continues once the login attempt has any outcome, successful or not.
            // IsAppVersionPlayable later checks IsLogged to choose between remote and cached data.
            await playfab.LoginState.Where(state => state != PlayFabManager.LoginState.None).First();

            main.SetIngameManagersActive.Execute(false);
            main.SetIngameSystemsActive.Execute(false);

            // Waiting 2 frames
            await Observable.IntervalFrame(2).First();

            // The load is requested by command, and completion is detected when Progress reaches
            // 1. Only then are the menu camera and menu audio set up.
            main.Scenes.Load.Execute(Managers.Scenes.Menu);
            await main.Scenes.Progress.Where(val => val >= 1).First();

            App.Common.Resolve<CCameraManager>().SetMenuCamera.Execute();

            var audio = await App.Common.ResolveAsync<CAudio>();
            audio.PlayMenuTheme.Execute();

            if (referrer == LoadMenuReferrer.Start)
            {
                (await App.Common.ResolveAsync<CNotificationManager>()).ScheduleNew24hNotification.Execute();
            
                // If the version is too old, the popup ends the flow here. The return skips
                // loading the menu windows and closing the loading menu.
                if (!IsAppVersionPlayable(playfab)) 
                {
                    uiManager.ShowInfoPopup.Execute(new PopupData
                    {
                        informationMessage = LocalizationManager.GetTranslation("Лист1/STR_FORCE_UPDATE"),
                        okButtonAction = () =>
                        {
                            // Opening the store page is attached to the quitting event so that it
                            // runs while the application shuts down after Quit.
                            Application.quitting += () => Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
                            Application.Quit();
                        }
                    });
                    return;
                }
            }
            else
            {
                // Entries other than Start report the saved income together with the saved match
                // count.
                StatsManager.SendGoldPerMatch(SaveSystem.LoadIncome(), SaveSystem.LoadMatchCount());
            }

            uiManager.LoadInMenuWindows.Execute();
            uiManager.CloseCurrentMenu.Execute(false);

            var userData = await App.Common.ResolveAsync<CUserDataManager>();

            // The comics are shown until ComicsViewed is true. This method never sets that flag.
            if (!userData.ComicsViewed.Value)
                uiManager.Comics.Show.Execute();
            else
                uiManager.ShowMenu.Execute(Menus.MainMenu);

            StatsManager.CheckMissions();

            // The skin offer appears only after a finished match and while the network status
            // reads Connected.
            if (referrer == LoadMenuReferrer.MatchFinish && network.InternetStatus.Value == NetworkManager.InternetStatus.Connected)
                CheckShowSkinsWindow(userData, uiManager);
        }

        /// <summary>
        /// Picks a skin to open in the store. A random unlocked, affordable, soft-currency skin
        /// wins if one exists. Otherwise the offer only appears when the saved match count is a
        /// multiple of three (6 shows it, 7 returns, 0 also shows it). In that case it prefers
        /// real-money skins whose state is before Buying and falls back to any catalog skin.
        /// </summary>
        private void CheckShowSkinsWindow(CUserDataManager userData, CUIManager uiManager)
        {
            var items = BuildSkinItems();
            if (items == null || items.Count == 0) return;

            var affordableSkins = items.Where(s => s.State == ItemStoreState.Unlocked && s.Price <= userData.SoftCurrency.Value && !s.IsOnlyForRealMoney).ToList();

            if (affordableSkins.Count > 0)
            {
                uiManager.HideCurrentMenu.Execute();
                uiManager.Store.ShowSkinsAndSelect.Execute(affordableSkins.RandomElement().Id);
            }
            else
            {
                if(SaveSystem.LoadMatchCount() % 3 != 0) 
                    return;

                var realMoneySkins = items.Where(s => s.IsOnlyForRealMoney && s.State < ItemStoreState.Buying).ToList();

                uiManager.HideCurrentMenu.Execute();

                if (realMoneySkins.Count > 0)
                    uiManager.Store.ShowSkinsAndSelect.Execute(realMoneySkins.RandomElement().Id);
                else
                    uiManager.Store.ShowSkinsAndSelect.Execute(items.RandomElement().Id);
            }
        }
        
        /// <summary>
        /// Wraps each catalog entry whose ItemClass is SkinItem in an initialized SkinItem. Returns
        /// null when the catalog or its value is missing, and an empty list when there are no
        /// skins.
        /// </summary>
        private List<SkinItem> BuildSkinItems()
        {
            var itemPreviews = App.Common.Resolve<CPlayFabManager>().Store.CatalogItems?.Value?.FindAll(ip => ip.ItemClass == "SkinItem");
            if (itemPreviews is null) return null;

            var skinItems = new List<SkinItem>();
            foreach (ItemPreview itemPreview in itemPreviews)
            {
                var skinItem = new SkinItem();
                skinItem.Init(itemPreview);
                skinItems.Add(skinItem);
            }
            return skinItems;
        }
        
        /// <summary>
        /// When logged in, the minimum version comes from the LowestPlayableVersion title data and
        /// is cached locally. When offline, the cached value is used instead, and if nothing is
        /// cached the app counts as playable.
        /// </summary>
        private bool IsAppVersionPlayable(CPlayFabManager playfab)
        {
            bool isPlayable;
            Tuple<int, int, int> currVersion = Utils.ParseVersion(Application.version);

            if (playfab.IsLogged)
            {
                Tuple<int, int, int> lowestPlayable = Utils.ParseVersion(playfab.Payload.Value.TitleData["LowestPlayableVersion"]);
                isPlayable = Utils.IsVersionPlayable(lowestPlayable, currVersion);
                SaveSystem.SaveLowestPlayableVersion(lowestPlayable);
            }
            else
            {
                Tuple<int, int, int> lowestPlayable = SaveSystem.LoadLowestPlayableVersion();
                isPlayable = lowestPlayable == null ? true : Utils.IsVersionPlayable(lowestPlayable, currVersion);
            }

            return isPlayable;
        }
    }
}
