/*
 * Starts a match after the Loading menu is shown. It loads the chosen scene and builds the map and
 * the player, then spawns bots according to config and turns on the in-game managers and systems.
 * Finally it opens the game screen and runs the match, or routes a first-time player through the
 * gameplay info check. Each step waits on the one before it.
 */
using SyvaNix.WelraTro.Cloud;
using App;
using Common;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using DevToDev;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Scenarios
{
    public class StartGameScenario : Scenario<Unit>
    {
        /// <summary>
        /// Because this is async void, the caller gets control back at the first await and cannot
        /// observe any exceptions thrown later.
        /// </summary>
        public override async void Run(Unit noParams)
        {
            var main            = App.Common.Resolve<CMain>();
            var uiManager       = App.Common.Resolve<CUIManager>();
            var config          = App.Common.Resolve<CConfig>();
            var userData        = App.Common.Resolve<CUserDataManager>();

            uiManager.CloseCurrentMenu.Execute(false);
            uiManager.ShowMenu.Execute( Menus.Loading );
            uiManager.LoadInGameWindows.Execute();

            // The scene is decided before the load starts, and the map and object managers are
            // resolved only after the load is requested.
            var gameScene   = GetGameScene(userData, config);

            // Load ingame scene
            main.Scenes.Load.Execute( gameScene );

            var mapManager  = App.Common.Resolve<CMapManager>();
            var objectManager = App.Common.Resolve<CObjectManager>();

            // Map initialization is awaited before the player is created and spawned.
            await mapManager.InitMap();

            // Generate player
            var playerManager = App.Common.Resolve<CPlayerManager>();

            // - instantiate player avatar
            var playerObject = objectManager.CreatePlayer();

            mapManager.SpawnPlayer.Execute( playerObject );
            // SelfPlayer is read for the skin analytics event only after InitPlayer has run.
            playerManager.InitPlayer.Execute( playerObject );

            var skinEventParams = new CustomEventParams();
            skinEventParams.AddParam("int", (int)playerManager.SelfPlayer.Value.SkinType.Value);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_GET_SKIN, skinEventParams);

            if( config.Core.Bots.Enabled )
            {
                // With skill-based spawning, one scheme derived from the stored difficulty level
                // decides the bots. Otherwise one bot batch is created for each type listed in
                // config.
                if( config.Core.Bots.SpawnAccordingToUserSkill )
                {
                    if (config.Core.Bots.LogDifficultyLevels)
                    {
                        Debug.LogError("DIFFICULTY: " + userData.DifficultyLevel.Value);
                    }
                    var botScheme = BotsHelper.GetSchemeByLevel(userData.DifficultyLevel.Value);
                    playerManager.CreateBotsByDifficulties.Execute( botScheme );
                }
                else
                {
                    config.Core.Bots.Types.ForEach( type => {
                        playerManager.CreateBotPlayersByType.Execute( type );
                    } );
                }
            }

            mapManager.InitMapObjects.Execute();
            App.Common.Resolve<CQualitySettingsManager>().CheckMapSetup
                .Execute(mapManager.Data.Value.SetupData);
            App.Common.Resolve<CCameraManager>().SetGameCamera.Execute(playerObject.transform);

            main.SetIngameManagersActive.Execute(true);
            // Resolved only after the in-game managers are activated on the line before, and
            // awaited so that InitEntitiesStorage runs on a live instance.
            var matchManager = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            // Init game
            matchManager.InitEntitiesStorage.Execute();
            main.SetIngameSystemsActive.Execute( true );

            // Two one-second pauses surround a forced garbage collection while the Loading menu is
            // still visible.
            await System.TimeSpan.FromSeconds(1);
            System.GC.Collect();
            await System.TimeSpan.FromSeconds(1);

            uiManager.CloseCurrentMenu.Execute(false);

            // Show main screen with tutorial elements over it
            if ( !userData.InformedAboutGameplay.Value )
            {
                // This call is not awaited, so the theme and the start event below fire before the
                // gameplay info check finishes.
                TryShowInfoAboutGameplay();
            }
            else
            {
                uiManager.ShowMenu.Execute(Menus.GameMain);
                matchManager.RunMatch.Execute();
            }

            App.Common.Resolve<CAudio>().PlayGameTheme.Execute();

            Analytics.CustomEvent(DevToDevEvents.PLAYER_START_GAME);
        }

        private Scenes GetGameScene( CUserDataManager userData, CConfig config )
        {
            // A dev override in config takes priority over the map the user selected.
            return config.Dev.OverrideGameScene ? config.Dev.GameScene : userData.SelectedMap.Value;
        }

        /// <summary>
        /// Players with at least one win or at least three matches played skip the FAQ. For
        /// example, 0 wins and 3 played marks the user as informed, saves, and runs the match. With
        /// 0 wins and 2 played, the FAQ is shown and the match is not started here.
        /// </summary>
        private async void TryShowInfoAboutGameplay()
        {
            var uiManager = App.Common.Resolve<CUIManager>();

            // A missing payload or profile yields null stats, which leads straight to the FAQ.
            var stats = App.Common.Resolve<CPlayFabManager>().Payload.Value?.PlayerProfile?.Statistics;
            
            if( stats != null && stats.Count > 0 )
            {
                var wins = stats
                    .Find(s => s.Name == StatisticNameEnum.Total_MatchesWins.ToString());
                var played = stats.Find(s => s.Name == StatisticNameEnum.Total_MatchesPlayed.ToString());

                if( (wins != null && wins.Value >= 1) || (played != null && played.Value >= 3) )
                {
                    var userData = App.Common.Resolve<CUserDataManager>();
                    userData.InformedAboutGameplay.Value = true;
                    userData.SaveUserData.Execute();
                    
                    uiManager.ShowMenu.Execute(Menus.GameMain);
                    var match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
                    match.RunMatch.Execute();
                    return;
                }
            }
            uiManager.FAQ.Show.Execute(true);
        }
    }
}
