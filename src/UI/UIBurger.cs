using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// A skin shown outside a match (menu podium, respawn screen): one stage of one skin.
    /// </summary>
    public class UIBurger : MonoBehaviour
    {
        private SkinComponent _skin;

        /// <summary>
        /// Stage is 1-based. Smile shows the smiling eyes; idle plays the idle animation.
        /// </summary>
        public void SetSkin(SkinTypes type, int stage, bool smile, bool idle)
        {
            if (_skin != null)
                Destroy(_skin.gameObject);

            _skin = App.Common.Resolve<CObjectManager>().GetSkin(type);
            _skin.MarkAsForUI();
            _skin.transform.SetParent(transform, false);
            _skin.SetStage(Mathf.Clamp(stage, 1, _skin.StepsCount) - 1);

            var current = _skin.GetCurrentStage();
            current.EyesMesh.enabled = !smile;
            current.EyesSmileMesh.enabled = smile;
            if (idle)
                current.MainAnimator.Play("Idle");
        }
    }
}
