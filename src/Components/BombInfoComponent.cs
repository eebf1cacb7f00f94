/*
 * Holds a bomb's live state as reactive properties that views subscribe to, plus blast tuning
 * values set in the inspector.
 */
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class BombInfoComponent : MonoBehaviour
    {
        /// <summary>
        /// BombViewComponent reads IsAliveRx and IsTriggeredRx to pick its effects and texture
        /// scroll speed.
        /// </summary>
        public BoolReactiveProperty IsAliveRx;
        public FloatReactiveProperty TriggerRadiusRx;
        public FloatReactiveProperty TimerRx;
        public BoolReactiveProperty IsTriggeredRx;
        
        public float BlastRadius;
        public float BlastForce;
        public float BlastPoints;
        public AnimationCurve DamageSpread;
        private readonly Color _blastGizmoColor = new Color(Color.red.r, Color.red.g, Color.red.b, 0.2f);
        private readonly Color _triggerGizmoColor = new Color(Color.yellow.r, Color.yellow.g, Color.yellow.b, 0.2f);
    }
}
