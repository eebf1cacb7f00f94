/*
 * Spawns a pooled copy of this element's emotion image when its button is clicked, and despawns
 * the copy after a delay equal to the linked timer's current value. The click handler exists only
 * while the object is enabled and after the UI manager has resolved; OnDisable drops it again.
 */
namespace SyvaNix.WelraTro.UI
{
    using System;
    using SyvaNix.WelraTro.Data;
    using SyvaNix.WelraTro.Managers;
    using Lean.Pool;
    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;

    public class UIEmotionElement : MonoBehaviour
    {
        [SerializeField] private GameObject _emotionPrefab;
        [SerializeField] private Image _emotionImage;
        private readonly CompositeDisposable _lifeTifeDisposables = new CompositeDisposable();
        private Button _emotionButton;
        private CUIManager _uiManager;
        private ReactiveProperty<int> _timeLeft;

        private Camera _cam;
        /// <summary>
        /// Counts disables; OnEnable compares it before and after its await to tell whether a
        /// disable happened in between.
        /// </summary>
        private int _disableCount;
        
        public Sprite EmotionSprite => _emotionImage.sprite;

        private void Awake()
        {
            _emotionButton = GetComponent<Button>();
        }

        /// <summary>
        /// The click subscription is made only after the UI manager resolves, so a click before
        /// that does nothing; if the object is disabled mid-await, the subscription is not added.
        /// </summary>
        private async void OnEnable()
        {
            var disableCount = _disableCount;
            _uiManager = await App.Common.ResolveAsync<CUIManager>().GetAwaiter();
            if (disableCount != _disableCount) return;
            _emotionButton.OnClickAsObservable().Subscribe(_ => OnEmotionButtonClick()).AddTo(_lifeTifeDisposables);
        }

        private void OnDisable()
        {
            // It is incremented before the subscriptions are cleared, so a pending OnEnable sees
            // the change and does not subscribe.
            _disableCount++;
            _lifeTifeDisposables.Clear();
        }

        private void OnEmotionButtonClick()
        {
            // The copy is placed at the world origin under the transform three levels up, so this
            // element needs a parent chain at least that deep.
            var go = LeanPool.Spawn(_emotionPrefab, Vector3.zero, Quaternion.identity, transform.parent.parent.parent);
            go.GetComponent<Image>().sprite = _emotionImage.sprite;
            // The delay is the linked timer's value read at click time, so LinkTimer must have run
            // before the first click.
            LeanPool.Despawn(go, _timeLeft.Value);
        }

        public void LinkTimer(ReactiveProperty<int> time)
        {
            _timeLeft = time;
        }
    }
}
