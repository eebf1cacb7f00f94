/*
 * Animates a loading label by appending up to three dots to its starting text, one step every 0.2
 * seconds, and starts the cycle over each time the object is enabled.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIDotProcess : MonoBehaviour
    {
        [SerializeField] private Text _loadingText;
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        private string _loading;
        private IDisposable _dotProcess;

        private void Awake()
        {
            // The base text is read once, so the dots never pile onto text that already has some.
            _loading = _loadingText.text;
        }

        private void OnEnable()
        {
            _dotProcess = Observable.FromCoroutine(DotProcess, false).Subscribe().AddTo(_showTimeDisposables);
        }

        private void OnDisable()
        {
            _dotProcess?.Dispose();
            _showTimeDisposables.Clear();
        }

        /// <summary>
        /// Each pass shows the four states for 0.2 s each, so a full cycle takes 0.8 s; it runs
        /// until OnDisable disposes the subscription.
        /// </summary>
        private IEnumerator DotProcess()
        {
            while (true)
            {
                _loadingText.text = _loading;

                yield return new WaitForSeconds(0.2f);

                _loadingText.text = _loading + ".";

                yield return new WaitForSeconds(0.2f);

                _loadingText.text = _loading + ". .";

                yield return new WaitForSeconds(0.2f);

                _loadingText.text = _loading + ". . .";

                yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
