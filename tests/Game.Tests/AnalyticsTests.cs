/*
 * Tests compare the progression, design and business event lists that GameAnalytics records with
 * the names the game's static event helpers build. The constructor sets the current level to world
 * 2, level 6, whose id 26 ends several design event names.
 */
using System.Linq;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Analytics.Events.Gameplay;
using Assets.Scripts.Common.Config;
using GameAnalyticsSDK;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 7: design, progression and business events reach the analytics stand-in with the names the code gives.</summary>
    public class AnalyticsTests : WorldTest
    {
        public AnalyticsTests()
        {
            // The level being played, as the menu sets it: world 2, level 6 (level id 26).
            LocalConfig.WorldNo = 2;
            LocalConfig.LevelNo = 6;
        }

        [Fact]
        public void LevelShopRewardedAndPurchaseEventsCarryTheirNames()
        {
            // Level.Started takes zero-based indexes. The progression event carries the world's
            // name, Desert, and the one-based level, "6".
            Level.Started(LocalConfig.WorldNo - 1, LocalConfig.LevelNo - 1);
            Monetization.GemsShopOpenedFromGameplay(Monetization.GemShopOpenedBy.Hint);
            // The price string "1.99" reaches the business event as 199, an amount in cents.
            Monetization.StorePurchased("EnergyPack1", "1.99", "USD");
            // This one call gives three design events, the last tagged with the level id 26.
            Rewarded.PopupClosed(false, true, true);
            // The completion's progression event carries its argument, 2, as the value.
            Level.Completed(2);

            Assert.Equal(new (GAProgressionStatus, string, string, int?)[]
            {
                (GAProgressionStatus.Start, "Desert", "6", null),
                (GAProgressionStatus.Complete, "Desert", "6", 2)
            }, GameAnalytics.ProgressionEvents);
            Assert.Equal(new[]
            {
                "Monetization:StoreOpened:GemsShop:Gameplay:HintButton:26",
                "RVPopup:Forced:Result:Yes",
                "RVPopup:Forced:Don't show again:Checked",
                "RVPopup:Forced:BeforeLevelResultYes:26"
            }, GameAnalytics.DesignEvents.Select(e => e.eventName));
            Assert.Equal(("USD", 199, "gemsPack", "EnergyPack1", "gemsStore"), Assert.Single(GameAnalytics.BusinessEvents));
        }

        [Fact]
        public void PartsAreJoinedWithColonsAValueIsKeptAndAMissingPartIsEmpty()
        {
            // The value 3.5 is kept beside the event name; events without a value carry null.
            Hints.NextPathReached(3.5f);
            Tutorial.Started(0, 2, 1);
            // WorldComplete leaves one part empty, so two colons meet in the name:
            // WorldCompleted::Complete.
            Sharing.WorldComplete(3);

            Assert.Equal(new (string, float?)[]
            {
                ("Gameplay:TypeHelpful:NextPathReached:26", 3.5f),
                ("Gameplay:Tutorial:Started:03:1", null),
                ("Sharing:WorldCompleted::Complete", null)
            }, GameAnalytics.DesignEvents);
        }
    }
}
