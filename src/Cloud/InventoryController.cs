/*
 * Keeps the inventory contract filled from the PlayFab payload. On enable it resolves the manager,
 * gives the contract an empty item list and a read-only view of a private coin property, then
 * subscribes to payloads and coin-sync requests until disable clears them.
 */
using System.Collections.Generic;
using Common;
using PlayFab;
using PlayFab.ClientModels;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// Fills CUserInventory from each payload: the items and the coin balance, then reports the
    /// update. Coins earned offline are added to the server on request.
    /// </summary>
    public class InventoryController : MonoBehaviour
    {
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private readonly IntReactiveProperty _softCurrency = new IntReactiveProperty();
        private CPlayFabManager _playFab;
        private CUserInventory _contract;

        private async void OnEnable()
        {
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _contract = _playFab.UserInventory;
            _contract.Items = new List<ItemInstance>();
            // Only this class writes the coins, either from the payload or from the server's
            // balance after an add.
            _contract.SoftCurrency = new ReadOnlyReactiveProperty<int>(_softCurrency);

            _playFab.Payload.Where(p => p != null).Subscribe(ReadPayload).AddTo(_lifeTimeDisposables);
            _contract.SyncSoftCurrency.Subscribe(AddSoftCurrency).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void ReadPayload(GetPlayerCombinedInfoResultPayload payload)
        {
            _contract.Items = payload.UserInventory ?? new List<ItemInstance>();
            // Without a CO entry the previous balance stays, yet InventoryUpdated still fires
            // after the items are replaced.
            if (payload.UserVirtualCurrency != null && payload.UserVirtualCurrency.TryGetValue(VirtualCurrencyEnum.CO.ToString(), out var coins))
                _softCurrency.Value = coins;
            _contract.InventoryUpdated.Execute();
        }

        private void AddSoftCurrency(int amount)
        {
            if (!_playFab.IsLogged) return;

            var request = new AddUserVirtualCurrencyRequest { VirtualCurrency = VirtualCurrencyEnum.CO.ToString(), Amount = amount };
            PlayFabClientAPI.AddUserVirtualCurrency(request,
                result => _softCurrency.Value = result.Balance,
                error => Debug.LogError(error.GenerateErrorReport()));
        }
    }
}
