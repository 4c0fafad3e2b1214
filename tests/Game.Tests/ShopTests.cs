/*
 * Tests the shop. Seller sells gem packs, VIP, worlds and hints for gems or money, while
 * PurchaseManager and the engine's billing and ads services answer the money and video paths.
 * Results land as gems, purchase flags in UserConfig and PlayerPrefs, PSDK and GameAnalytics
 * reports, and Info, Waiting, Gift or ConfirmRewarded popups. The constructor builds a launched
 * shop for each test. Tests press buttons through Press or call Seller directly, then step the
 * engine so answers arrive. Relaunch rebuilds the shop for later-launch cases.
 */
using System;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Eon;
using GameAnalyticsSDK;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The shop and the ads on the billing and ads stand-ins: gem packs, VIP, worlds, hints, puzzle
    /// gems, rewarded videos, ads between levels and restoring purchases.
    /// </summary>
    public class ShopTests : WorldTest
    {
        public ShopTests()
        {
            // A new process: the PurchaseManager is new, so no restore that an earlier world left
            // unanswered keeps it restoring.
            NewProcess();
            // What the first scene holds and what EntryPoint starts for the shop; a new world is a
            // new scene, so the popups of an earlier one are closed as a scene change does.
            PopupManager.CloseAll();
            new GameObject("Global", typeof(UnityEventGeneration), typeof(TextMeshScallerManager), typeof(TimeCounter));
            GameProgress.instance.Setup();
            PurchaseManager.instance.Setup();
            Seller.Setup();
            PsdkServices.Init();
            Views.InfoView();
            Views.WaitingView();
            Views.GiftView();
            Views.ConfirmView<ConfirmRewarded>();
            Views.PurchaseView();
            // Money purchases depend on reachability, so it starts reachable;
            // MoneyPurchaseWithoutInternetShowsTheInternetError turns it off to reach the internet
            // error.
            Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            // Two steps let the store connect before the test body runs.
            Engine.Step(2);
        }

        public override void Dispose()
        {
            // The shop popup unsubscribes from the Seller's static events only when it closes.
            PopupManager.CloseAll();
            base.Dispose();
        }

        // 1. Gem packs for money, from the shop's buttons.

        [Theory]
        [InlineData("BuySmallPack", GemPack.Small, "EnergyPack1")]
        [InlineData("BuyMediumPack", GemPack.Medium, "EnergyPack2")]
        [InlineData("BuyLargePack", GemPack.Large, "EnergyPack3")]
        public void PaidGemPackAddsItsGemsAndIsReported(string button, GemPack pack, string storeId)
        {
            var shop = PopupManager.Open<Purchase>();
            // StandInPayNext makes the next store purchase succeed; without it, as in the unpaid
            // test, the same press fails.
            UM_InAppPurchaseManager.StandInPayNext();

            Press(shop, button);

            // The balance starts at 0, so after the press it equals exactly the pack's count.
            Assert.Equal(Seller.GetGemPackCount(pack), Seller.GetGems());
            Assert.Equal(1, PlayerPrefs.GetInt("Shop_AnyPurchase"));
            Assert.NotEmpty(PSDKMgr.ReportedPurchases);
            Assert.Contains(GameAnalytics.BusinessEvents, e => e.itemId == storeId && e.itemType == "gemsPack");
            Assert.Null(Object.FindObjectOfType<Waiting>());
        }

        [Fact]
        public void UnpaidGemPackAddsNothingAndShowsTheError()
        {
            var shop = PopupManager.Open<Purchase>();

            // With no payment queued the store refuses: no gems, no purchase flag, no report, no
            // Waiting popup, and the purchase error in the Info popup.
            Press(shop, "BuySmallPack");

            Assert.Equal(0, Seller.GetGems());
            Assert.False(Seller.IsAnyStoreItemPurchased());
            Assert.Empty(PSDKMgr.ReportedPurchases);
            Assert.Null(Object.FindObjectOfType<Waiting>());
            Assert.Equal(LocaleManager.GetText(LocaleManager.PurchaseError), ShownInfo());
        }

        // 2. VIP.

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VipUnlocksWorldsAndGrantsItsPackOnlyWhenPaid(bool paid)
        {
            var shop = PopupManager.Open<Purchase>();
            UM_InAppPurchaseManager.StandInPayNext(paid);

            // Paid, VIP unlocks worlds 1 and 2, grants the VIP pack and activates the second shop
            // version; unpaid, all of these stay off and the purchase error shows.
            Press(shop, "BuyVip");

            Assert.Equal(paid, Seller.IsPurchased(Product.Vip));
            Assert.Equal(paid, Seller.IsWorldPurchased(1));
            Assert.Equal(paid, Seller.IsWorldPurchased(2));
            Assert.Equal(paid ? Seller.GetGemPackCount(GemPack.Vip) : 0, Seller.GetGems());
            Assert.Equal(paid, shop.shopVersions[1].activeSelf);
            Assert.Equal(paid ? null : LocaleManager.GetText(LocaleManager.PurchaseError), ShownInfo());
        }

        // 3. Worlds, for gems at the remote prices or for money.

        [Theory]
        [InlineData(Product.World2, true, false)]
        [InlineData(Product.World3, false, true)]
        [InlineData(Product.AllWorlds, true, true)]
        public void WorldBoughtWithGemsCostsItsPriceAndUnlocks(Product product, bool world2, bool world3)
        {
            // The price comes as a string and is parsed. A non-numeric price, such as the "NaN" an
            // unknown product gets, would make int.Parse throw.
            var price = int.Parse(Seller.GetPrice(product, Currency.Gems));
            // Price plus 5 proves exactly the price is spent, since 5 gems must remain.
            UserConfig.SetGems(price + 5);
            var result = false;

            Seller.Buy(product, Currency.Gems, (p, c, success) => result = success);

            Assert.True(result);
            Assert.Equal(5, Seller.GetGems());
            // World 0 counts as purchased without buying. World2 unlocks index 1, World3 index 2,
            // and AllWorlds both.
            Assert.True(Seller.IsWorldPurchased(0));
            Assert.Equal(world2, Seller.IsWorldPurchased(1));
            Assert.Equal(world3, Seller.IsWorldPurchased(2));
        }

        [Fact]
        public void AllWorldsBoughtWithMoneyUnlocksBothWorlds()
        {
            UM_InAppPurchaseManager.StandInPayNext();
            var result = false;

            Seller.Buy(Product.AllWorlds, Currency.Money, (p, c, success) => result = success);
            // The money path answers through the store, so two steps pass before the callback and
            // flags are checked.
            Engine.Step(2);

            Assert.True(result);
            Assert.True(Seller.IsWorldPurchased(1) && Seller.IsWorldPurchased(2));
            Assert.True(Seller.IsAnyStoreItemPurchased());
            Assert.Contains(GameAnalytics.BusinessEvents, e => e.itemId == "UnlockAllWorlds" && e.itemType == "contentPack");
        }

        // 4. Hints for gems; the Seller's gem branch spends only what the balance covers.

        [Fact]
        public void HintBoughtWithTheExactPriceSpendsAllGems()
        {
            // A balance equal to the price must go through and leave 0, so the gem check accepts a
            // balance that is not above the price.
            UserConfig.SetGems(int.Parse(Seller.GetPrice(Product.Hint2, Currency.Gems)));
            var result = false;

            Seller.BuyHint2((p, c, success) => result = success);

            Assert.True(result);
            Assert.Equal(0, Seller.GetGems());
        }

        [Theory]
        [InlineData(Product.Hint1, 0)]
        [InlineData(Product.Hint2, 2)]
        [InlineData(Product.World2, 99)]
        public void TooFewGemsAreRefusedAndKept(Product product, int gems)
        {
            UserConfig.SetGems(gems);
            // Nullable, so Assert.False fails if the callback never ran instead of passing on a
            // default false.
            bool? result = null;

            // In these rows 0, 2 and 99 gems fall short of the prices; the refusal answers false
            // and leaves the balance untouched.
            Seller.Buy(product, Currency.Gems, (p, c, success) => result = success);

            Assert.False(result);
            Assert.Equal(gems, Seller.GetGems());
            Assert.False(Seller.IsPurchased(product));
        }

        // 5. Gems for a collected puzzle piece.

        [Fact]
        public void PuzzlePieceGivesItsGemsWithoutCountingAsAStorePurchase()
        {
            UserConfig.SetGems(3);

            // The puzzle pack adds its count to the existing 3 gems and sets no store purchase
            // flag.
            Seller.RequestGems(GemPack.Puzzle);

            Assert.Equal(3 + Seller.GetGemPackCount(GemPack.Puzzle), Seller.GetGems());
            Assert.False(Seller.IsAnyStoreItemPurchased());
        }

        // 6. Rewarded videos for gems.

        [Theory]
        [InlineData(false, true, GemPack.Rewarded)]
        [InlineData(true, true, GemPack.RewardedAlternate)]
        [InlineData(false, false, GemPack.Rewarded)]
        public void FreePackVideoGivesGemsOnlyWhenWatched(bool alternate, bool watched, GemPack pack)
        {
            // Sound is enabled first, and the test expects sounds playable again after the video.
            UserConfig.SetSoundEnabled(true);
            UserConfig.SetAlternateRewarded(alternate);
            // The ad is ready, and the second argument decides whether the video counts as
            // watched.
            PSDKMgr.StandInSetAdReady(true, watched);
            var shop = PopupManager.Open<Purchase>();

            Press(shop, "GetFreePack");
            Object.FindObjectOfType<ConfirmRewarded>().OnOk();
            // Steps until the confirm popup is gone, with 120 passed to StepUntil as its limit.
            Engine.StepUntil(() => Object.FindObjectOfType<ConfirmRewarded>() == null, 120);

            Assert.Contains("Rewarded", PSDKMgr.RequestedAds);
            // The alternate setting picks the RewardedAlternate pack. An unwatched video adds
            // nothing and opens no Gift, while a watched one shows the new balance in the Gift's
            // count.
            Assert.Equal(watched ? Seller.GetGemPackCount(pack) : 0, Seller.GetGems());
            Assert.True(SoundManager.CanPlaySounds);
            Assert.Equal(watched, Object.FindObjectOfType<Gift>() != null);
            if (watched)
                Assert.Equal(Seller.GetGems().ToString(), Object.FindObjectOfType<Gift>().Count.text);
        }

        [Fact]
        public void FreePackWithoutAnAdShowsTheAdvertisementError()
        {
            var shop = PopupManager.Open<Purchase>();

            // With no ad ready, no confirm popup opens, the advertisement error shows and no gems
            // are added.
            Press(shop, "GetFreePack");

            Assert.Null(Object.FindObjectOfType<ConfirmRewarded>());
            Assert.Equal(LocaleManager.GetText(LocaleManager.RewardedError), ShownInfo());
            Assert.Equal(0, Seller.GetGems());
        }

        [Fact]
        public void OfferedVideoDeclinedWithNeverShowAgainIsRemembered()
        {
            UserConfig.SetAnyStorePurchase(true);
            PSDKMgr.StandInSetAdReady(true, true);
            var shown = true;

            Rewarded.Show(false, false, result => shown = result);
            var confirm = Object.FindObjectOfType<ConfirmRewarded>();
            // Option then Cancel: never-show is saved, no video is requested, and the callback
            // gets false.
            confirm.OnOption();
            confirm.OnCancel();

            Assert.False(shown);
            Assert.True(UserConfig.GetNeverShowRewarded());
            Assert.Equal(0, Seller.GetGems());
            Assert.DoesNotContain("Rewarded", PSDKMgr.RequestedAds);
        }

        // 7. The ad between levels.

        [Theory]
        [InlineData(true, "Rewarded")]
        [InlineData(false, "AdColony")]
        public void AdAfterLevelPrefersAVideoAndAlwaysCallsBack(bool adReady, string shown)
        {
            PSDKMgr.StandInSetAdReady(adReady, false);
            var ads = new GameObject("Ads").AddComponent<AdsManager>();
            var calledBack = false;

            // The callback runs whether or not an ad was ready. Exactly one ad is requested:
            // Rewarded when ready, AdColony otherwise.
            ads.ShowAdsAfterLevel(() => calledBack = true);

            Assert.True(calledBack);
            Assert.Equal(new[] { shown }, PSDKMgr.RequestedAds);
        }

        // 8. Restoring purchases.

        [Fact]
        public void RestoredPurchasesComeBackAsShopFlags()
        {
            // The store reports UnlockAll as owned. Restoring turns it into the Vip, World3 and
            // any-purchase flags, with no PSDK purchase report.
            UM_InAppPurchaseManager.StandInSetOwned("UnlockAll");
            bool? result = null;

            Seller.RestorePurchases(success => result = success);
            // The restore answers asynchronously, so two steps pass before result is checked.
            Engine.Step(2);

            Assert.True(result);
            Assert.Equal(1, PlayerPrefs.GetInt("Shop_Vip"));
            Assert.Equal(1, PlayerPrefs.GetInt("Shop_World3"));
            Assert.Equal(1, PlayerPrefs.GetInt("Shop_AnyPurchase"));
            Assert.Empty(PSDKMgr.ReportedPurchases);
            Assert.Null(Object.FindObjectOfType<Waiting>());
        }

        [Fact]
        public void AndroidInventoryIsMirroredWhenBillingConnects()
        {
            // A later launch, with items the store says are owned.
            UM_InAppPurchaseManager.StandInSetOwned("UnlockWorld2");
            // A gem pack in the inventory adds no gems when mirrored, while the world item unlocks
            // world 1 and not world 2.
            UM_InAppPurchaseManager.StandInSetOwned("EnergyPack1");
            var updated = false;
            Action handler = () => updated = true;
            Seller.PurchasesUpdated += handler;

            // Relaunch runs no steps, so the handler attached above is in place when the store
            // connects during the two steps.
            Relaunch();
            Engine.Step(2);
            // Removed before the asserts, so the static event keeps no handler from this test for
            // later ones.
            Seller.PurchasesUpdated -= handler;

            Assert.True(updated);
            Assert.True(Seller.IsWorldPurchased(1));
            Assert.False(Seller.IsWorldPurchased(2));
            Assert.Equal(0, Seller.GetGems());
        }

        // Slip: the popups that subscribe after Seller.Setup are told when the store's prices come.

        [Fact]
        public void PricesReachSubscribersThatCameAfterSetup()
        {
            // A launch: the shop is set up, then a popup subscribes before the store connects.
            Relaunch();
            var told = false;
            Action handler = () => told = true;
            // The handler subscribes after Seller.Setup but before the steps in which prices
            // arrive; told proves it was still called.
            Seller.PriceUpdated += handler;

            Engine.Step(2);
            Seller.PriceUpdated -= handler;

            Assert.True(told);
        }

        // Error paths of the money branch and unknown products.

        [Fact]
        public void MoneyPurchaseWithoutInternetShowsTheInternetError()
        {
            Engine.SetInternetReachability(NetworkReachability.NotReachable);
            UM_InAppPurchaseManager.StandInPayNext();
            bool? result = null;

            // Despite the queued payment, the purchase answers false, unlocks nothing and shows
            // the internet error.
            Seller.Buy(Product.World2, Currency.Money, (p, c, success) => result = success);
            Engine.Step(2);

            Assert.False(result);
            Assert.False(Seller.IsWorldPurchased(1));
            Assert.Null(Object.FindObjectOfType<Waiting>());
            Assert.Equal(LocaleManager.GetText(LocaleManager.InternetError), ShownInfo());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OwnedWorldIsReportedBoughtWithoutCharging(bool ownedHere)
        {
            // Owned in the game's records, the Seller answers; owned only in the store, the
            // PurchaseManager answers without opening the purchase flow.
            if (ownedHere)
                Seller.SetPurchased(Product.World3);
            else
                UM_InAppPurchaseManager.StandInSetOwned("UnlockWorld3");
            var result = false;

            // Owned either way, Buy answers true with no step, no Waiting popup and no PSDK
            // report.
            Seller.Buy(Product.World3, Currency.Money, (p, c, success) => result = success);

            Assert.True(result);
            Assert.True(Seller.IsWorldPurchased(2));
            Assert.Null(Object.FindObjectOfType<Waiting>());
            Assert.Empty(PSDKMgr.ReportedPurchases);
        }

        [Fact]
        public void UnknownProductsAndPacksAreNeitherSoldNorAnswered()
        {
            UserConfig.SetGems(500);
            var answered = false;

            // An unknown product, a zero pack and a zero currency are each ignored: no callback,
            // 500 gems kept, and GetPrice returns "NaN" for the unknown product.
            Seller.Buy(Product.NaN, Currency.Gems, (p, c, success) => answered = true);
            Seller.RequestGems((GemPack)0, (success, count) => answered = true);
            Seller.Buy(Product.World2, (Currency)0, (p, c, success) => answered = true);

            Assert.False(answered);
            Assert.Equal(500, Seller.GetGems());
            Assert.Equal("NaN", Seller.GetPrice(Product.NaN, Currency.Gems));
        }

        /// <summary>A later launch: a new world in which the shop is set up again.</summary>
        private static void Relaunch()
        {
            // After Reset the new Global object holds only UnityEventGeneration. No steps run
            // here, so callers can subscribe before the store answers.
            Engine.Reset();
            new GameObject("Global", typeof(UnityEventGeneration));
            PurchaseManager.instance.Setup();
            Seller.Setup();
        }

        /// <summary>What a shop button does: Invoke of the handler on the popup, then the store's answer.</summary>
        private static void Press(Popup popup, string handler)
        {
            // Invoke with a delay of 0 is run by the engine's steps, and the four steps also give
            // the store time to answer.
            popup.Invoke(handler, 0);
            Engine.Step(4);
        }

        /// <summary>The text of the open Info popup (not Waiting), or null.</summary>
        private static string ShownInfo()
        {
            // Waiting is an Info too, so it is filtered out; SingleOrDefault throws if two other
            // Info popups are open.
            var info = Object.FindObjectsOfType<Info>().SingleOrDefault(i => !(i is Waiting));
            return info == null ? null : info.Message.text;
        }
    }
}
