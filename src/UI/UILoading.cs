/*
 * Shows a loading label with one to three dots after it, plus a bare-text stage, animated while
 * the object is enabled. The localized text is read in `Awake` and again at each show, so a
 * language change since the last show is applied. The animation starts in `OnEnable` and is
 * disposed in `OnDisable`.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UILoading : UIBase
    {
        [SerializeField] private Text _loadingText = null;

        private string _loading;

        private IDisposable _dotProcess;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        protected override void Awake()
        {
            base.Awake();
            _loading = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_LOADING");
        }

        private void OnEnable()
        {
            _dotProcess = Observable.FromCoroutine(DotProcess).Subscribe();
        }

        protected override Task OnShowBegin()
        {
            //Обновление перевода
            _loading = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_LOADING");
            return Task.CompletedTask;
        }

        private void OnDisable()
        {
            // Stops the endless dot loop so it does not keep writing to the label while disabled.
            _dotProcess.Dispose();
            _lifetimeDisposables.Clear();
        }

        private IEnumerator DotProcess()
        {
            // Four stages at 0.2 s each give a 0.8 s cycle. Each stage rebuilds the text from
            // `_loading`, so a refreshed translation appears on the next stage.
            while (true)
            {
                _loadingText.text = _loading;
                yield return new WaitForSeconds(0.2f);
                _loadingText.text = _loading + ".";
                yield return new WaitForSeconds(0.2f);
                _loadingText.text = _loading + "..";
                yield return new WaitForSeconds(0.2f);
                _loadingText.text = _loading + "...";
                yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
