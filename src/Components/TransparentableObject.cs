using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// An occluder that fades out while it stands between the game camera and the player.
    /// </summary>
    public class TransparentableObject : MonoBehaviour
    {
        [SerializeField] private float _transparentAlpha = 0.3f;

        /// <summary>
        /// Time.time of the last ray that hit this object.
        /// </summary>
        public float CheckTime { get; set; }

        public void MakeTransparent()
        {
            SetAlpha(_transparentAlpha);
        }

        public void MakeNormal()
        {
            SetAlpha(1f);
        }

        private void SetAlpha(float alpha)
        {
            foreach (var r in GetComponentsInChildren<Renderer>())
            {
                var color = r.material.color;
                color.a = alpha;
                r.material.color = color;
            }
        }
    }
}
