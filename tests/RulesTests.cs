/*
 * Checks two game rules. The first fact reads ItemsData from BootScene without booting the game.
 * The second boots a World, runs it for 30 seconds to reach the main menu, and follows the
 * back-key order through settings, FAQ and a popup.
 */
using Host;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        [Fact]
        public void ItemsDataLookupsAnswerFromTheShippedDataAndFallBackWhereTheyHaveAFallback()
        {
            using var world = new World(boot: false);
            var items = BootScene.Data<ItemsData>("ItemsData");

            // An unknown crest id falls back to the first crest's icon, and an out-of-range rarity
            // such as 99 gives an empty name.
            Assert.Same(items.crests.Find(c => c.crestId == "C03").crestIcon, items.GetCrestSpriteById("C03"));
            Assert.Same(items.crests[0].crestIcon, items.GetCrestSpriteById("unknown"));
            Assert.Equal(SkinTypes.B04, items.GetSkinTypeById("B04"));
            Assert.Equal("M02", items.GetMapIdByScene(Scenes.GameSimpleCollisions));
            Assert.Equal(string.Empty, items.GetSkinRarityName((SkinRarity)99));
            Assert.Contains(items.GetRandomCrestId(), items.crests.ConvertAll(c => c.crestId));
        }

        [Fact]
        public void TheBackKeyClosesAnOpenPopupFirstThenTheTopMenuAndShowsTheOneBelowAgain()
        {
            using var world = new World();
            world.Run(30);
            var ui = World.Resolve<CUIManager>();
            Assert.True(Game.Tap("settingsButton"));
            world.Run(1);
            Assert.True(Game.Tap("faqButton"));
            world.Run(1);
            Assert.Equal(Menus.FAQ, ui.CurrentMenuType.Value);

            // With a popup over the FAQ menu, the first back press only hides the popup; after
            // that, each press pops one menu in turn: FAQ, then Settings, then MainMenu.
            ui.ShowPopup.Execute(PopupType.Warning);
            world.Back();
            Assert.Equal(VisbilityStates.Hidden, Object.FindObjectOfType<UIRoot>().Popup.State);
            Assert.Equal(Menus.FAQ, ui.CurrentMenuType.Value);

            world.Back();
            Assert.Equal(Menus.Settings, ui.CurrentMenuType.Value);
            world.Back();
            Assert.Equal(Menus.MainMenu, ui.CurrentMenuType.Value);
        }
    }
}
