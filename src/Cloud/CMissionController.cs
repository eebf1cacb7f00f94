/*
 * Holds the output list of missions with their progress, which is replaced as a whole on each
 * update.
 */
using System.Collections.Generic;
using Common;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class CMissionController : Contract<CMissionController>
    {
        [Output]
        public ReactiveProperty<List<Mission>> MissionsProgress = new ReactiveProperty<List<Mission>>();
    }
}
