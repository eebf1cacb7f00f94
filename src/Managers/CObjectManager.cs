using System;
using Common;
using SyvaNix.WelraTro.Components;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Makes the match's player and bot objects and the skins they wear.
    /// </summary>
    public class CObjectManager : Contract<CObjectManager>
    {
        /// <summary>
        /// Players come out inactive; spawning them on the map activates them.
        /// </summary>
        [Output] public Func<GameObject> CreatePlayer;

        [Output] public Func<GameObject> CreateBotPlayer;

        /// <summary>
        /// A new skin object of the type; its owner parents and destroys it.
        /// </summary>
        [Output] public Func<SkinTypes, SkinComponent> GetSkin;
    }
}
