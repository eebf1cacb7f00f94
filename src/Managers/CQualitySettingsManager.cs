/*
 * Declares three input commands, one carrying MapSetupData for a map-setup check and two plain
 * signals for menu and game loading, with no logic of its own.
 */
using Common;
using UniRx;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Managers
{
    public class CQualitySettingsManager : Contract<CQualitySettingsManager>
    {
        [Input]
        public readonly ReactiveCommand<MapSetupData> CheckMapSetup = new ();

        [Input]
        public readonly ReactiveCommand OnLoadMenu = new ();

        [Input]
        public readonly ReactiveCommand OnLoadGame = new ();
    }
}
