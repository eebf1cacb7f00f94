/*
 * Scene-side counterpart of CMapManager. OnEnable subscribes to the private map initializer
 * obtained through Init and to the spawn and map-object commands, resolves CConfig, and only then
 * registers the contract. When a map arrives, InitMap builds one spawn point per participant and
 * computes XZ border points from the configured sizes around the map center. SpawnPlayer draws
 * spawn points without replacement, so each player within one map initialization gets a different
 * point.
 */
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public partial class MapManager : MonoBehaviour
    {
        #region Exposed Fields
        #endregion


        #region Fileds
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private CMapManager        _contract;
        private CGameMap           _mapData;
        private CConfig            _settings;
        private List<Vector3>      _spawnPoints;
        #endregion


        #region Exposed Methods
        private async void OnEnable()
        {
            _contract = this.Get<CMapManager>();
            _contract
               .Init(out ReactiveCommand<CGameMap> mapInitializer);

            mapInitializer
               .Subscribe(InitMap)
               .AddTo(_lifetimeDisposables);

            _contract
               .SpawnPlayer
               .Subscribe(SpawnPlayer)
               .AddTo(_lifetimeDisposables);

            _contract
               .InitMapObjects
               .Subscribe(_ => InitMapObjects())
               .AddTo(_lifetimeDisposables);

            _contract
               .DeinitMapObjects
               .Subscribe(_ => DeinitMapObjects())
               .AddTo(_lifetimeDisposables);

            // InitMap reads _settings, and registration waits for this await, so code that
            // resolves the contract only finds it once the config is available.
            _settings = await App.Common.ResolveAsync<CConfig>();

            App.Common.Register(_contract);
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        private void InitMap(CGameMap map)
        {
            _mapData = map;

            CreateSpawnPoints();

            Vector3 center = _mapData.GetMapCenter();

            // Example: a center of (5,_,5) with an XSizeUnits of 10 gives a max x of 10 and a min
            // x of 0. The y value is always 0.
            _contract.MapMaxBorder.Value =
                new Vector3(center.x + _settings.Core.Map.XSizeUnits / 2,
                    0,
                    center.z + _settings.Core.Map.ZSizeUnits / 2);

            _contract.MapMinBorder.Value =
                new Vector3(center.x - _settings.Core.Map.XSizeUnits / 2,
                    0,
                    center.z - _settings.Core.Map.ZSizeUnits / 2);
        }

        private void DeinitMapObjects()
        {
            _contract.AllCarts.Clear();
            _contract.AllFridges.Clear();
            _contract.AllTiles.Clear();
            _contract.AllCollidableMeshes.Clear();
        }

        #endregion

        #region Inner Methods
        private void SpawnPlayer(GameObject player)
        {
            player.transform.SetParent(_mapData.GetPlayersParent());

            Vector3 point = GetFreeSpawnPoint();
            player.transform.position = point.GetX0Z();
            player.transform.localRotation = Quaternion.identity;

            // Random.Range(int, int) excludes its upper bound, so the added yaw is a whole number
            // of degrees from -180 to 179.
            player.transform.Rotate(Random.Range(-180, 180) * Vector3.up);

            player.SetActive(true);
        }

        private void CreateSpawnPoints()
        {
            _spawnPoints = new List<Vector3>();

            SpawnRegion spawnRegion = _mapData.GetSpawnRegions().RandomElement();

            // One more than the configured bot count.
            int participantCount = _settings.Core.Bots.TotalCount + 1;
            // Integer division: 4 participants give 90 degrees, while 7 give 51, which leaves a
            // 54-degree gap between the last point and the first.
            int angleStep = 360 / participantCount;

            // Point i lies on a ray at i*angleStep degrees around the region center, at a random
            // distance from 1 to Radius.
            participantCount.Every(i => {
                Vector3 spawnPoint = spawnRegion.Center.position
                                   + Quaternion.Euler(0, i * angleStep, 0) * Vector3.forward
                                   * Random.Range(1f, spawnRegion.Radius);

                _spawnPoints.Add(spawnPoint);
            });
        }

        private Vector3 GetFreeSpawnPoint()
        {
            Vector3 result = _spawnPoints.RandomElement();
            // Removing the chosen point means no two players spawned after the same InitMap share
            // a point.
            _spawnPoints.Remove(result);

            return result;
        }
        #endregion
    }
}
