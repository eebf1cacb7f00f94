/*
 * Holds the map state that other code reads and the commands that drive it. InitMap resolves a
 * CGameMap asynchronously, stores it in Data and then fires the private InitMapInternal command.
 * Only code holding the command reference handed out by Init can observe that command, and
 * MapManager obtains it in OnEnable. GetRandomInMapPoint and MoveFoodToEaten dereference
 * Data.Value, so they need InitMap to have finished first.
 */
using System.Threading.Tasks;
using SyvaNix.WelraTro.Components;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
	public class CMapManager : Common.Contract<CMapManager>
	{
		#region Fields
		[Input]
		public readonly ReactiveCommand<GameObject> SpawnPlayer = new ReactiveCommand<GameObject>();

		[Input]
		public readonly ReactiveCommand InitMapObjects   = new ReactiveCommand();

		[Input]
		public readonly ReactiveCommand DeinitMapObjects = new ReactiveCommand();

		[Output]
		public readonly ReactiveCollection<FoodCart> AllCarts = new ReactiveCollection<FoodCart>();

		[Output]
		public readonly ReactiveCollection<FoodFridge> AllFridges = new ReactiveCollection<FoodFridge>();

		[Output]
		public readonly ReactiveCollection<FloorTile> AllTiles = new ReactiveCollection<FloorTile>();

		[Output]
		public readonly ReactiveCollection<CollidableMesh> AllCollidableMeshes = new ReactiveCollection<CollidableMesh>();

		/// <summary>
		/// Kept private so that only code given the command through Init can subscribe to map
		/// initialization.
		/// </summary>
		private readonly ReactiveCommand<CGameMap> InitMapInternal = new ReactiveCommand<CGameMap>();

		public readonly ReactiveProperty<Vector3> MapMaxBorder = new ReactiveProperty<Vector3>();
		public readonly ReactiveProperty<Vector3> MapMinBorder = new ReactiveProperty<Vector3>();
		public readonly ReactiveProperty<CGameMap> Data = new ReactiveProperty<CGameMap>();
		#endregion

		#region Exposed Methods
		public async Task InitMap()
		{
			CGameMap map = await App.IngameVisibleOnly.ResolveAsync<CGameMap>();
			// Data is set before Execute, so subscribers that read Data.Value during the command
			// already see the new map.
			Data.Value = map;
			InitMapInternal.Execute(map);
		}

		public void Init(out ReactiveCommand<CGameMap> mapInitializer)
		{
			mapInitializer = InitMapInternal;
		}

		public Vector3 GetRandomInMapPoint()
		{
			Vector3 center = Data.Value.GetMapCenter();
			Vector3 size   = Data.Value.GetMapSize();

			// Picks x and z uniformly inside the map rectangle: a center of (10,0,4) and a size of
			// (20,_,8) give x in [0,20] and z in [0,8], with y fixed at the center's height.
			return new Vector3(
				Random.Range(center.x - size.x / 2, center.x + size.x / 2),
				Data.Value.GetMapCenter().y,
				Random.Range(center.z - size.z / 2, center.z + size.z / 2));
		}

		public void MoveFoodToEaten(Transform foodTransform)
		{
			// Transform.SetParent keeps the world position by default, so the food only changes
			// parent and does not visibly move.
			foodTransform.SetParent(Data.Value.GetEatenFoodAnchor());
		}
		#endregion
	}
}
