/*
 * Names per-user configuration entries, one string constant each, all eleven values distinct;
 * AdsEnabledAfterUpdate has the same text as EventNames.RawardedDimention.AfterUpdate.
 */
namespace Assets.Scripts.Common.Config
{
    internal static class UserConfigKeys
    {
        public const string ShopPrefix = "Shop";
        public const string GemsKey = "Gems";
        public const string AnyStorePurchaseKey = "AnyPurchase";
        public const string NeverShowRewardedKey = "NeverShowRewarded";
        public const string AlternateRewarded = "AlternateRewarded";
        public const string ForcedFevardedOnLevels = "ForcedFevardedOnLevels";
        public const string AdsEnabledAfterUpdate = "AdsEnabledAfterUpdate";
        public const string MusicEnabledKey = "MusicEnabled";
        public const string SoundEnabledKey = "SoundEnabled";
        public const string LaunchCountKey = "LaunchCount";
        public const string SkipStoryInGameplay = "SkipStoryInGameplay";
    }
}
