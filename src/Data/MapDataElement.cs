/*
 * Serializable inspector entry for one map: its id, icon, base-pack flag, a sorting order limited
 * to 0–1000, its Scenes value, its quality and a main-menu background sprite.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class MapDataElement
    {
        public string mapId;
        public Sprite mapIcon;
        public bool mapFromBasePack;
        [Range(0, 1000)]
        public int sortingOrder;
        public Scenes scene;
        public ItemQuality quality;
        public Sprite backForMainMenu;
    }
}
