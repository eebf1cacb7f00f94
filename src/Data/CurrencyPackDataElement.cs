/*
 * Serializable inspector entry for one currency pack, pairing its id with an icon, a quality and a
 * particle effect prefab.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class CurrencyPackDataElement
    {
        public string currencyPackId;
        public Sprite currencyPackIcon;
        public ItemQuality quality;
        public ParticleSystem fxPrefab;
    }
}
