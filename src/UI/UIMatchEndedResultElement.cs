/*
 * Fills one row of the match results table from a PlayerMatchResult: place, name, crest, points
 * and reward. The local player's row gets a frame and reads "YOU" instead of a name. Rows placed
 * below _capacityOnScreen also get a stroke. Every Init plays a scale shake whose parameters come
 * from the UI manager's FX settings.
 */
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIMatchEndedResultElement : MonoBehaviour
    {
        [SerializeField] private Text _placeText;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _pointsText;
        [SerializeField] private Text _rewardText;

        [SerializeField] private Image _playerFrame;
        [SerializeField] private Image _strokeImage;
        [SerializeField] private Image _crestImage;

        [Tooltip("Number after which stroke will be OFF")]
        [SerializeField] private int _capacityOnScreen = 6; 

        /// <summary>
        /// Cached in Awake because Init animates it; Init must therefore run after Awake.
        /// </summary>
        private RectTransform _rectTrans;

        private void Awake()
        {
            _rectTrans = GetComponent<RectTransform>();
        }

        public void Init(PlayerMatchResult data, CUIManager uiManager)
        {
            _playerFrame.enabled = data.IsSelf;
            
            _placeText.text = data.Place.ToString();
            _nameText.text = data.IsSelf ? "YOU" : data.Name;
            
            _crestImage.sprite = App.Common.Resolve<CMain>().ItemsData.Value.GetCrestSpriteById(data.CrestId);
            
            _pointsText.text = data.Points.ToString();
            _rewardText.text = data.Reward.ToString();

            // Strictly less than: with the default of 6, a place of 5 gets the stroke and a place
            // of 6 does not.
            _strokeImage.enabled = data.Place < _capacityOnScreen;
            var settings = uiManager.FxSettings.Value.matchEndedElemFxSettings;
            // Runs on every Init, so re-initialising a row shakes it again.
            _rectTrans.DOShakeScale(settings.duration, settings.strength, 
                settings.vibrato, settings.randomness, settings.fadeOut);
        }
    }
}
