/*
 * Serializable pair that maps a SkinRarity to a localization term, which ItemsData translates.
 */
using System;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class SkinRarityName
    {
        public SkinRarity rarity;
        public string rarityName;
    }
}
