/*
 * Lists the game modes in a scroll view and rebuilds the whole list on each show. Items come from
 * a Lean pool in sortingOrder and subscribe to RefreshState. Any item raising it triggers a full
 * clear and refill, and hiding despawns and unsubscribes every item.
 */
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using Lean.Pool;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace SyvaNix.WelraTro.UI
{
    public class UIGameModeMenu : UIBase
    {
        #region Editor Fields

        [SerializeField] UIGameModeItem _gameModeItemPrefab;
        [SerializeField] ScrollRect _scrollRect;

        #endregion

        #region Fields

        CMain _main;
        readonly List<UIGameModeItem> _uiGameModes = new List<UIGameModeItem>();

        #endregion

        #region MonoBehaviour

        async void OnEnable()
        {
            // FillGameModes reads _main, so this resolve must have finished before the menu is
            // shown.
            _main = await App.Common.ResolveAsync<CMain>();
        }

        #endregion

        #region UIBase

        protected override Task OnShowBegin()
        {
            FillGameModes();
            
            return Task.CompletedTask;
        }
        
        protected override Task OnHideBegin()
        {
            ClearGameModes();
            
            return Task.CompletedTask;
        }

        #endregion

        #region Methods

        void FillGameModes()
        {
            
            // Sorted ascending by sortingOrder; OrderBy is stable, so modes with equal values keep
            // their data order.
            var gameModes = _main.ItemsData.Value.gameModes.OrderBy(g => g.sortingOrder).ToList();

            foreach (var gameModeData in gameModes)
            {
                var uiGameModeItem = LeanPool.Spawn(_gameModeItemPrefab, Vector3.zero, Quaternion.identity, _scrollRect.content);
                uiGameModeItem.Init(gameModeData);
                uiGameModeItem.RefreshState += OnRefreshStateHandler;
                _uiGameModes.Add(uiGameModeItem);
            }
        }

        void ClearGameModes()
        {
            if (_uiGameModes.Count == 0)
            {
                return;
            }

            foreach (var uiGameModeItem in _uiGameModes)
            {
                // Unsubscribing before despawn matters because pooled instances are reused;
                // otherwise the next fill would add a second handler to the same item.
                uiGameModeItem.RefreshState -= OnRefreshStateHandler;
                LeanPool.Despawn(uiGameModeItem);
            }
            
            _uiGameModes.Clear();
        }

        void OnRefreshStateHandler()
        {
            // A refresh rebuilds every item rather than updating the one that asked.
            ClearGameModes();
            FillGameModes();
        }

        #endregion
    }
}
