using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// A "new" mark on a button that leads to items of its target type.
    /// </summary>
    public class UIBadge : MonoBehaviour
    {
        public BadgeTargetType BadgeTargetType;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
