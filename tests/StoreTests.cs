/*
 * Drives the in-game store through its UI and PlayFab: coin and real-money skin purchases, coin
 * packs, the free rewarded pack, post-match offers, offline behaviour and item state rules.
 * AtMainMenu boots a World to the main menu with the 100 starting coins, plus any extra synced to
 * the server. OpenSkins and OpenCurrency tap into the store tabs. BuyOrSelectSkin and BuyPack
 * press a private button by its field name, then let the store settle for three seconds. Owns,
 * Coins and State read the results from the PlayFab inventory, the user data and the skin tile.
 */
using System.Collections.Generic;
using System.Linq;
using AppodealAds.Unity.Api;
using com.adjust.sdk;
using Host;
using PlayFab;
using PlayFab.ClientModels;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        static CPlayFabManager PlayFab => World.Resolve<CPlayFabManager>();
        static CUserDataManager User => World.Resolve<CUserDataManager>();
        static int Coins => User.SoftCurrency.Value;
        /// <summary>
        /// Ownership is judged from the PlayFab inventory, not from the local skin id.
        /// </summary>
        static bool Owns(string id) => PlayFab.UserInventory.Items.Exists(i => i.ItemId == id);

        /// <summary>A booted world at the main menu, with coins added through the game's own sync to the server.</summary>
        static World AtMainMenu(int extraCoins = 0)
        {
            var world = new World();
            world.Run(30);
            // Extra coins go through SyncSoftCurrency, so the server and local balances agree
            // before any purchase.
            if (extraCoins > 0) PlayFab.UserInventory.SyncSoftCurrency.Execute(extraCoins);
            world.Run(1);
            return world;
        }

        static void OpenSkins(World world)
        {
            Assert.True(Game.Tap("skinAreaButton"));
            world.Run(3);
            Assert.Equal(Menus.Store, World.Menu);
        }

        static void OpenCurrency(World world)
        {
            OpenSkins(world);
            Assert.True(Game.Tap("currencyTabToggle"));
            world.Run(3);
        }

        /// <summary>Clicks a skin's tile, then the details view's action button (buy or select).</summary>
        static void BuyOrSelectSkin(World world, string id)
        {
            // Single fails if the tile is missing or appears twice, and Press must report a click
            // on the tile's private _selfButton.
            Assert.True(Object.FindObjectsOfType<UISkinItem>().Single(t => t.SkinItem.Id == id).Get<Button>("_selfButton").Press());
            Assert.True(Game.Tap("actionButton"));
            world.Run(3);
        }

        static void BuyPack(World world, string id)
        {
            Assert.True(Object.FindObjectsOfType<UICurrencyPackItem>().Single(p => p.CurrencyPackId == id).Get<Button>("_buyButton").Press());
            world.Run(3);
        }

        /// <summary>
        /// Reads the skin's store state as its tile holds it, for example Selected for the equipped
        /// skin.
        /// </summary>
        static ItemStoreState State(string id) => Object.FindObjectsOfType<UISkinItem>().Single(t => t.SkinItem.Id == id).SkinItem.State;

        [Fact]
        public void BuyingASkinWithCoinsTakesThePriceAddsItToTheInventoryAndEquipsIt()
        {
            using var world = AtMainMenu(extraCoins: 200);
            // 100 starting coins plus 200 synced gives 300. B02 then costs 250, which leaves 50
            // and records 250 as expenses.
            Assert.Equal(300, Coins);
            OpenSkins(world);

            BuyOrSelectSkin(world, "B02");

            Assert.Equal(50, Coins);
            Assert.True(Owns("B02"));
            Assert.Equal("B02", User.SkinID.Value);
            Assert.Equal(ItemStoreState.Selected, State("B02"));
            Assert.Equal(250, SaveSystem.LoadExpenses());
        }

        [Fact]
        public void TheSkinsTabLabelsTheCategoryScrolledTo()
        {
            using var world = AtMainMenu();
            OpenSkins(world);
            Assert.Equal("Burgers", Object.FindObjectOfType<UISkinsTab>().Get<Text>("_skinCategoryText").text); // the seed's one category
        }

        [Fact]
        public void ARealMoneySkinAnsweredUnpaidGrantsNothingAndAPaidOneIsValidatedAndGranted()
        {
            using var world = AtMainMenu();
            OpenSkins(world);

            // The first attempt at B08 is answered unpaid: nothing is owned, B01 stays equipped,
            // no purchase is confirmed and no popup remains.
            BuyOrSelectSkin(world, "B08");
            Assert.False(Owns("B08"));
            Assert.Equal("B01", User.SkinID.Value);
            Assert.Empty(UnityPurchasingStandIn.Confirmed);
            Assert.Equal(VisbilityStates.Hidden, Object.FindObjectOfType<UIRoot>().Popup.State);

            // After PayNextPurchase, the same action button is pressed again from the details
            // view, which is still open. The purchase is then validated and confirmed once, and
            // coins stay at 100.
            UnityPurchasingStandIn.PayNextPurchase();
            Assert.True(Game.Tap("actionButton"));
            world.Run(3);
            Assert.True(Owns("B08"));
            Assert.Equal("B08", User.SkinID.Value);
            Assert.Equal(new[] { "B08" }, UnityPurchasingStandIn.Confirmed);
            Assert.Equal(100, Coins);
        }

        [Fact]
        public void APaidCoinPackCreditsItsCoinsShowsTheRewardAndIsTracked()
        {
            using var world = AtMainMenu();
            OpenCurrency(world);

            UnityPurchasingStandIn.PayNextPurchase();
            BuyPack(world, "coins_small");

            // coins_small adds 500 to the 100 starting coins and is consumed rather than kept in
            // the inventory. It opens the reward menu and is reported once to Adjust at 0.99 USD
            // and to DevToDev as RealPayment; the saved income is 500.
            Assert.Equal(600, Coins);
            Assert.False(Owns("coins_small"));
            Assert.Equal(Menus.GetReward, World.Menu);
            var tracked = Assert.Single(Adjust.Tracked);
            Assert.Equal(("inapp", "USD"), (tracked.eventToken, tracked.currency));
            Assert.Equal(0.99, tracked.revenue.Value, 3);
            Assert.Contains(DevToDev.Analytics.Events, e => e.name == "RealPayment");
            Assert.Equal(500, SaveSystem.LoadIncome());
        }

        [Fact]
        public void EachCoinPackCardKeepsOneEffectOverRepeatedVisits()
        {
            using var world = AtMainMenu();
            OpenCurrency(world);
            // Searches every pack card's FX holder, including inactive children, but counts only
            // the particle systems whose own object is active.
            static int Effects() => Object.FindObjectsOfType<UICurrencyPackItem>().Sum(p => p.FxHolderRectTrans.GetComponentsInChildren<ParticleSystem>(true).Count(f => f.gameObject.activeSelf));
            var first = Effects();
            Assert.Equal(4, first); // one per coin pack, none on the starter pack

            // Switching to the skins tab and back must not add a second effect to any card.
            Assert.True(Game.Tap("skinsTabToggle"));
            world.Run(3);
            Assert.True(Game.Tap("currencyTabToggle"));
            world.Run(3);
            Assert.Equal(first, Effects());
        }

        [Fact]
        public void TheFreeCoinPackPlaysARewardedAdThenCreditsItsCoins()
        {
            using var world = AtMainMenu();
            OpenCurrency(world);

            BuyPack(world, "coins_free");

            // coins_free shows a rewarded video and credits 50 coins, taking the balance from 100
            // to 150.
            Assert.Contains(Appodeal.Shown, s => s.adType == Appodeal.REWARDED_VIDEO);
            Assert.Equal(150, Coins);
            Assert.Equal(Menus.GetReward, World.Menu);
        }

        [Theory]
        [InlineData(200, 1, "B02")]
        [InlineData(0, 2, null)]
        [InlineData(0, 3, "B07 B08")]
        public void AfterAFinishedMatchTheStoreOffersAnAffordableSkinElseARealMoneyOneEveryThirdMatch(int extraCoins, int matches, string offered)
        {
            using var world = AtMainMenu(extraCoins);
            // Matches are counted directly in the save before the menu loads, as if a match had
            // just finished.
            for (var i = 0; i < matches; i++) SaveSystem.IncAndSaveMatchCount();
            var offers = new List<string>();
            World.Resolve<CUIManager>().Store.ShowSkinsAndSelect.Subscribe(offers.Add);

            World.Resolve<CMain>().MenuScenarios.Load.Execute(LoadMenuReferrer.MatchFinish);
            world.Run(10);

            // With 300 coins after one match, B02 is offered. With 100 coins no skin is
            // affordable: two matches offer nothing and the main menu stays, while three matches
            // offer B07 or B08.
            if (offered == null)
            {
                Assert.Empty(offers);
                Assert.Equal(Menus.MainMenu, World.Menu);
                return;
            }
            Assert.Contains(Assert.Single(offers), offered.Split(' '));
            Assert.Equal(Menus.Store, World.Menu);
            // The details view shows the offered skin, or for the starter pack's skin the pack's hint.
            Assert.Contains(Object.FindObjectOfType<UISkinsTab>().Get<Text>("_skinNameText").text,
                new[] { PlayFab.Store.CatalogItems.Value.Find(i => i.ItemId == offers[0]).DisplayName, "Лист1/STR_STARTER_PACK_HINT" });
        }

        [Fact]
        public void AStoreVisitedEarlierInTheSessionStillOffersTheSkinAfterAFinishedMatch()
        {
            using var world = AtMainMenu(extraCoins: 200);
            OpenSkins(world);
            world.Back();
            var offers = new List<string>();
            World.Resolve<CUIManager>().Store.ShowSkinsAndSelect.Subscribe(offers.Add);

            // LoadInGameWindows turns the menu windows off. This checks that a store opened
            // earlier still shows B02 and its catalog name when the finished match offers it.
            World.Resolve<CUIManager>().LoadInGameWindows.Execute(); // as a match starts: the menus' windows go off
            World.Resolve<CMain>().MenuScenarios.Load.Execute(LoadMenuReferrer.MatchFinish);
            world.Run(10);

            Assert.Equal("B02", Assert.Single(offers));
            Assert.Equal(Menus.Store, World.Menu);
            Assert.Equal(PlayFab.Store.CatalogItems.Value.Find(i => i.ItemId == "B02").DisplayName, Object.FindObjectOfType<UISkinsTab>().Get<Text>("_skinNameText").text);
        }

        [Fact]
        public void TooFewCoinsSendsThePlayerToTheCurrencyTabAndBuysNothing()
        {
            using var world = AtMainMenu();
            OpenSkins(world);

            // 100 coins cannot pay B02's price of 250, so nothing is bought and the store switches
            // its currency toggle on, with pack cards listed.
            BuyOrSelectSkin(world, "B02");

            Assert.False(Owns("B02"));
            Assert.Equal(100, Coins);
            Assert.Equal(Menus.Store, World.Menu);
            Assert.True(Object.FindObjectOfType<UIStoreMenu>().CurrencyToggle.isOn);
            Assert.NotEmpty(Object.FindObjectsOfType<UICurrencyPackItem>());
        }

        [Fact]
        public void WithoutAConnectionAPurchaseGrantsNothingAndTheStoreShowsTheNoConnectionText()
        {
            using var world = AtMainMenu(extraCoins: 200);
            OpenSkins(world);
            // Offline, the purchase leaves 300 coins and grants no item. The currency tab then
            // shows the no-connection text and lists no packs.
            Engine.Online = false;

            BuyOrSelectSkin(world, "B02");
            Assert.False(Owns("B02"));
            Assert.Equal(300, Coins);

            Assert.True(Game.Tap("currencyTabToggle"));
            world.Run(3);
            Assert.True(Object.FindObjectOfType<UIStoreMenu>().InternetStatusText.enabled);
            Assert.Empty(Object.FindObjectsOfType<UICurrencyPackItem>());
        }

        [Fact]
        public void AnOwnedSkinIsSelectedAgainWithoutPayingTwice()
        {
            using var world = AtMainMenu(extraCoins: 200);
            OpenSkins(world);
            // Buying B02 and then selecting B01 leaves B02 Opened. Selecting B02 again equips it,
            // with coins still at 50 and exactly one inventory entry.
            BuyOrSelectSkin(world, "B02");
            BuyOrSelectSkin(world, "B01");
            Assert.Equal(ItemStoreState.Opened, State("B02"));

            BuyOrSelectSkin(world, "B02");

            Assert.Equal("B02", User.SkinID.Value);
            Assert.Equal(50, Coins);
            Assert.Single(PlayFab.UserInventory.Items, i => i.ItemId == "B02");
        }

        [Fact]
        public void AMissionsSkinOpensOnceItIsDoneAndRealMoneyAndPackItemsKeepTheirOwnRules()
        {
            using var world = AtMainMenu();
            // Reporting 3 matches played and refreshing the payload opens the missions skin B05,
            // while B06 stays locked.
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
                { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "Total_MatchesPlayed", Value = 3 } } }, null, null);
            world.Run(1);
            PlayFab.UpdatePayload.Execute();
            world.Run(1);
            // Builds a store item of type T from the catalog entry with that id through Init,
            // without any UI tile.
            T Item<T>(string id) where T : BaseStoreItem, new()
            {
                var item = new T();
                item.Init(PlayFab.Store.CatalogItems.Value.Find(i => i.ItemId == id));
                return item;
            }

            Assert.Equal(ItemStoreState.Opened, Item<SkinItem>("B05").State);
            Assert.Equal(ItemStoreState.Locked, Item<SkinItem>("B06").State);
            Assert.True(Item<SkinItem>("B08").IsOnlyForRealMoney);
            Assert.True(Item<CrestItem>("C09").IsOnlyForRealMoney);
            var starter = Item<CurrencyItem>("starter_pack");
            // The starter pack is Locked and carries 1000 coins at a price of 299.
            Assert.Equal((ItemStoreState.Locked, 1000, 299), (starter.State, starter.CurrencyAmount, starter.Price));
        }

        [Fact]
        public void RestoringPurchasesFromTheSettingsClosesItsLoadingPopupWhenTheStoreAnswers()
        {
            using var world = AtMainMenu();
            // The settings tap is reported to DevToDev before the world has run a single step.
            Assert.True(Game.Tap("settingsButton"));
            Assert.Contains(DevToDev.Analytics.Events, e => e.name == DevToDevEvents.PLAYER_PRESS_SETTINGS);
            world.Run(1);
            var popup = Object.FindObjectOfType<UIRoot>().Popup;

            // Restore purchases shows the popup at once; one second later, after the store has
            // answered, the popup is hidden again.
            Assert.True(Game.Tap("restorePurchasesButton"));
            Assert.Equal(VisbilityStates.Shown, popup.State);
            world.Run(1);

            Assert.Equal(VisbilityStates.Hidden, popup.State);
        }
    }
}
