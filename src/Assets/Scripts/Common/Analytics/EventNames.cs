/*
 * Holds analytics event names as string constants, nested by area: gameplay, general,
 * monetization, rewarded video and sharing. Most areas carry a Group string, with type, parameter,
 * button, source and result strings beneath it. Renaming a member leaves the sent text as it is,
 * while editing a value changes it wherever the constant is used. Values are not unique: "Close"
 * appears three times and "Gameplay" twice, so the sent text alone cannot show which constant
 * produced it.
 */
namespace Assets.Scripts.Common.Analytics
{
    internal static class EventNames
    {
        public static class Gameplay
        {
            public const string Group = "Gameplay";
            
            /// <summary>
            /// Two type strings, TypeUse and TypeHelpful, sit beside four detail strings; TypeUse
            /// sends "HintUsed" and SwitchedToTeleport sends "SwitchedTeleport", so search by
            /// value, not by member name.
            /// </summary>
            public static class Hint
            {
                public const string TypeUse = "HintUsed";
                public const string Lighting = "Lighting";
                public const string Teleport = "Teleport";
                public const string TypeHelpful = "TypeHelpful";
                public const string NextPathReached = "NextPathReached";
                public const string SwitchedToTeleport = "SwitchedTeleport";
            }

            public static class Tutorial
            {
                public const string Type = "Tutorial";
                public const string ActionStarted = "Started";
                public const string ActionCompleted = "Completed";
            }
        }

        public static class General
        {
            public const string Group = "General";
            
            public const string TypeCloseApp = "ClosedApp";
            
            /// <summary>
            /// The rate popup uses one type string and three button labels; the star labels contain
            /// spaces and a dash.
            /// </summary>
            public const string TypeRatePopup = "RatePopup";
            public const string ButtonStar5 = "5 stars";
            public const string ButtonStar14 = "1-4 stars";
            public const string ButtonClose = "Close";
            
            /// <summary>
            /// ResultClose has the same text as ButtonClose, and the DontShow pair differs only by
            /// its "_Set" or "_Unset" ending.
            /// </summary>
            public const string ResultFeedback = "Feedback";
            public const string ResultClose = "Close";
            public const string ResultDontShowOn = "DontShow_Set";
            public const string ResultDontShowOff = "DontShow_Unset";
        }

        /// <summary>
        /// OpenedFromGameplay has the same text as Gameplay.Group.
        /// </summary>
        public static class Monetization
        {
            public const string Group = "Monetization";
            
            public const string ShopGems = "GemsShop";
            public const string ShopWorlds = "WorldsShop";

            public const string OpenedFromMenu = "Menu";
            public const string OpenedFromGameplay = "Gameplay";

            /// <summary>
            /// These values use lower camel case, unlike the rest, so matching on them must keep
            /// that case.
            /// </summary>
            public static class Business
            {
                public const string ItemTypeGems = "gemsPack";
                public const string ItemTypeContent = "contentPack";
                public const string CartTypeGemsShop = "gemsStore";
                public const string CartTypeWorldsShop = "worldsStore";
            }

            public static class PurchaseSuccess
            {
                public const string Type = "PurchaseSuccess";
                public const string ParamSessionNo = "SessionNumber";
                public const string ParamGameDuration = "GameDuration";
                public const string ParamCompletedLevels = "CompletedLevels";

                /// <summary>
                /// These equal the member names of Shop.Currency, so Currency.Money.ToString() and
                /// CurrencyMoney give the same text.
                /// </summary>
                public const string CurrencyMoney = "Money";
                public const string CurrencyGems = "Gems";
            }
            
            public static class RestorePurchases
            {
                public const string Type = "RestorePurchases";
            }
            
            public static class ShopAction
            {
                public const string Type = "ShopAction";

                public const string ResultClose = "Close";
            }
            
            /// <summary>
            /// Type sends "StoreOpened" although the class is ShopOpened; the By strings are button
            /// names and the rest are world labels.
            /// </summary>
            public static class ShopOpened
            {
                public const string Type = "StoreOpened";
                
                public const string ByPlus = "PlusButton";
                public const string ByHint = "HintButton";
                public const string ByTeleport = "TeleportButton";
                public const string ByWorldButton = "BuyWorldButton";
                public const string WorldButton2 = "World2";
                public const string WorldButton3 = "World3";
                public const string WorldButton23 = "World2+3";
                public const string Worlds1Complete = "World1_complete";
                public const string Worlds1NotComplete = "World1_notcomplete";
                
            }
        }

        /// <summary>
        /// The three Rawarded classes hold dimension values only, with no Group; AfterUpdate has
        /// the same text as UserConfigKeys.AdsEnabledAfterUpdate.
        /// </summary>
        public static class RawardedDimention
        {
            public const string WithPopup = "WithRewardedPopup";
            public const string WithoutPopup = "WithoutRewardedPopup";
            public const string AfterUpdate = "AdsEnabledAfterUpdate";
        }

        public static class RawardedForcedDimention
        {
            public const string WithForcedAds = "WithForcedAds";
            public const string WithoutForcedAds = "WithoutForcedAds";
        }

        public static class RawardedTypeDimention
        {
            public const string StandardAward = "StandardAward";
            public const string AlternateAward = "AlternateAward";
        }

        public static class Rewarded
        {
            public static class Popup
            {
                public const string Group = "RVPopup";

                public const string FromForced = "Forced";
                public const string FromUser = "UserInitiated";
                public const string Result = "Result";
                public const string ResultYes = "Yes";
                public const string ResultNo = "No";

                /// <summary>
                /// NeverShow is sent as "Don't show again", with an apostrophe and spaces.
                /// </summary>
                public const string NeverShow = "Don't show again";
                public const string NeverShowChecked = "Checked";
                public const string NeverShowUnchecked = "Unchecked";
                
                public const string BeforeLevelResultYes = "BeforeLevelResultYes";
                public const string BeforeLevelResultNo = "BeforeLevelResultNo";
            }

            public static class Request
            {
                public const string Group = "RVRequest";

                public const string HaveVideo = "HaveVideo";
                public const string NoVideo = "NoVideo";
            }
        }

        public static class Sharing
        {
            public const string Group = "Sharing";
            public const string TypeLevelCompleted = "LevelCompleted";
            public const string TypeWorldCompleted = "WorldCompleted";
            public const string ResultComplete = "Complete";
            public const string ResultShare = "Share";
        }
    }
}
