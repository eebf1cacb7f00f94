/*
 * Fills a crest detail panel from a UICrestItem, choosing icon, mission progress, status text and
 * icon, price and action button by the crest's store state. SetupCrest re-activates the action
 * button and then binds. In the Unlocked and Opened states, the button click is subscribed into
 * _showTimeDisposables, which is cleared on disable and when hiding ends. Selecting an owned crest
 * marks it viewed, stores its id locally and on the account when it changed, and closes the menu.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Items;
using I2.Loc;

namespace SyvaNix.WelraTro.UI
{
    public class UICrestInfo : UIBase
    {
        [SerializeField]
        private Text _statusText;
        [SerializeField]
        private Localize _statusTextLocalize;
        [SerializeField]
        private Image _statusImage;
        [SerializeField]
        private Sprite _lockSprite;
        [SerializeField]
        private Sprite _checkSprite;
        [SerializeField]
        private Color _checkImageColor;
        [SerializeField]
        private Image _crestImage;
        [SerializeField]
        private Text _missionProgressText;
        [SerializeField]
        private Button _actionButton;
        [SerializeField]
        private Text _actionButtonText;
        [SerializeField]
        private Localize _actionButtonTextLocalize;
        [SerializeField]
        private Sprite _greyButtonSprite;
        [SerializeField]
        private Sprite _greenButtonSprite;

        [SerializeField]
        private Text _crestPriceText;

        [SerializeField]
        private Image _coinIcon;

        /// <summary>
        /// Click subscriptions of the current binding; Clear disposes them and keeps the container
        /// usable for the next binding.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        private void OnDisable()
        {
            _showTimeDisposables.Clear();
        }
        /// <summary>
        /// Drops the button handlers once hiding ends, as well as on disable.
        /// </summary>
        protected override Task OnHideEnd()
        {
            _showTimeDisposables.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ownership is checked against the PlayFab inventory, not the store state: a crest not
        /// found there is sent to Buy instead.
        /// </summary>
        private void OnSelectClick(UICrestItem uiCrest)
        {
            var userData = App.Common.Resolve<CUserDataManager>();

            var inventoryItem = App.Common.Resolve<CPlayFabManager>().UserInventory.Items.Exists(i => i.ItemId == uiCrest.CrestItem.Id);

            if (!inventoryItem)
            {
                uiCrest.Buy();
                return;
            }

            UIManager.SetItemInstanceAsViewed.Execute(uiCrest.CrestItem.Id);

            // Saves locally and sends the crest id to the account only when the selection changed;
            // the menu closes either way.
            if (userData.CrestID.Value != uiCrest.CrestItem.Id)
            {
                userData.CrestID.Value = uiCrest.CrestItem.Id;
                userData.SaveUserData.Execute();
                App.Common.Resolve<CPlayFabManager>().Account.UpdateCrestID.Execute(uiCrest.CrestItem.Id);
            }

            UIManager.CloseCurrentMenu.Execute(true);
        }

        /// <summary>
        /// The action button is re-activated first because binding a Selected crest hides it, and
        /// the panel may show other crests afterwards.
        /// </summary>
        public void SetupCrest(UICrestItem crest)
        {
            _actionButton.gameObject.SetActive(true);
            BindCrestItemView(crest);
        }

        private void BindCrestItemView(UICrestItem uiCrest)
        {
            _crestImage.sprite = uiCrest.CrestItem.Icon;
            _missionProgressText.text = uiCrest.CrestItem.Mission != null ? uiCrest.CrestItem.Mission.StringifyProgress : string.Empty;

            // Each state sets which of the status image, progress text, coin, price and button
            // parts are visible, since the same widgets show crests of every state.
            switch (uiCrest.CrestItem.State)
            {
                // Shows the lock icon and progress dimmed to 80% alpha, with a grey Select button
                // that cannot be clicked and gets no handler.
                case ItemStoreState.Locked: //недоступна к покупке
                    if (uiCrest.CrestItem.Mission == null)
                    {
                        _statusText.text = string.Empty;
                    }
                    else
                    {
                        // The mission description is used as a localisation term key, under the
                        // same prefix as the other terms.
                        _statusTextLocalize.SetTerm("Лист1/" + uiCrest.CrestItem.Mission.Description);
                    }
                    _statusImage.enabled = true;
                    _statusImage.sprite = _lockSprite; //цепочка  - получил и выполняешь задание
                    _statusImage.color = Color.white;
                    _missionProgressText.enabled = true;
                    _missionProgressText.color = new Color(1f, 1f, 1f, 0.8f);
                    _coinIcon.enabled = false;
                    _crestPriceText.enabled = false;
                    _actionButtonText.enabled = true;
                    _actionButtonTextLocalize.SetTerm("Лист1/STR_SELECT");
                    _actionButton.image.sprite = _greyButtonSprite;
                    _actionButton.interactable = false;
                    break;

                // Shows the price with a coin, and the green button buys.
                case ItemStoreState.Unlocked: //можно купить
                    _statusTextLocalize.SetTerm("Лист1/STR_M_AVATAR_AVAILABLE");
                    _statusImage.enabled = false;
                    _missionProgressText.enabled = false;
                    _coinIcon.enabled = true;
                    _crestPriceText.enabled = true;
                    _crestPriceText.text = uiCrest.CrestItem.Price.ToString();
                    _actionButtonText.enabled = false;
                    _actionButton.image.sprite = _greenButtonSprite;
                    _actionButton.interactable = true;

                    _actionButton.OnClickAsObservable().Subscribe(_ => uiCrest.Buy()).AddTo(_showTimeDisposables);
                    break;

                // Owned but not selected: the green Select button runs OnSelectClick.
                case ItemStoreState.Opened: //не выбрана
                    if (uiCrest.CrestItem.Mission == null)
                    {
                        _statusText.text = string.Empty;
                    }
                    else
                    {
                        _statusTextLocalize.SetTerm("Лист1/" + uiCrest.CrestItem.Mission.Description);
                    }
                    _statusImage.enabled = false;
                    _missionProgressText.enabled = true;
                    _missionProgressText.color = Color.white;
                    _coinIcon.enabled = false;
                    _crestPriceText.enabled = false;
                    _actionButtonText.enabled = true;
                    _actionButtonTextLocalize.SetTerm("Лист1/STR_SELECT");
                    _actionButton.image.sprite = _greenButtonSprite;
                    _actionButton.interactable = true;

                    _actionButton.OnClickAsObservable().Subscribe(_ => OnSelectClick(uiCrest)).AddTo(_showTimeDisposables);
                    break;

                // The check icon appears only for crests with a mission, and the action button is
                // hidden entirely.
                case ItemStoreState.Selected: //выбрана - не показываем
                    if (uiCrest.CrestItem.Mission == null)
                    {
                        _statusText.text = string.Empty;
                    }
                    else
                    {
                        _statusTextLocalize.SetTerm("Лист1/" + uiCrest.CrestItem.Mission.Description);
                    }
                    _statusImage.sprite = _checkSprite;
                    _statusImage.color = _checkImageColor;
                    _statusImage.enabled = uiCrest.CrestItem.Mission != null;
                    _missionProgressText.enabled = true;
                    _missionProgressText.color = Color.white;
                    _coinIcon.enabled = false;
                    _crestPriceText.enabled = false;
                    _actionButton.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
