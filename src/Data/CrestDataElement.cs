/*
 * Serializable inspector entry for one crest: its id, icon, base-pack flag, a sorting order
 * limited to 0–1000, and its quality.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class CrestDataElement
    {
        public string crestId;
        public Sprite crestIcon;
        public bool crestFromBasePack;
        [Range(0, 1000)]
        public int sortingOrder;
        public ItemQuality quality;
    }
}
