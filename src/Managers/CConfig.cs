/*
 * Holds the core, view and dev config sections as reactive properties; the plain getters sample
 * the current value, while subscribers to the Rx fields see every replacement.
 */
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class CConfig : Contract<CConfig>
    {
        public CoreData Core => CoreRx.Value;
        public ViewData View => ViewRx.Value;
        public DevData Dev => DevRx.Value;

        public readonly ReactiveProperty<CoreData> CoreRx = new ReactiveProperty<CoreData>();
        public readonly ReactiveProperty<ViewData> ViewRx = new ReactiveProperty<ViewData>();
        public readonly ReactiveProperty<DevData> DevRx = new ReactiveProperty<DevData>();
    }
}
