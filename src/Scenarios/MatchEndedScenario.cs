/*
 * Closes out a match: it notifies the player manager, records the result, disables in-game systems
 * and counts a victory or a defeat. With results shown, it increments the saved match count,
 * stores the map and mode, refreshes connectivity and opens the match-ended menu. Without results,
 * it saves user data and loads the menu with the MatchExit referrer. Map objects are deinitialized
 * at the end on both paths.
 */
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using Common;

namespace SyvaNix.WelraTro.Scenarios
{
    public class MatchEndedScenario : Scenario<bool>
    {
        public override void Run(bool showResults)
        {
            CUIManager uiManager = App.Common.Resolve<CUIManager>();
            CMatchManager matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
            CUserDataManager userData = App.Common.Resolve<CUserDataManager>();
            CConfig config = App.Common.Resolve<CConfig>();
            var playerMgr = App.Common.Resolve<CPlayerManager>();

            playerMgr.OnMatchEnded.Execute();
            playerMgr.SetLastMatchResult.Execute(matchManager.SelfMatchResults.Value);

            CMain main = App.Common.Resolve<CMain>();
            main.SetIngameSystemsActive.Execute(false);
            uiManager.CloseCurrentMenu.Execute(false);

            // Leaving without results always counts as a defeat, whatever the place.
            if (showResults && matchManager.SelfMatchResults.Value.Place == 1)
                userData.AddVictory.Execute();
            else 
                userData.AddDefeat.Execute();

            if (showResults)
            {
                // The menu loader uses this count for its every-third-match skin offer and its
                // gold-per-match report.
                SaveSystem.IncAndSaveMatchCount();
                SaveSystem.SaveMatchData(new PlayerMatchData { Map = userData.SelectedMap.Value, Mode = userData.SelectedMode.Value });

                App.Common.Resolve<CNetworkManager>().UpdateConnectionStatus.Execute(config.Core.DurationCheckOnMatchEnded);
                uiManager.ShowMenu.Execute(Menus.MatchEnded);
                if (!userData.FirstMatchPlayed.Value)
                    userData.FirstMatchPlayed.Value = true;
                if (!userData.ShowButtonsInMainMenu.Value) 
                    userData.ShowButtonsInMainMenu.Value = true;
                
                userData.SaveUserData.Execute();
            }
            else
            {
                if (!userData.ShowButtonsInMainMenu.Value) 
                    userData.ShowButtonsInMainMenu.Value = true;
                
                userData.SaveUserData.Execute();
                
                main.MenuScenarios.Load.Execute(LoadMenuReferrer.MatchExit);
            }
            App.Common.Resolve<CMapManager>().DeinitMapObjects.Execute();
        }
    }
}
