// Stand-in for the Advanced FPS Counter plug-in (CodeStage.AdvancedFPSCounter): draws nothing, keeps its scale.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    public class AFPSCounter : MonoBehaviour
    {
        public float ScaleFactor { get; set; } = 1f;
    }
}
