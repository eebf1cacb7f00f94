/*
 * Floating points-change label that moves upward and returns itself to the Lean pool.
 * ShowPointsDiff writes a signed, coloured value and starts the MoveUp coroutine. When the
 * coroutine completes, the observable built from it emits and the object is despawned. Disabling
 * the label disposes that subscription.
 */
using System.Collections;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIPopupText : MonoBehaviour
    {
        [SerializeField] private float _showTime;
        [SerializeField] private float _offsetY;
        [SerializeField] private Color _addPointsColor;
        [SerializeField] private Color _deletePointsColor;

        private RectTransform _rectTransform;
        private Text _text;
        
        /// <summary>
        /// Elapsed time and the interpolation fraction used by MoveUp.
        /// </summary>
        private float _currentTime;
        private float _t;
        
        private System.IDisposable _waitPopup;

        private void Awake()
        {
            _text = GetComponent<Text>();
            _rectTransform = transform as RectTransform;
        }

        void OnDisable()
        {
            _waitPopup?.Dispose();
        }

        public void ShowPointsDiff(int diff)
        {
            // A diff of zero matches neither branch, so the previous text and colour stay as they
            // were.
            if (diff > 0)
            {
                _text.text = "+" + diff;
                _text.color = _addPointsColor;
            }
            else if (diff < 0)
            {
                _text.text = diff.ToString();
                _text.color = _deletePointsColor;
            }

            // The despawn runs only when MoveUp has finished; disposing _waitPopup in OnDisable
            // stops both the motion and the despawn.
            _waitPopup = Observable.FromCoroutine(MoveUp).Subscribe(_ => LeanPool.Despawn(gameObject));
        }

        private IEnumerator MoveUp()
        {
            Vector3 startPos = _rectTransform.anchoredPosition;
            _currentTime = 0;
            // Linear rise from the start position to _offsetY above it. Example: with _showTime
            // 0.5 and _offsetY 40, the label is 20 units up after 0.25 s. On the final frame _t
            // can exceed 1, and Vector3.Lerp clamps it to the end position.
            while (_currentTime <= _showTime)
            {
                _currentTime += Time.deltaTime;
                _t = _currentTime / _showTime;
                _rectTransform.anchoredPosition =
                    Vector3.Lerp(startPos, new Vector3(startPos.x, startPos.y + _offsetY, startPos.z), _t);
                yield return null;
            }
        }
    }
}
