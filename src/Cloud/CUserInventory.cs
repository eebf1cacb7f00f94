/*
 * Describes the contract for a player's inventory: outputs give owned item instances, a reactive
 * soft-currency amount and an update signal, and an input command takes a soft-currency value to
 * sync.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using SyvaNix.WelraTro.Cloud;
using Common;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class CUserInventory : Contract<CUserInventory>
	{
        [Output] public List<ItemInstance> Items;
        [Output] public ReadOnlyReactiveProperty<int> SoftCurrency;

        [Input] public readonly ReactiveCommand<int> SyncSoftCurrency = new ReactiveCommand<int>();

        [Output] public readonly ReactiveCommand InventoryUpdated = new ReactiveCommand();
    }
}
