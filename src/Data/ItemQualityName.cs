/*
 * Serializable pair that maps one ItemQuality value to a display name string.
 */
using System;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class ItemQualityName
    {
        public ItemQuality quality;
        public string qualityName;
    }
}
