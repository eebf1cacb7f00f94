/*
 * Serializable scene references and settings a map passes into CGameMap through MapSetup: center,
 * size, parents, lights, spawn regions, apocalypse settings and view objects.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;
namespace SyvaNix.WelraTro.Components
{
	[Serializable]
	public class MapSetupData
	{
		public Transform MapCenter;
		public Vector3 MapSize;
		public Transform PlayersParent;
		public Transform EatenFoodAnchor;
		public List<Light> PointLights;
		public List<SpawnRegion> SpawnRegions;
		public ApocalypseSettings ApocalypseSettings;
		public MapSetupViewData ViewData;
	}

	[Serializable]
	public class MapSetupViewData
	{
		public FallingTilesData FloorTiles;
		public List<GameObject> ApocalypseFallObjects;
	}
}
