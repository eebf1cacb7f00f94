using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// The one close button shared by the menus that show it; the scene wires its click to Close.
    /// </summary>
    public class UICloseButton : MonoBehaviour
    {
        public Button CloseButton;

        /// <summary>
        /// Closes the current menu and shows the one under it again.
        /// </summary>
        public void Close()
        {
            App.Common.Resolve<CUIManager>().CloseCurrentMenu.Execute(true);
        }
    }
}
