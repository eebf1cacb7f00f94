/*
 * Turns a horizontally scrolling grid into pages. Init records the normalized scroll position of
 * each page, the next and previous buttons step one page, and releasing a drag snaps to the
 * nearest page. Moves are animated by a coroutine wrapped in an observable, and starting a new
 * move cancels the running one. The 1-based current page drives button interactivity and three dot
 * toggles for first, middle and last. Init must run before paging; DeInit clears the page data and
 * turns off drag snapping.
 */
namespace SyvaNix.WelraTro.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using SyvaNix.WelraTro.Managers;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using UniRx;

    public class UIGridHorizontalScrollSnap : MonoBehaviour, IEndDragHandler
    {
        [SerializeField] private GridLayoutGroup _gridLG;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Button _nextPageButton;
        [SerializeField] private Button _prevPageButton;
        [SerializeField] private Toggle[] _dotToggles;

        /// <summary>
        /// _cellsInRow sets the page width in cells, and _cellsInPage sets how many siblings each
        /// page spans.
        /// </summary>
        [SerializeField] private int _cellsInRow = 3;
        [SerializeField] private int _cellsInPage = 9;
        [SerializeField] private float _transitionTime = 0.5f;

        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

        private List<RectTransform> _items;
        /// <summary>
        /// Normalized horizontal scroll positions, one per page, with the first page at 0.
        /// </summary>
        private List<float> _pagesNormalPosX;

        private bool _isInited;
        private float _gridWidth;
        private float _pageWidth;

        private IDisposable _transition;
        private int _currentPage;

        /// <summary>
        /// This is the 1-based page number, and setting it updates the buttons and dots. Before
        /// Init the page list is null, so the next button does not count the page as the last one.
        /// </summary>
        private int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                _prevPageButton.interactable = _currentPage != 1;
                _nextPageButton.interactable = _currentPage != _pagesNormalPosX?.Count;

                if (CurrentPage == 1)
                {
                    _dotToggles[0].isOn = true;
                }
                else if (CurrentPage == _pagesNormalPosX?.Count)
                {
                    _dotToggles[_dotToggles.Length - 1].isOn = true;
                }
                else
                {
                    // Every page strictly between the first and the last lights the same middle
                    // dot, so three toggles cover any page count.
                    _dotToggles[1].isOn = true;
                }
            }
        }

        private void OnEnable()
        {
            _nextPageButton.OnClickAsObservable().Subscribe(_ => NextPage()).AddTo(_lifeTimeDisposables);
            _prevPageButton.OnClickAsObservable().Subscribe(_ => PrevPage()).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _transition?.Dispose();
            _lifeTimeDisposables.Clear();
        }

        public void Init(List<UICrestItem> crestItems)
        {
            // Example: constraintCount 9, a cell width of 200 and _cellsInRow 3 give a grid width
            // of 1800, a page width of 600 and a space of 600 / 1800 / 2 ≈ 0.167.
            _gridWidth = _gridLG.constraintCount * _gridLG.cellSize.x;
            _pageWidth = _cellsInRow * _gridLG.cellSize.x;

            float space = _pageWidth / _gridWidth / 2;

            _items = new List<RectTransform>();
            foreach (var crestItem in crestItems)
            {
                _items.Add(crestItem.transform as RectTransform);
            }

            _pagesNormalPosX = new List<float>
            {
                0
            };

            int nextPagePosition = _cellsInPage;
            int pageIndex = 1;

            foreach (var item in _items)
            {
                // A new page starts at each sibling index that is a multiple of _cellsInPage. The
                // target only advances on a match, so the indices must reach each multiple in list
                // order. With 27 items and the numbers above, indices 9 and 18 add 0.333 + 0.167 =
                // 0.5 and 0.667 + 0.167 ≈ 0.833.
                if (item.transform.GetSiblingIndex() == nextPagePosition)
                {
                    float normalPosX = _pageWidth / _gridWidth * pageIndex;
                    _pagesNormalPosX.Add(normalPosX + space);
                    nextPagePosition += _cellsInPage;
                    pageIndex++;
                }
            }

            CurrentPage = 1;
            _isInited = true;
        }

        public void DeInit()
        {
            _items = null;
            _pagesNormalPosX = null;
            _isInited = false;
        }

        private void NextPage()
        {
            CurrentPage++;
            // The last page scrolls to 1, the right edge, rather than to its stored position.
            CenterToItem(CurrentPage == _pagesNormalPosX.Count ? 1 : _pagesNormalPosX[CurrentPage - 1]);
        }

        private void PrevPage()
        {
            CurrentPage--;
            // The first page scrolls to 0, its stored position.
            CenterToItem(CurrentPage == 1 ? 0 : _pagesNormalPosX[CurrentPage - 1]);
        }

        private void CenterToItem(float normalPos)
        {
            // Disposing the previous subscription stops its coroutine, so two transitions never
            // drive the scroll position at once.
            _transition?.Dispose();

            _transition = Observable
                .FromCoroutine(token => TransitionPage(normalPos))
                .Subscribe();
        }

        private void AutoCenterToItem()
        {
            if (!_isInited)
                return;

            bool needCenter = true;
            float currentNormalPos = _scrollRect.horizontalNormalizedPosition;
            foreach (var normalPos in _pagesNormalPosX)
            {
                // Already within 0.01 of a page, so no snap is needed; that page becomes current.
                if (Math.Abs(normalPos - currentNormalPos) < 0.01f)
                {
                    needCenter = false;
                    CurrentPage = _pagesNormalPosX.IndexOf(normalPos) + 1;
                }
            }

            if (!needCenter)
                return;
            
            // Picks the stored position nearest the current one, and a tie keeps the later entry.
            // Example: pages [0, 0.5, 0.833] and a position of 0.6 give 0.5, which is page 2.
            float foundClosestPage = _pagesNormalPosX.DefaultIfEmpty().Aggregate((x, y) =>
                Mathf.Abs(x - currentNormalPos) < Mathf.Abs(y - currentNormalPos) ? x : y);

            // The first and last pages snap to the scroll edges 0 and 1, the same targets the
            // buttons use.
            if (Mathf.Abs(foundClosestPage - _pagesNormalPosX[0]) < 0.01f)
            {
                CenterToItem(0);
                CurrentPage = 1;
            }
            else if (Mathf.Abs(foundClosestPage - _pagesNormalPosX.Last()) < 0.01f)
            {
                CenterToItem(1);
                CurrentPage = _pagesNormalPosX.Count;
            }
            else
            {
                CenterToItem(foundClosestPage);
                CurrentPage = _pagesNormalPosX.IndexOf(foundClosestPage) + 1;
            }
        }

        #region Unity events

        public void OnEndDrag(PointerEventData eventData)
        {
            AutoCenterToItem();
        }

        #endregion
        
        private IEnumerator TransitionPage(float targetPos)
        {
            var t = 0f;
            var startPos = _scrollRect.horizontalNormalizedPosition;
            // Mathf.Lerp clamps its factor at 1, so after _transitionTime the position equals the
            // target and the loop ends. A start already within 0.01 of the target moves nothing.
            while (Math.Abs(_scrollRect.horizontalNormalizedPosition - targetPos) > 0.01f)
            {
                t += Time.deltaTime;
                _scrollRect.horizontalNormalizedPosition = Mathf.Lerp(startPos, targetPos, t / _transitionTime);
                yield return null;
            }
        }
    }
}
