using System;
using System.Collections.Generic;
using Common;
using SyvaNix.WelraTro.Components;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Provides CObjectManager from the player, bot and skin prefabs.
    /// </summary>
    public class ObjectManager : MonoBehaviour
    {
        [Serializable]
        public class SkinPrefab
        {
            public SkinTypes Type;
            public SkinComponent Prefab;
        }

        /// <summary>
        /// Both player prefabs are stored inactive, so their copies start inactive too.
        /// </summary>
        [SerializeField] private GameObject _playerPrefab;
        [SerializeField] private GameObject _botPrefab;
        [SerializeField] private List<SkinPrefab> _skins;

        private CObjectManager _contract;
        private IDisposable _registration;

        private void OnEnable()
        {
            _contract = this.Get<CObjectManager>();
            _contract.CreatePlayer = () => Instantiate(_playerPrefab);
            _contract.CreateBotPlayer = () => Instantiate(_botPrefab);
            _contract.GetSkin = type => Instantiate(_skins.Find(s => s.Type == type).Prefab);
            _registration = App.Common.Register(_contract);
        }

        private void OnDisable()
        {
            _registration.Dispose();
        }
    }
}
