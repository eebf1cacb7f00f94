/*
 * Serializable inspector entry for one game mode: its id, icon, GameModes value, quality and a
 * sorting order limited to 0–1000.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class GameModeDataElement
    {
        public string gameModeId;
        public Sprite gameModeIcon;
        public GameModes gameMode;
        [Range(0, 1000)]
        public int sortingOrder;
        public ItemQuality quality;
    }
}
