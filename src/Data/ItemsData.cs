/*
 * A ScriptableObject asset, created from the Custom/Items menu, that holds every item catalogue
 * list edited in the inspector, along with helpers that search those lists by id, scene or enum.
 * Lookups use List.Find or FirstOrDefault, so each one returns the first matching entry. Only the
 * crest sprite lookup and the rarity and category name lookups handle a missing match. The other
 * lookups expect a matching entry to exist. The random id pickers copy the ids into an array and
 * choose one with UnityEngine.Random.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [CreateAssetMenu(menuName = "Custom/Items", fileName = "ItemsData", order = 2)]
    public partial class ItemsData : ScriptableObject
    {
        [Header("Crests")]
        public List<CrestDataElement> crests;
        [Header("Skins")]
        public List<SkinDataElement> skins;
        [Header("Maps")]
        public List<MapDataElement> maps;
        [Header("GameModes")]
        public List<GameModeDataElement> gameModes;
        [Header("Currency packs")]
        public List<CurrencyPackDataElement> currencyPacks;
        [Header("ItemViewSettingsByQuality")]
        public List<ItemViewSettingsByQuality> itemViewSettingsByQuality;
        public List<SkinRarityName> rarityNames;
        public List<SkinCategoryName> categoryNames;
    }

    public partial class ItemsData
    {
        /// <summary>
        /// Falls back to the first crest's icon when no entry has the id, so the crests list must
        /// hold at least one element.
        /// </summary>
        public Sprite GetCrestSpriteById(string id)
        {
            var crestElement = crests.Find(c => c.crestId == id);
            if (crestElement == null)
                return crests[0].crestIcon;
            
            return crestElement.crestIcon;
        }

        /// <summary>
        /// Picks a uniformly random crest id. Random.Range's int overload excludes its upper bound,
        /// so with 5 crests the index runs from 0 to 4.
        /// </summary>
        public string GetRandomCrestId()
        {
            var availableIds = new string[crests.Count];
            for (var i = 0; i < crests.Count; i++)
            {
                availableIds[i] = crests[i].crestId;
            }

            var index = Random.Range(0, availableIds.Length);
            return availableIds[index];
        }

        /// <summary>
        /// Returns the type of the first skin whose skindId matches; a matching entry is expected
        /// to exist.
        /// </summary>
        public SkinTypes GetSkinTypeById(string id)
        {
            var skinElement = skins.Find(s => s.skindId == id);
            return skinElement.skinType;
        }

        public Sprite GetSkinSpriteById(string id)
        {
            var skinElement = skins.Find(c => c.skindId == id);
            return skinElement.skinIcon;
        }

        public string GetRandomSkinId()
        {
            var availableIds = new string[skins.Count];
            for (var i = 0; i < skins.Count; i++)
            {
                availableIds[i] = skins[i].skindId;
            }

            var index = Random.Range(0, availableIds.Length);
            return availableIds[index];
        }

        /// <summary>
        /// Returns an empty string when no rarity name is configured. Otherwise the stored name is
        /// treated as a localization term and translated through LocalizationManager.
        /// </summary>
        public string GetSkinRarityName(SkinRarity rarity)
        {
            var skinRarityName = rarityNames.FirstOrDefault(r => r.rarity == rarity);
            if (skinRarityName == null)
                return string.Empty;

            return LocalizationManager.GetTranslation(skinRarityName.rarityName);
        }
        
        /// <summary>
        /// Unlike the rarity lookup, the category name is returned as stored, without translation,
        /// or as an empty string when none is configured.
        /// </summary>
        public string GetSkinCategoryName(SkinCategory category)
        {
            var skinCategoryName = categoryNames.FirstOrDefault(c => c.category == category);
            if (skinCategoryName == null)
                return string.Empty;

            return skinCategoryName.categoryName;
        }

        public Sprite GetMapSpriteById(string id)
        {
            var mapElement = maps.Find(m => m.mapId == id);
            return mapElement.mapIcon;
        }

        /// <summary>
        /// Maps a scene back to the first map id configured with it. GetBackForMenuByScene uses the
        /// same scene match to return the main-menu background.
        /// </summary>
        public string GetMapIdByScene(Scenes scene)
        {
            var mapElement = maps.Find(m => m.scene == scene);
            return mapElement.mapId;
        }

        public Sprite GetGameModeSpriteById(string id)
        {
            var gameModeElement = gameModes.Find(g => g.gameModeId == id);
            return gameModeElement.gameModeIcon;
        }

        public Sprite GetBackForMenuByScene(Scenes scene)
        {
            var mapElement = maps.Find(m => m.scene == scene);
            return mapElement.backForMainMenu;
        }
    }
}
