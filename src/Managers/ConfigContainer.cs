using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// One config profile; its three sections are always used together.
    /// </summary>
    [CreateAssetMenu(menuName = "Custom/Config", fileName = "Config")]
    public class ConfigContainer : ScriptableObject
    {
        public CoreData Core = new CoreData();
        public ViewData View = new ViewData();
        public DevData Dev = new DevData();
    }
}
