/*
 * Plays comic panels in order across two pages, showing each panel and then waiting a configured
 * interval before AutoShowNext shows the next one. ShowFirstPage starts from panel 0. Next
 * advances at once, and Skip quickly reveals the rest of the current page behind a rewind overlay.
 * All paths share _currentComics and _timer, and each disposes any pending timer before arming
 * another. _dontIncrement lets Skip set the index so that the next AutoShowNext shows that panel
 * itself. Stepping past the last panel calls CloseComics, which returns to the main menu.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace SyvaNix.WelraTro.UI
{
    public class Comics : MonoBehaviour
    {
        public Button NextComicsButton => _nextComicsButton;
        public Button SkipPageButton => _skipButton;
        [SerializeField]
        private Button _skipButton;
        [SerializeField]
        private Button _nextComicsButton;
        [SerializeField]
        private GameObject _filmRewindPanel;
        [SerializeField]
        private Animation _filmRewindAnim;

        [SerializeField]
        private GameObject _firstPage;
        [SerializeField]
        private GameObject _secondPage;
        /// <summary>
        /// Index of the first panel on the second page; panels with lower indices sit on the first
        /// page.
        /// </summary>
        [SerializeField]
        private int _comicsNumberForSecondPage = 5;

        /// <summary>
        /// Panels in display order; the same index picks the delay in IntervalsBetweenComics that
        /// follows each panel.
        /// </summary>
        [SerializeField]
        private List<UIBase> _comicsElems;

        private int _currentComics;

        private CUIManager _uiManager;
        private CConfig _config;
        /// <summary>
        /// Managers resolve asynchronously, so ShowFirstPage and the timers rely on this having
        /// finished before they read _config.
        /// </summary>
        private async void OnEnable()
        {
            _uiManager = await App.Common.ResolveAsync<CUIManager>();
            _config = await App.Common.ResolveAsync<CConfig>();
        }


        private IDisposable _timer;
        /// <summary>
        /// Example with 8 panels and a boundary of 5: from index 4 the call makes it 5, swaps pages
        /// and shows panel 5; from index 7 it makes 8 and closes before indexing past the list.
        /// </summary>
        private async void AutoShowNext()
        {
            if (!_dontIncrement)
            {
                _currentComics++;
            }
            else
            {
                _dontIncrement = false;
            }
            if (_currentComics == _comicsNumberForSecondPage)
            {
                HideFilmRewind();
                _firstPage.SetActive(false);
                _secondPage.SetActive(true);
            }

            if (_currentComics >= _comicsElems.Count)
            {
                CloseComics();
                return;
            }

            await _comicsElems[_currentComics].Show();
            // A Next or Skip pressed during the show has set a timer of its own.
            _timer?.Dispose();
            _timer = Observable.Timer(TimeSpan.FromSeconds(_config.Core.IntervalsBetweenComics[_currentComics])).Subscribe(_ => { AutoShowNext(); });
        }

        /// <summary>
        /// Set by Skip after it has already moved _currentComics, and consumed by the next
        /// AutoShowNext so that panel is not passed over.
        /// </summary>
        private bool _dontIncrement;
        public void OnNextComicsButton()
        {
            _timer?.Dispose();

            // From the last panel (Count - 1) onward, Next closes instead of advancing.
            if (_currentComics >= _comicsElems.Count - 1)
            {
                CloseComics();
                return;
            }
            AutoShowNext();
        }

        public async void OnSkipButton()
        {
            _timer?.Dispose();
            _filmRewindPanel.SetActive(true);
            _filmRewindAnim.Play();

            // On the first page, the remaining first-page panels are revealed. After the delay of
            // the last first-page panel (index boundary - 1), AutoShowNext shows the boundary
            // panel without incrementing.
            if (_currentComics < _comicsNumberForSecondPage)
            {
                SkipComics(0, _comicsNumberForSecondPage);
                _currentComics = _comicsNumberForSecondPage;
                _dontIncrement = true;
                _timer = Observable.Timer(TimeSpan.FromSeconds(_config.Core.IntervalsBetweenComics[_currentComics - 1])).Subscribe(_ => { AutoShowNext(); });
            }
            else if (_currentComics == _comicsNumberForSecondPage)
            {
                HideFilmRewind();
                _firstPage.SetActive(false);
                _secondPage.SetActive(true);
                await _comicsElems[_currentComics].Show();
                _currentComics++;
                _dontIncrement = true;
                _timer?.Dispose();
                _timer = Observable.Timer(TimeSpan.FromSeconds(_config.Core.IntervalsBetweenComics[_currentComics])).Subscribe(_ => { AutoShowNext(); });
            }
            else if (_currentComics > _comicsNumberForSecondPage && _currentComics < _comicsElems.Count)
            {
                SkipComics(_currentComics, _comicsElems.Count);
                _currentComics = _comicsElems.Count;
                // The index is now Count, so the timer's AutoShowNext steps past the end and
                // closes; the delay is the last configured interval.
                _timer = Observable.Timer(TimeSpan.FromSeconds(_config.Core.IntervalsBetweenComics[_config.Core.IntervalsBetweenComics.Length - 1])).Subscribe(_ => { AutoShowNext(); });
            }
            else
            {
                CloseComics();
            }
        }

        public async void ShowFirstPage()
        {
            foreach (var comics in _comicsElems)
            {
                await comics.Hide();
            }

            _firstPage.SetActive(true);
            _secondPage.SetActive(false);
            _currentComics = 0;
            await _comicsElems[_currentComics].Show();
            _timer?.Dispose();
            _timer = Observable.Timer(TimeSpan.FromSeconds(_config.Core.IntervalsBetweenComics[0])).Subscribe(_ => { AutoShowNext(); });
        }

        private void CloseComics()
        {
            _timer?.Dispose();
            _uiManager.Comics.Hide.Execute();
            _uiManager.ShowMenu.Execute(Menus.MainMenu);

            // show banner
            App.Common.Resolve<CAdsManager>().ShowBanner.Execute();
        }

        /// <summary>
        /// Reveals panels one by one with a short delay, skipping those already shown or appearing;
        /// the rewind overlay is hidden once every panel is revealed.
        /// </summary>
        private async void SkipComics(int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                if (_comicsElems[i].State == VisbilityStates.Shown || _comicsElems[i].State == VisbilityStates.Showing)
                {
                    continue;
                }
                // Show is not awaited, so the loop only paces when each reveal starts; because
                // this method is async void, Skip carries on and arms its timer while panels may
                // still be appearing.
                await Observable.Timer(TimeSpan.FromSeconds(_config.Core.SkipIntervalBetweenComics));

                _comicsElems[i].Show();
            }
            HideFilmRewind();
        }

        private void HideFilmRewind()
        {
            // Returns early when no overlay is active, so AutoShowNext can call it at every page
            // flip.
            if (_filmRewindPanel == null || !_filmRewindPanel.activeInHierarchy)
            {
                return;
            }
            _filmRewindAnim.Stop();
            _filmRewindPanel.SetActive(false);
        }
    }
}
