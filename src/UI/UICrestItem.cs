using System;
using System.Runtime.CompilerServices;
using SyvaNix.WelraTro.Items;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// отвечает за элемент визуализации крепителя
    /// </summary>
    public class UICrestItem : UIStoreBaseItem
    {
        /// <summary>
        /// Вектор поворота, при визуализации
        /// </summary>
        [SerializeField] private Vector3 _rotatePunchVector;

        /// <summary>
        /// Нижняя граница рамки, если цена доступна
        /// </summary>
        [SerializeField] private float _bottomSizeFrameWithPrice = -20f;
        
        /// <summary>
        /// Частота колебаний, при визуализации
        /// </summary>
        [SerializeField] private int _vibrato = 10;
        
        /// <summary>
        /// Эластичность
        /// </summary>
        [SerializeField] private float _elasticity = 1f;

        /// <summary>
        /// Изображение крепителя
        /// </summary>
        [SerializeField] private Image _crestImage;

        /// <summary>
        /// Изображение неона
        /// </summary>
        [SerializeField] private Image _neonImage;

        /// <summary>
        /// Изображение градиента заднего заднего в кнопке
        /// </summary>
        [SerializeField] private Gradient _backGradient;
        
        /// <summary>
        /// Изображение рамки
        /// </summary>
        [SerializeField] private Image _frameImage;

        /// <summary>
        /// Изображение состояния
        /// </summary>
        [SerializeField] private Image _stateImage;

        /// <summary>
        /// Спрайт инфо состояния
        /// </summary>
        [SerializeField] private Sprite _infoSprite;

        /// <summary>
        /// Спрайт галочки состояния
        /// </summary>
        [SerializeField] private Sprite _checkSprite;

        /// <summary>
        /// Цвет галочки состояния
        /// </summary>
        [SerializeField] private Color _checkColor = new Color();
        
        /// <summary>
        /// Родитель цены и ее картинки
        /// </summary>
        [SerializeField] private GameObject _priceElemsHolder;

        /// <summary>
        /// Изображение заднего фона цены
        /// </summary>
        [SerializeField] private Image _priceBackImage;

        /// <summary>
        /// Текст цены крепителя
        /// </summary>
        [SerializeField] private Text _priceText;

        [SerializeField] private bool _snapping;
        
        /// <summary>
        /// Крепитель к которому привязан UI
        /// </summary>
        private CrestItem _crestItem;

        /// <summary>
        /// Размер рамки по умолчанию
        /// </summary>
        private Vector2 _defaultSizeFrame;

        /// <summary>
        /// Размер рамки, если цена доступна
        /// </summary>
        private Vector2 _sizeFrameWithPrice;

        /// <summary>
        /// Геттер крепителя
        /// </summary>
        public CrestItem CrestItem => _crestItem;

        /// <summary>
        /// Анимация вибрации
        /// </summary>
        private Tween _punchTween;

        /// <summary>
        /// Анимация вращения
        /// </summary>
        private Tween _rotateTween;

        private void Awake()
        {
            // Remembers the frame's bottom-left offset from the prefab, so BindView can return to
            // it after the Unlocked state has moved it.
            _defaultSizeFrame = _frameImage.rectTransform.offsetMin;
            // Keeps the default left offset and swaps only the bottom for
            // _bottomSizeFrameWithPrice, for example (-8, -20) when the default is (-8, 0).
            _sizeFrameWithPrice = new Vector2(_defaultSizeFrame.x, _bottomSizeFrameWithPrice);
        }

        private void OnDisable()
        {
            // Kills the looping tweens and returns the crest image to zero position and rotation,
            // so a card that is enabled again never starts from a shifted pose.
            ResetCrestImage();
        }

        public void OnCrestInfoButtonClick()
        {
            UIManager.HideCurrentMenu.Execute();
            UIManager.CrestInfo.Show.Execute(this);
        }

        /// <summary>
        /// Инициализация UI крепителя
        /// </summary>
        /// <param name="cItem">крепитель</param>
        /// <param name="doTween">флаг, надо ли делать визуализацию</param>
        public void Init(CrestItem cItem, bool doTween)
        {
            // The base Init runs first, and only then is the crest stored and its icon set, so
            // BindView always sees the current item.
            Init(cItem);
            _crestItem = cItem;
            _crestImage.sprite = _crestItem.Icon;

            BindView(doTween);
        }

        /// <summary>
        /// Биндинг UI
        /// </summary>
        /// <param name="doTween">флаг, нужно ли делать анимацию</param>
        private void BindView(bool doTween)
        {
            // If no settings entry matches the quality, itemSett is the default value, and reading
            // its fields below depends on that type.
            ItemViewSettingsByQuality itemSett =
                    ItemsData.itemViewSettingsByQuality.Find(
                        c => c.quality == _crestItem.Quality);

            // Gray quality uses fully transparent white for the neon, the gradient and the price
            // back, instead of the quality colours.
            if (_crestItem.Quality == ItemQuality.Gray)
            {
                var defaultColor = new Color(1, 1, 1, 0);
                _neonImage.color = _backGradient.Vertex1 = _backGradient.Vertex2 = _priceBackImage.color = defaultColor;
            }
            else
            {
                _neonImage.color = itemSett.neonColor;
                _backGradient.Vertex1 = itemSett.gradientColor1;
                _backGradient.Vertex2 = itemSett.gradientColor2;
                _priceBackImage.color = itemSett.backColor1;
            }

            // Neon is off by default and only the Opened case turns it back on.
            _neonImage.enabled = false;
            _frameImage.color = itemSett.frameColor;
            // The frame size is reset before the switch, so only Unlocked extends it and a reused
            // card does not keep the price-sized frame.
            _frameImage.rectTransform.offsetMin = _defaultSizeFrame;

            // States not listed here leave the state image and price holder as they were last set.
            switch (_crestItem.State)
            {
                case ItemStoreState.Locked:
                    _stateImage.enabled = true;
                    _stateImage.sprite = _infoSprite;
                    _stateImage.color = Color.white;
                    _priceElemsHolder.SetActive(false);

                    break;
                case ItemStoreState.Unlocked:
                    _stateImage.enabled = false;
                    // Only an unlocked crest shows a price, so the frame is extended down to make
                    // room for it.
                    _frameImage.rectTransform.offsetMin = _sizeFrameWithPrice;
                    _priceElemsHolder.SetActive(true);
                    _priceText.text = _crestItem.Price.ToString();

                    break;
                case ItemStoreState.Opened:
                    _stateImage.enabled = false;
                    _neonImage.enabled = true;
                    _priceElemsHolder.SetActive(false);

                    break;
                case ItemStoreState.Selected:
                    _stateImage.enabled = true;
                    _stateImage.sprite = _checkSprite;
                    _stateImage.color = _checkColor;

                    _priceElemsHolder.SetActive(false);

                    break;
            }

            // Without animation the image keeps whatever pose and running tweens it has; with it,
            // TweenImage first kills the running ones.
            if (!doTween) return;

            TweenImage();
        }

        protected override void OnPurchaseSuccessHandler()
        {
            var userData = App.Common.Resolve<CUserDataManager>();
            // The purchased crest is equipped at once and saved locally before the server gets the
            // same id.
            userData.CrestID.Value = _crestItem.Id;
            userData.SaveUserData.Execute();

            var playFab = App.Common.Resolve<CPlayFabManager>();
            playFab.Account.UpdateCrestID.Execute(_crestItem.Id);

            // The property is read through CrestItem, which returns the same _crestItem.
            SaveSystem.SaveExpenses(CrestItem.Price);

            // The id is copied into a local so the delayed handler marks the item that was bought,
            // even if this card is later rebound to another crest.
            var itemIdForSetAsViewed = _crestItem.Id;
            async void OnInventoryUpdated(Unit __)
            {
                // Waits a quarter second after the inventory update before marking the item as
                // viewed.
                await Observable.Timer(TimeSpan.FromSeconds(0.25f));
                UIManager.SetItemInstanceAsViewed.Execute(itemIdForSetAsViewed);
            }
            // First() takes only the next inventory update, so the subscription ends after one
            // call.
            InventoryProvider.InventoryUpdated.First().Subscribe(OnInventoryUpdated);
            
            UIManager.CloseCurrentMenu.Execute(true);
        }

        /// <summary>
        /// Делаем вибро-вращение
        /// </summary>
        private void TweenImage()
        {
            ResetCrestImage();
            // Random offsets and duration keep the cards in a list from wobbling in step.
            var xVibro = UnityEngine.Random.Range(1f, 2f);
            var yVibro = UnityEngine.Random.Range(1f, 3f);
            var duration = UnityEngine.Random.Range(0.5f, 2.5f);

            var punchVector = new Vector2(xVibro, yVibro);
            var randomDirection = UnityEngine.Random.Range(0, 2);
            // The sign is flipped on the serialized field itself, so each call may reverse the
            // direction left by the previous call, not the inspector value.
            _rotatePunchVector = randomDirection > 0 ? _rotatePunchVector : _rotatePunchVector * -1;

            _punchTween = _crestImage.rectTransform.DOPunchAnchorPos(punchVector, duration, _vibrato, _elasticity, _snapping)
                .SetLoops(int.MaxValue, LoopType.Yoyo);
            _rotateTween = _crestImage.rectTransform.DOPunchRotation(_rotatePunchVector, duration, _vibrato, _elasticity)
                .SetLoops(int.MaxValue, LoopType.Yoyo);

            _punchTween.Play();
            _rotateTween.Play();
        }

        /// <summary>
        /// Убиваем твины
        /// </summary>
        private void ResetCrestImage()
        {
            _punchTween.Kill();
            _rotateTween.Kill();
            _punchTween = null;
            _rotateTween = null;
            _crestImage.rectTransform.anchoredPosition = Vector2.zero;
            _crestImage.rectTransform.localRotation = Quaternion.identity;
        }
    }
}
