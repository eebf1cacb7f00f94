using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Touch area over the menu character; IsDrag is true while a finger drags the orbit camera,
    /// so a drag that ends on the character is not taken as a tap.
    /// </summary>
    public class OrbitCamControl : MonoBehaviour
    {
        public bool IsDrag;
    }
}
