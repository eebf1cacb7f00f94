/*
 * Sets up one game mode card from its data. Frame and neon colours come from the item view
 * settings whose quality matches the mode's quality. The card then shows either a coming-soon
 * state or the mode's icon, highlight and localized button text. Only a playable mode that is not
 * the selected one gets clickable buttons. Clicking selects that mode, saves user data and closes
 * the current menu. Click subscriptions last until the object is disabled.
 */
namespace SyvaNix.WelraTro.UI
{
    using System;
    using SyvaNix.WelraTro.Data;
    using SyvaNix.WelraTro.Managers;
    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;
    using I2.Loc;

    public class UIGameModeItem : MonoBehaviour
    {
        [SerializeField] private Image _neonImage;
        [SerializeField] private Image _backImage;
        [SerializeField] private Image _gameModeImage;
        [SerializeField] private Image _comingSoonImage;
        [SerializeField] private Button _actionButton;
        [SerializeField] private Button _selfButton;
        [SerializeField] private Image _buttonImage;
        [SerializeField] private Image _buttonNeonImage;
        [SerializeField] private Image _bottomBackImage;
        [SerializeField] private Image _frameImage;

        [SerializeField] private Sprite _greenBtnSprite;
        [SerializeField] private Sprite _blueBtnSprite;

        [SerializeField] private Localize _buttonTextLocalize;

        public event Action RefreshState; 
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        
        private void OnDisable()
        {
            _showTimeDisposables.Clear();
        }

        public void Init(GameModeDataElement gmDataElement)
        {
            var itemViewSetting = App.Common.Resolve<CMain>().ItemsData.Value.itemViewSettingsByQuality.Find(q => q.quality == gmDataElement.quality);
            bool isCurrent = App.Common.Resolve<CUserDataManager>().SelectedMode.Value == gmDataElement.gameMode;
            
            _frameImage.color = itemViewSetting.frameColor;
            _neonImage.color = itemViewSetting.neonColor;
            
            // Both buttons start locked on every Init, so a reused card keeps no earlier state;
            // only the branch for a playable mode that is not current unlocks them.
            _actionButton.interactable = false;
            _selfButton.interactable = false;

            // Any id containing the text Coming is shown as a placeholder. The mode art and both
            // neon highlights are hidden, and the blue button shows the coming-soon term.
            if (gmDataElement.gameModeId.Contains("Coming"))
            {
                _buttonNeonImage.enabled = false;
                _neonImage.enabled = false;
                _backImage.enabled = false;
                _gameModeImage.enabled = false;
                _comingSoonImage.enabled = true;
                _buttonImage.sprite = _blueBtnSprite;
                _buttonTextLocalize.SetTerm("Лист1/STR_COMING_SOON");
            }
            else
            {
                // The neon highlights are on only for the mode the user has currently selected.
                _neonImage.enabled = isCurrent;
                _buttonNeonImage.enabled = isCurrent;
                _backImage.enabled = true;
                _backImage.color = itemViewSetting.backColor2;
                _comingSoonImage.enabled = false;
                _gameModeImage.enabled = true;
                _gameModeImage.sprite = gmDataElement.gameModeIcon;
                _buttonImage.sprite = _greenBtnSprite;
                // Only GameModes.Single gets the solo label; every other playable mode shows the
                // classic label.
                _buttonTextLocalize.SetTerm(gmDataElement.gameMode == GameModes.Single ? "Лист1/STR_SOLO_MODE" : "Лист1/STR_CLASSIC_MODE");
                if(!isCurrent)
                {
                    _actionButton.interactable = true;
                    _selfButton.interactable = true;
                    // Both the action button and the card itself select the mode. Their
                    // subscriptions go into _showTimeDisposables, which OnDisable clears.
                    _actionButton.OnClickAsObservable().Subscribe(_ => SelectGameMode(gmDataElement.gameMode)).AddTo(_showTimeDisposables);
                    _selfButton.OnClickAsObservable().Subscribe(_ => SelectGameMode(gmDataElement.gameMode)).AddTo(_showTimeDisposables);
                }
            }
            
        }

        private void SelectGameMode(GameModes gm)
        {
            var manager = App.Common.Resolve<CUserDataManager>();
            // The selection is executed first, then the save, then the menu close, in that order.
            manager.SelectMode.Execute(gm);
            manager.SaveUserData.Execute();
            App.Common.Resolve<CUIManager>().CloseCurrentMenu.Execute(true);
        }
    }
}
