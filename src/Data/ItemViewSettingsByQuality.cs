/*
 * Serializable set of colors (neon, frame, two back colors and two gradient colors) keyed by one
 * ItemQuality value.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class ItemViewSettingsByQuality
    {
        public ItemQuality quality;
        public Color neonColor;
        public Color frameColor;
        public Color backColor1;
        public Color backColor2;
        public Color gradientColor1;
        public Color gradientColor2;
    }
}
