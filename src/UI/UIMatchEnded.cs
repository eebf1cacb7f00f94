/*
 * Shows the end-of-match screen in one of two layouts chosen by the selected game mode, then
 * reveals a button that opens the reward menu. Classic mode spawns one pooled row per player
 * result, with a delay between rows. Every other mode animates a slider to the player's food-eaten
 * percentage, with reward markers placed along it. Showing also requests a screenshot, which comes
 * back through the camera manager subscription and becomes the background. The reward index picked
 * while filling the slider is read later by the button handler, and hiding despawns the pooled
 * elements and resets the background and button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Localization;
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIMatchEnded : UIBase
    {
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Button _getRewardButton;
        [SerializeField] private RectTransform _content;
        [SerializeField] private UIMatchEndedResultElement _uiMatchResultElemPrefab;
        
        [SerializeField] private Text _titleText;
        
        [SerializeField] private GameObject _classicGMPanel;
        
        [SerializeField] private GameObject _singleGMPanel;
        [SerializeField] private Text _singleResultText;
        [SerializeField] private Slider _singleResultSlider;
        [SerializeField] private UISingleGMRewardElement _singleGMRewardElemPrefab;
        
        [SerializeField] private float _singleGMRewardPosY = -72f;
        [SerializeField] private float _singleGMRewardOffsetPosX = -52f;

        [SerializeField] private float _handleOffsetX = 0.025f;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private List<UIMatchEndedResultElement> _resultElements;
        private CCameraManager _cameraManager;
        private CMatchManager _match;
        private GameModes _playedMatchGM;
        private int _rewardIndex;

        /// <summary>
        /// Subscriptions are added on every enable and all disposed in OnDisable, so the button and
        /// screenshot handlers are live only while the object is enabled.
        /// </summary>
        private async void OnEnable()
        {
            _getRewardButton.OnClickAsObservable()
                            .Subscribe(_ => { OnGetRewardButtonClick(); })
                            .AddTo(_lifetimeDisposables);
            
            _cameraManager = await App.Common.ResolveAsync<CCameraManager>();
            _cameraManager.MatchEndedScreenshot
                          .Subscribe(BindBackground)
                          .AddTo(_lifetimeDisposables);
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        protected override Task OnShowBegin()
        {
            if (_match == null)
            {
                // Resolves synchronously when the awaited resolve started in OnEnable has not
                // finished before the screen is shown.
                _match = App.IngameVisibleOnly.Resolve<CMatchManager>();
            }
            ReactiveCollection<PlayerMatchResult> results = _match.MatchResults;
            _playedMatchGM = App.Common.Resolve<CUserDataManager>().SelectedMode.Value;

            // Only Classic shows the ranked list. Every other mode shows the percentage bar
            // with reward thresholds.
            if (_playedMatchGM == GameModes.Classic)
            {
                _titleText.enabled = true;
                _classicGMPanel.SetActive(true);
                _singleGMPanel.SetActive(false);
                FillClassicResults(results.ToList());
            }
            else
            {
                _titleText.enabled = false;
                _classicGMPanel.SetActive(false);
                _singleGMPanel.SetActive(true);
                FillSingleResults();
            }

            // Runs after the layout fill has started. Both fill methods are async void, so rows or
            // markers may still be spawning when the screenshot is requested, and the resulting
            // sprite arrives through BindBackground.
            _cameraManager.TakeMatchEndedScreenshot.Execute();
            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            ClearResults();

            return Task.CompletedTask;
        }

        protected override Task OnHideEnd()
        {
            _backgroundImage.sprite = null;
            _getRewardButton.gameObject.SetActive(false);
            // A zero alpha lets the next DOFade in ShowGetRewardButton start from fully
            // transparent.
            _getRewardButton.image.color = new Color(1f, 1f, 1f, 0f);

            return Task.CompletedTask;
        }

        private async void FillClassicResults(List<PlayerMatchResult> results)
        {
            _resultElements = new List<UIMatchEndedResultElement>();
            float duration = UIManager.FxSettings.Value.matchEndedElemFxSettings.duration;
            foreach (PlayerMatchResult result in results)
            {
                UIMatchEndedResultElement itemObject = LeanPool.Spawn(_uiMatchResultElemPrefab, Vector3.zero, Quaternion.identity, _content);
                itemObject.Init(result, UIManager);
                _resultElements.Add(itemObject);
                // Each row waits the configured duration before the next one spawns, so the button
                // appears after about rows × duration: with 4 rows and 0.5 s, about 2 s.
                await Observable.Timer(TimeSpan.FromSeconds(duration)).GetAwaiter();
            }

            ShowGetRewardButton();
        }

        private async void FillSingleResults()
        {
            _singleResultSlider.value = 0f;
            float value = _match.SelfMatchResults.Value.FoodEatenPercentage / 100f;
            // Adjusts the target fill by the handle offset. With the default 0.025, a result of 1%
            // gives 0.01, which is below the offset and becomes 0. A result of 50% gives 0.475,
            // and 99% is at or above 0.975 so it stays 0.99.
            if (value < _handleOffsetX)
            {
                value = 0f;
            }
            else if (value < 1f - _handleOffsetX)
            {
                value -= _handleOffsetX;
            }
            SingleGmReward[] rewards = App.Common.Resolve<CConfig>().Core.SingleRewards;
            var rewardElements = new List<UISingleGMRewardElement>();
            _rewardIndex = 0;
            for (int i = 0; i < rewards.Length; i++)
            {
                SingleGmReward reward = rewards[i];
                // Each reached threshold overwrites _rewardIndex, so it ends on the last reached
                // index. If none is reached, it stays 0, the reward paid below the second threshold.
                bool on = _match.SelfMatchResults.Value.FoodEatenPercentage / 100f >= reward.targetInPercent / 100f;
                // A reached threshold switches the marker spawned just before it to off with count
                // 0. Across a run of consecutive reached thresholds, only the last one stays on.
                if (on)
                {
                    _rewardIndex = i;
                    //Деактивируем элемент назад, под слайдером
                    if (i > 0)
                    {
                        // Index i - 1 always exists here, because every earlier iteration added
                        // exactly one marker to the list.
                        rewardElements[i - 1].Bind(i, false, 0);
                    }
                }
                
                float width = _singleResultSlider.transform.GetComponent<RectTransform>().sizeDelta.x;
                //Немного смещаем на нужную позицию
                var position = new Vector3(width * (reward.targetInPercent / 100f) + _singleGMRewardOffsetPosX, _singleGMRewardPosY);
                UISingleGMRewardElement uiElement = LeanPool.Spawn(_singleGMRewardElemPrefab, Vector3.zero, Quaternion.identity, _singleResultSlider.transform);
                uiElement.transform.GetComponent<RectTransform>().anchoredPosition = position;
                uiElement.Bind(i, on, reward.count);
                rewardElements.Add(uiElement);
            }
            //Рассчитываем в процентах результат человека
            _singleResultText.text = Mathf.FloorToInt(_match.SelfMatchResults.Value.FoodEatenPercentage) + "%";
            //Проигрываем анимацию слайдера
            _singleResultSlider.DOValue(value, UIManager.FxSettings.Value.matchEndedElemFxSettings.getRewardButtonDelay);
            // The fill animation and this wait both use getRewardButtonDelay, so the button
            // appears as the fill finishes.
            await Observable.Timer(TimeSpan.FromSeconds(UIManager.FxSettings.Value.matchEndedElemFxSettings.getRewardButtonDelay)).GetAwaiter();
            ShowGetRewardButton();
        }

        private void ClearResults()
        {
            // Markers are found by searching the slider's children rather than a stored list, so
            // this step runs for both layouts.
            foreach (UISingleGMRewardElement rewardElement in _singleResultSlider.GetComponentsInChildren<UISingleGMRewardElement>())
            {
                LeanPool.Despawn(rewardElement);
            }

            // Single-mode screens create no result rows, so there are no rows to despawn here.
            if (_resultElements == null || _resultElements.Count == 0)
            {
                return;
            }
            
            foreach (UIMatchEndedResultElement resultElement in _resultElements)
            {
                LeanPool.Despawn(resultElement, 0f);
            }
            _resultElements.Clear();
            // Setting the list to null lets the early return above handle the next hide when the
            // following match uses the single layout.
            _resultElements = null;
        }

        private void ShowGetRewardButton()
        {
            _getRewardButton.gameObject.SetActive(true);
            _getRewardButton.image.DOFade(1f,
                UIManager.FxSettings.Value.matchEndedElemFxSettings.getRewardButtonDelay);
        }

        private void OnGetRewardButtonClick()
        {
            // The reward menu is shown before its sum is bound. Classic mode pays the match's own
            // reward, while other modes pay the count at the index chosen in FillSingleResults.
            UIManager.CloseCurrentMenu.Execute(false);
            UIManager.ShowMenu.Execute(Menus.GetReward);
            if (_playedMatchGM == GameModes.Classic)
            {
                UIManager.GetReward.BindingRewardSum.Execute(App.IngameVisibleOnly.Resolve<CMatchManager>().SelfMatchResults.Value.Reward);
            }
            else
            {
                UIManager.GetReward.BindingRewardSum.Execute(App.Common.Resolve<CConfig>().Core.SingleRewards[_rewardIndex].count);
            }
        }

        private void BindBackground(Sprite back)
        {
            // A null screenshot is ignored, so any sprite already set stays in place.
            if (back == null)
            {
                return;
            }
            _backgroundImage.sprite = back;
        }
    }
}
