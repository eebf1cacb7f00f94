using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// The one close button shared by the menus that show it.
    /// </summary>
    public class UICloseButton : MonoBehaviour
    {
        public Button CloseButton;
    }
}
