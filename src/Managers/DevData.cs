using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Developer overrides of the user's selected mode and map.
    /// </summary>
    [Serializable]
    public class DevData
    {
        public bool OverrideGameMode;
        public GameModes GameMode;
        public bool OverrideGameScene;
        public Scenes GameScene;
    }
}
