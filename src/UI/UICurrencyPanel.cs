using System.Runtime.CompilerServices;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Кнопка открытия магазина, панель кол-ва валюты 
    /// </summary>
    public class UICurrencyPanel : MonoBehaviour
    {
        /// <summary>
        /// Ссылка на UI текст мягкой валюты
        /// </summary>
        [SerializeField] private Text _softCurrencyText;

        /// <summary>
        /// Ссылка на UI кнопку
        /// </summary>
        [SerializeField] private Button _addCurrencyButton;

        /// <summary>
        /// All subscriptions made in OnEnable go here and are cleared in OnDisable, so they do not
        /// pile up when the panel is shown again.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private CUIManager _uiManager;
        private int _disableCount;

        public Button AddCurrencyButton => _addCurrencyButton;

        private async void Awake()
        {
            _uiManager = await App.Common.ResolveAsync<CUIManager>();
        }

        private async void OnEnable()
        {
            var disableCount = _disableCount;
            // The click subscription is made before the await, so a click can arrive before Awake
            // has resolved _uiManager.
            _addCurrencyButton.OnClickAsObservable().Subscribe(_ => OnAddCurrencyButton()).AddTo(_disposables);
            var userDataManager = await App.Common.ResolveAsync<CUserDataManager>();
            // If the panel is disabled before this resolve finishes, the subscription is left to
            // the next OnEnable.
            if (disableCount != _disableCount) return;
            userDataManager.SoftCurrency.SubscribeToText(_softCurrencyText).AddTo(_disposables);
        }

        private void OnDisable()
        {
            _disableCount++;
            _disposables.Clear();
        }

        /// <summary>
        /// Добавляем валюту
        /// </summary>
        private void OnAddCurrencyButton()
        {
            // Does nothing when the store is already open, so the store does not hide and reopen
            // itself.
            if (_uiManager.CurrentMenuType.Value == Menus.Store)
                return;

            _uiManager.HideCurrentMenu.Execute();
            _uiManager.Store.ShowCurrencyTab.Execute();
        }
    }
}
