/*
 * Serializable pair of a centre Transform and a radius, editable in the Inspector.
 */
using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    [Serializable]
    public class SpawnRegion
    {
        public Transform Center;
        public float Radius;
    }
}
