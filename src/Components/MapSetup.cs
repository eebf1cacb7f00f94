/*
 * Fills the CGameMap contract with its inspector data and registers it in the in-game scope while
 * enabled, disposing the registration on disable.
 */
using System;
using SyvaNix.WelraTro.Managers;
using Common;
using UnityEngine;
namespace SyvaNix.WelraTro.Components
{
	public class MapSetup : MonoBehaviour
	{
		private CGameMap _contract;
		private IDisposable _contractRegistration;
		[SerializeField] private MapSetupData _mapSetupData;

		private void OnEnable()
		{
			_contract = this.Get<CGameMap>();
			// Init runs before Register so anything resolving the contract sees filled data.
			_contract.Init(_mapSetupData);
			_contractRegistration = App.IngameVisibleOnly.Register(_contract);
		}

		private void OnDisable()
		{
			_contractRegistration.Dispose();
		}
	}
}
