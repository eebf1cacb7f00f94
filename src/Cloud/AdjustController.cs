using UnityEngine;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// The Adjust event tokens the store reports purchases with.
    /// </summary>
    public class AdjustController : MonoBehaviour
    {
        public string InAppTokenAndroid;
    }
}
