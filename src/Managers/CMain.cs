/*
 * Describes the app-level contract that other code uses to request scene loads and menu and game
 * flows, and to toggle in-game managers and systems; it also exposes item and mission data. Its
 * three nested contracts are fetched in Initialize and held in read-only properties, so callers
 * reach them through this contract.
 */
using UniRx;
using Common;
using SyvaNix.WelraTro.Data;

namespace SyvaNix.WelraTro.Managers
{
    public class CMain : Contract<CMain>
    {
        public class CScenes : Contract<CScenes>
        {
            /// <summary>
            /// Load carries the requested scene, while the three outputs below carry scenes and a
            /// float progress value to listeners.
            /// </summary>
            [Input]
            public readonly ReactiveCommand<Scenes>         Load            = new ReactiveCommand<Scenes>();

            [Output]
            public readonly ReactiveCommand<Scenes>         OnBeginLoading  = new ReactiveCommand<Scenes>();

            [Output]
            public readonly ReactiveProperty<float>         Progress        = new ReactiveProperty<float>();

            [Output]
            public readonly ReactiveCommand<Scenes>         OnEndLoading    = new ReactiveCommand<Scenes>();
        }

        public class CMenuScenarios : Contract<CMenuScenarios>
        {
            [Input]
            public readonly ReactiveCommand<LoadMenuReferrer> Load          = new ReactiveCommand<LoadMenuReferrer>();
        }

        public class CGameScenarios : Contract<CGameScenarios>
        {
            [Input]
            public readonly ReactiveCommand                 LoadGame        = new ReactiveCommand();

            [Input]
            public readonly ReactiveCommand<bool>           MatchEnded      = new ReactiveCommand<bool>();
        }

        [Output]
        public readonly ReactiveProperty<ItemsData>         ItemsData           = new ReactiveProperty<ItemsData>();
        
        [Output]
        public readonly ReactiveProperty<MissionsData>      MissionsData        = new ReactiveProperty<MissionsData>();
        
        /// <summary>
        /// Input commands carrying on/off flags, for the in-game managers here and for the in-game
        /// systems below.
        /// </summary>
        [Input]
        public readonly ReactiveCommand<bool>               SetIngameManagersActive = new ReactiveCommand<bool>();
        
        [Input]
        public readonly ReactiveCommand<bool>               SetIngameSystemsActive = new ReactiveCommand<bool>();

        [Output]
        public CScenes               Scenes          { get; private set; }
        
        [Output]
        public CMenuScenarios        MenuScenarios   { get; private set; }
        
        [Output]
        public CGameScenarios        GameScenarios   { get; private set; }

        /// <summary>
        /// Scenes, MenuScenarios and GameScenarios are null before this runs, and their private
        /// setters keep anything outside this class from replacing them afterwards.
        /// </summary>
        protected override void Initialize()
        {
            Scenes          = this.GetSub<CScenes>();
            MenuScenarios   = this.GetSub<CMenuScenarios>();
            GameScenarios   = this.GetSub<CGameScenarios>();
        }
    }
}
