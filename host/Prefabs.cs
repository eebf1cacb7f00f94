// TEMP (lead's local stand-in until the maps helper lands)
using System.Collections.Generic;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
namespace Host
{
    public static class Prefabs
    {
        public static GameObject Player() => Placeholders.Prefab("Player", null, false);
        public static GameObject Bot() => Placeholders.Prefab("Bot", null, false);
        public static List<ObjectManager.SkinPrefab> Skins() => new List<ObjectManager.SkinPrefab>();
        public static void Effects(EffectsManager m) { }
    }
    public static class Maps { public static void Register() { } }
}
