/*
 * Colours one pooled reward marker and shows its reward count; index 0 is returned to the LeanPool
 * instead of being bound.
 */
using Lean.Pool;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UISingleGMRewardElement : MonoBehaviour
    {
        [SerializeField]
        private Image _triangleImage;
        [SerializeField]
        private Text _rewardCountText;

        [SerializeField]
        private Color _color1;
        [SerializeField]
        private Color _color2;

        private int _achievedIndex = -1;

        public void Bind(int index, bool achieved, int reward = 0)
        {
            if (index == 0)
            {
                LeanPool.Despawn(this);
                return;
            }
            if (!achieved)
            {
                _triangleImage.color = Color.white;
            }
            else
            {
                _achievedIndex = index;
                _triangleImage.color = _color1;
            }
            // _achievedIndex starts at -1 on this instance, so an unachieved index (at least 1
            // here) turns _color2. It stays white only if this instance was earlier bound as
            // achieved at that index or higher.
            if (index > _achievedIndex && !achieved)
            {
                _triangleImage.color = _color2;
            }
            if (reward > 0)
            {
                _rewardCountText.text = reward.ToString();
            }

        }
    }
}
