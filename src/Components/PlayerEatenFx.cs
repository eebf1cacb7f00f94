using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// The burst shown where a player is eaten, sized between the eater and the victim.
    /// </summary>
    public class PlayerEatenFx : MonoBehaviour
    {
        public ParticleSystem Effect;

        public void Setup(float eaterScale, float victimScale)
        {
            transform.localScale = Vector3.one * ((eaterScale + victimScale) / 2);
        }
    }
}
