/*
 * Serializable inspector entry for one skin: its id, icon, skin type, base-pack flag, a sorting
 * order limited to 0–1000, and its quality, rarity and category.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class SkinDataElement
    {
        public string skindId;
        public Sprite skinIcon;
        public SkinTypes skinType;
        public bool skinFromBasePack;
        [Range(0, 1000)]
        public int sortingOrder;
        public ItemQuality quality;
        public SkinRarity rarity;
        public SkinCategory category;
    }
}
