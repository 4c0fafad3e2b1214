/*
 * Tests RemoteConfig's Init with no network. It falls back either to a stored config_google.xml or
 * to the built-in defaults, and it draws or keeps the rewarded-ad groups held in UserConfig. Each
 * test may write the stored file into DataDir and may set earlier groups, then calls Init through
 * reflection. It waits until GameAnalytics' second custom dimension is set, which marks Init as
 * done. The asserts then read prices and pack counts through Seller, the group flags through
 * UserConfig, and the three reported dimensions.
 */
using System.Globalization;
using System.IO;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Managers;
using GameAnalyticsSDK;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 2: remote config (download, stored copy, defaults) and the A/B groups drawn from it.</summary>
    public class ConfigTests : WorldTest
    {
        /// <summary>RemoteConfig is internal to the game's assembly; the start calls it, the tests reach it by reflection.</summary>
        private static readonly System.Type RemoteConfig = typeof(ABConfig).Assembly.GetType("Assets.Scripts.Common.Config.RemoteConfig");

        public ConfigTests()
        {
            // RemoteConfig's values are static: a new process starts from the defaults.
            RemoteConfig.TypeInitializer.Invoke(null, null);
            // Each test gets its own DownloadManager object before Init runs.
            new GameObject("DownloadManager").AddComponent<DownloadManager>();
        }

        private void StoreConfig(float skip, float alternate, float forced, string prices = "")
        {
            // InvariantCulture keeps the decimal point a dot on any machine's culture. {3} puts
            // the optional price and pack elements ahead of the three fractions. For example,
            // StoreConfig(1, 0, 1) stores skip 1, alternate 0 and forced 1.
            File.WriteAllText(Path.Combine(DataDir, "config_google.xml"), string.Format(CultureInfo.InvariantCulture,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><RemoteConfigValues>{3}" +
                "<SkipShowingRewardedFraction>{0}</SkipShowingRewardedFraction>" +
                "<AlternateRewardedFraction>{1}</AlternateRewardedFraction>" +
                "<ForcedRewardedFractionOnLevels>{2}</ForcedRewardedFractionOnLevels></RemoteConfigValues>",
                skip, alternate, forced, prices));
        }

        /// <summary>RemoteConfig.Init as the start calls it; the download fails (no network) and the groups are set.</summary>
        private static void InitRemoteConfig()
        {
            // Init is static and takes no arguments, so Invoke gets a null target and no argument
            // list.
            RemoteConfig.GetMethod("Init").Invoke(null, null);
            // The download runs on a real background task: frames are run at the device's pace
            // (for up to 20 s) until it has failed.
            FirstScene.Run(() => GameAnalytics.CustomDimensions[1] != null, 20 * 60);
            // The test fails here if the 20 s ran out before the dimension was set.
            Assert.NotNull(GameAnalytics.CustomDimensions[1]);
        }

        [Fact]
        public void OfflineTheStoredConfigGivesPricesAndGroups()
        {
            // Fractions of 1 and 0 make the draw certain: the player lands in the skip and forced
            // groups and not in the alternate group, so the asserts do not depend on chance.
            StoreConfig(1, 0, 1,
                "<GemPrices><item><key><Product>Hint1</Product></key><value><int>4</int></value></item></GemPrices>" +
                "<GemPackCounts><item><key><GemPack>Small</GemPack></key><value><int>70</int></value></item></GemPackCounts>");

            InitRemoteConfig();

            // The stored Hint1 price of 4 and the Small pack count of 70 are used even though the
            // download failed.
            Assert.Equal("4", Seller.GetPrice(Product.Hint1, Currency.Gems));
            Assert.Equal(70, Seller.GetGemPackCount(GemPack.Small));
            Assert.True(UserConfig.GetNeverShowRewarded());
            Assert.False(UserConfig.GetAlternateRewarded());
            Assert.True(UserConfig.GetForcedRewarded());
            // The dimensions follow the groups in order. Skip set gives WithoutRewardedPopup,
            // forced set gives WithForcedAds, and alternate unset gives StandardAward.
            Assert.Equal(new[] { "WithoutRewardedPopup", "WithForcedAds", "StandardAward" }, GameAnalytics.CustomDimensions);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<RemoteConfigValues><GemPrices>")]
        public void WithoutAReadableStoredConfigTheDefaultsStay(string stored)
        {
            // With null no file is written. The other case writes a cut-off XML that cannot be
            // parsed.
            if (stored != null)
                File.WriteAllText(Path.Combine(DataDir, "config_google.xml"), stored);

            InitRemoteConfig();

            // These are the built-in values: AllWorlds costs 200 gems and the Medium pack holds
            // 120.
            Assert.Equal("200", Seller.GetPrice(Product.AllWorlds, Currency.Gems));
            Assert.Equal(120, Seller.GetGemPackCount(GemPack.Medium));
            // The groups are still drawn from the defaults and stored, so every flag is marked as
            // set.
            Assert.True(UserConfig.IsNeverShowRewardedSet());
            Assert.True(UserConfig.IsAlternateRewardedSet());
            Assert.True(UserConfig.IsForcedRewardedSet());
        }

        [Fact]
        public void StoredGroupsAreNotDrawnAgain()
        {
            // Fractions of 1 would put a new player in every group. The stored groups, all false,
            // must win over them, so nothing is drawn again.
            StoreConfig(1, 1, 1);
            UserConfig.SetNeverShowRewarded(false);
            UserConfig.SetAlternateRewarded(false);
            UserConfig.SetForcedRewarded(false);

            InitRemoteConfig();

            Assert.False(UserConfig.GetNeverShowRewarded());
            Assert.False(UserConfig.GetAlternateRewarded());
            Assert.False(UserConfig.GetForcedRewarded());
            // All groups unset report WithRewardedPopup, WithoutForcedAds and StandardAward.
            Assert.Equal("WithRewardedPopup", GameAnalytics.CustomDimensions[0]);
            Assert.Equal("WithoutForcedAds", GameAnalytics.CustomDimensions[1]);
            Assert.Equal("StandardAward", GameAnalytics.CustomDimensions[2]);
        }

        [Fact]
        public void APlayerStoredWithoutRewardedPopupsIsDrawnAgain()
        {
            // A stored true for the skip group is drawn again, and with a skip fraction of 0 it
            // comes out false. The player is then flagged and reported as having ads enabled after
            // the update.
            StoreConfig(0, 0, 0);
            UserConfig.SetNeverShowRewarded(true);

            InitRemoteConfig();

            Assert.False(UserConfig.GetNeverShowRewarded());
            Assert.True(UserConfig.IsAdsEnabledAfterUpdate());
            Assert.Equal("AdsEnabledAfterUpdate", GameAnalytics.CustomDimensions[0]);
        }
    }
}
