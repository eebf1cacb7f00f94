/*
 * Holds the map setup data handed over by Init and exposes its parts through getters; MapSetup
 * calls Init before registering the contract, and each Get method dereferences that data, so
 * calling one before Init throws.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
namespace SyvaNix.WelraTro.Components
{
	public class CGameMap : Contract<CGameMap>
	{
		private MapSetupData _mapSetupData;
		public MapSetupData SetupData => _mapSetupData;

		public Transform GetPlayersParent()
		{
			return _mapSetupData.PlayersParent;
		} 
		
		public Transform GetEatenFoodAnchor()
		{
			return _mapSetupData.EatenFoodAnchor;
		} 
		
		public Vector3 GetMapSize()
		{
			return _mapSetupData.MapSize;
		}

		public Vector3 GetMapCenter()
		{
			return _mapSetupData.MapCenter.position;
		}

		public List<SpawnRegion> GetSpawnRegions()
		{
			return _mapSetupData.SpawnRegions;
		}

		public void Init(MapSetupData mapSetupData)
		{
			_mapSetupData = mapSetupData;
		}
	}
}
