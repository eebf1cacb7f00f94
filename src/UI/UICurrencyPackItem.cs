/*
 * Binds one currency pack to its store card and handles buying it. Init stores the item as a
 * CurrencyItem, and BindItem reads CMain's items data for the colors of the item's quality, fills
 * in the price and coin amount, spawns the pack's effect and wires the buy button. Packs whose
 * preview id contains "free" are bought after a rewarded video, the others on a click. All
 * handlers go into _showTimeDisposables, which OnDisable clears, and the purchase success handler
 * restores the tab's effects and opens the reward menu.
 */
using System;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using DevToDev;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UICurrencyPackItem : UIStoreBaseItem
    {
        [SerializeField] private RectTransform _fxHolder;
        [SerializeField] private Button _buyButton;
        [SerializeField] private Text _priceText;
        [SerializeField] private Text _coinsAmountText;
        [SerializeField] private Image _frameImage;
        [SerializeField] private Image _topBackImage;
        [SerializeField] private Image _bottomBackImage;
        [SerializeField] private Image _coinBackImage;
        [SerializeField] private UnityEngine.UI.Extensions.Gradient _gradient;
        [SerializeField] private Image _noAdsImage;

        
        /// <summary>
        /// Holds the button and ad subscriptions made by BindItem; clearing it on disable unhooks
        /// them all.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        private CurrencyItem _currencyItem;
        private UICurrencyTab _currencyTab;
        /// <summary>
        /// Pooled effect under _fxHolder; it stays null until a non-starter pack is bound, which
        /// FxPlay checks for.
        /// </summary>
        private ParticleSystem _fx;

        public RectTransform FxHolderRectTrans => _fxHolder;

        public string CurrencyPackId => _currencyItem.Id;

        private void OnDisable()
        {
            _showTimeDisposables.Clear();
        }

        /// <summary>
        /// _currencyTab is set after the bind, which works because the handlers read the field only
        /// when a click or ad event arrives.
        /// </summary>
        public void Init(BaseStoreItem baseItem, UICurrencyTab currTab)
        {
            Init(baseItem);
            _currencyTab = currTab;
        }

        public override void Init(BaseStoreItem baseItem) 
        {
            base.Init(baseItem);
            // The cast throws if the store item is not a CurrencyItem.
            _currencyItem = (CurrencyItem)baseItem;
            BindItem();
        }
        private void BindItem()
        {
            var cmain = App.Common.Resolve<CMain>();
            var viewSettings =
                cmain.ItemsData.Value.itemViewSettingsByQuality.Find(c => c.quality == _currencyItem.Quality);

            // With no settings for this quality nothing is bound: price, colors and the buy
            // button's handler are all left unset.
            if (viewSettings == null)
            {
                return;
            }

            // The test is a case-sensitive substring match on the preview id.
            if (_currencyItem.ItemPreview.ItemId.Contains("free"))
            {
                _priceText.text = "FREE";
                var ads = App.Common.Resolve<CAdsManager>();
                // A video closed before it finished only closes the loading popup that the click
                // opened.
                ads.OnRewardedVideoClosed.Subscribe(_ => {
                    if (!ads.RewardedVideoFinished.Value) 
                    {
                        UIManager.ClosePopup.Execute();
                    }
                }).AddTo(_showTimeDisposables);
                // A finished video is the payment: the tab's effects are hidden and the pack is
                // bought.
                ads.OnRewardedVideoFinished.Subscribe(_ => {
                    _currencyTab.SetVisibilityFx(false);
                    Buy();
                }).AddTo(_showTimeDisposables);
                _buyButton.OnClickAsObservable().Subscribe(_ => {
                    UIManager.ShowPopup.Execute(PopupType.LoadingProcess);
                    ads.TryShowRewarded.Execute();
                    DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_CLICK_FREE_COINS);
                }).AddTo(_showTimeDisposables);
            }
            else
            {
                // In-app packs show the store's localized price, the others their virtual currency
                // price as a number.
                _priceText.text = _currencyItem.ItemPreview.IsInAppPurchase
                    ? _currencyItem.ItemPreview.LocalizedPrice
                    : _currencyItem.ItemPreview.VirtualCurrencyPrice.ToString();
                _buyButton.OnClickAsObservable().Subscribe(_ =>
                {
                    _currencyTab.SetVisibilityFx(false);
                    Buy();
                }).AddTo(_showTimeDisposables);
            }


            _frameImage.color = viewSettings.frameColor;
            _topBackImage.color = viewSettings.backColor2;
            _bottomBackImage.color = viewSettings.backColor1;

            // Starter packs skip the coin amount, icon, gradient, no-ads change and effect, so
            // those keep what the prefab shows.
            if (!_currencyItem.ItemPreview.ItemId.Contains("starter"))
            {
                _coinsAmountText.text = _currencyItem.ItemPreview.Bundle
                                                                  .BundledVirtualCurrencies[VirtualCurrencyEnum.CO.ToString()]
                                                                  .ToString();
                _coinBackImage.enabled = true;
                _coinBackImage.sprite = _currencyItem.Icon;
                _gradient.Vertex1 = viewSettings.gradientColor1;
                _gradient.Vertex2 = viewSettings.gradientColor2;
                _noAdsImage.enabled = false;

                // If no pack entry has this id, Find returns null and reading fxPrefab throws.
                var fx = cmain.ItemsData.Value.currencyPacks
                              .Find(c => c.currencyPackId == _currencyItem.Id).fxPrefab;
                // The effect is spawned under _fxHolder with the prefab's local position and
                // rotation; the one of an earlier Init goes back to the pool first.
                if (_fx != null)
                    LeanPool.Despawn(_fx);
                _fx = LeanPool.Spawn(fx, fx.transform.localPosition, fx.transform.localRotation, _fxHolder);
            }
        }

        public void FxPlay()
        {
            if (_fx == null)
            {
                return;
            }

            _fx.Play();
        }

        /// <summary>
        /// The tab's effects, hidden before Buy, are turned back on; the current menu hides before
        /// the reward item is bound and the GetReward menu shown, and the pack's CurrencyAmount is
        /// saved as income.
        /// </summary>
        protected override void OnPurchaseSuccessHandler()
        {
            _currencyTab.SetVisibilityFx(true);
            UIManager.HideCurrentMenu.Execute();
            UIManager.GetReward.BindingItemReward.Execute(_currencyItem);
            UIManager.ShowMenu.Execute(Menus.GetReward);
            Systems.SaveSystem.SaveIncome(_currencyItem.CurrencyAmount);
        }
    }
}
