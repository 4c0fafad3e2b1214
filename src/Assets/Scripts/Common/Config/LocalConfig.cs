/*
 * Fixed game settings, grouped by area into nested static classes of constants that the rest of
 * the app reads directly. LevelNo and WorldNo are the only mutable fields, and both start at 1.
 * The readonly array and dictionary fields cannot be reassigned, but their contents can still be
 * changed.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Common.Config
{
    public static class LocalConfig
    {
        public const int AppBackgroundNonCountTimeSeconds = 60;

        /// <summary>
        /// Public and settable, so any code can change the current level; nothing here keeps it
        /// within 1 to Info.LevelsPerWorld.
        /// </summary>
        public static int LevelNo = 1;

        /// <summary>
        /// Current world, also starting at 1; Info.WorldCount makes 3 the highest world.
        /// </summary>
        public static int WorldNo = 1;

        public static class Info
        {
            /// <summary>
            /// These two counts match the shape of the tables below: three world names and a 3 by
            /// 20 LevelNames array.
            /// </summary>
            public const int WorldCount = 3;
            public const int LevelsPerWorld = 20;

            public static readonly string[] WorldNames = { "Forest", "Desert", "Dream" };

            /// <summary>
            /// Rectangular array with one row per world and one column per level. C# requires every
            /// row to have the same length, so adding levels means extending all three rows and
            /// raising LevelsPerWorld together.
            /// </summary>
            public static readonly string[,] LevelNames =
            {
                {
                    "Level_Hydrogenium", "Level_Lithium", "Level_Helium", "Level_Borum", "Level_Carboneum",
                    "Level_Fluorum", "Level_Beryllium", "Level_Natrium", "Level_Neon", "Level_Aluminium",
                    "Level_Nitrogenium", "Level_Calcium", "Level_Scandium", "Level_Rutherfordium", "Level_Silicium",
                    "Level_Phosphorus", "Level_Kalium", "Level_Argon", "Level_Titanium", "Level_Chlorum"
                },
                {
                    "Level_Sulphur", "Level_Magnesium", "Level_Lanthanum", "Level_Iodium", "Level_Aurum",
                    "Level_Holmium", "Level_Cerium", "Level_Europium", "Level_Vanadium", "Level_Neodymium",
                    "Level_Francium", "Level_Malybdaenum", "Level_Technetium", "Level_Livermorium",
                    "Level_Mangagum", "Level_Stibium", "Level_Cobaltum", "Level_Zincum", "Level_Xenon",
                    "Level_Thorium"
                },
                {
                    "Level_Caesium", "Level_Rhenium", "Level_Berklium", "Level_Terbium", "Level_Protactinium",
                    "Level_Erbium", "Level_Iridium", "Level_Radium", "Level_Bismuthum", "Level_Dubnium",
                    "Level_Astatium", "Level_Hafnium", "Level_Actinium", "Level_Osmium", "Level_Yttrium",
                    "Level_Niccolum", "Level_Californium", "Level_Curium", "Level_Nobelium", "Level_Hassium"
                }
            };
        }

        /// <summary>
        /// The store strings in Ids differ from the enum names (GemPackSmall maps to EnergyPack1,
        /// Vip to UnlockAll), so product identifiers must come from the dictionary, not from
        /// Id.ToString().
        /// </summary>
        public static class Purchases
        {
            /// <summary>
            /// Only GemPackSmall has an explicit number after Invalid, so the rest count on from
            /// it: Medium 2, Large 3, World2 4, World3 5, AllWorlds 6, Vip 7. Inserting a member
            /// shifts every later value.
            /// </summary>
            public enum Id
            {
                /// <summary>
                /// Invalid has no entry in Ids, so indexing Ids with it throws
                /// KeyNotFoundException.
                /// </summary>
                Invalid = 0,
                GemPackSmall = 1,
                GemPackMedium,
                GemPackLarge,

                World2,
                World3,

                AllWorlds,

                Vip,
            }

            /// <summary>
            /// Every valid Id needs an entry here, because a missing key throws on indexed lookup.
            /// </summary>
            public static readonly Dictionary<Id, string> Ids = new Dictionary<Id, string>
            {
                { Id.GemPackSmall, "EnergyPack1" },
                { Id.GemPackMedium, "EnergyPack2" },
                { Id.GemPackLarge, "EnergyPack3" },

                { Id.World2, "UnlockWorld2" },
                { Id.World3, "UnlockWorld3" },

                { Id.AllWorlds, "UnlockAllWorlds" },

                { Id.Vip, "UnlockAll" },
            };
        }

        public static class Achivements
        {
            public const string Database = "Data/AchievementsDB";

            public const float PlayerWalkPortion = 2000.0f;
        }

        public static class Ads
        {
			public const int RewardedFromLevel = 3;
        }

        public static class Awards
        {
            public const string Database = "Data/BalanceDB";

            public const int ScoresCoefficient = 400;
        }

        public static class Connector
        {
            public const float Distance = 30.0f;
            public const float SpotDistance = 70.0f;
            public const float StickPointDistance = 60.0f;
        }

        public static class ExternalExport
        {
            public const string DownloadBaseUrl = "https://resources.example/game";
            public const string RemoteBundlesInfoFile = "remote_bundles.xml";
            public const int WorldFrom = 1;
            public const int WorldCount = 2;
        }

        public static class Feedback
        {
            public const string Email = "feedback@studio.example";
            public const string Subject = "Fold the World";
        }

        public static class Folding
        {
            // NOTE: The folding should not start before the this frames time
            public const int WaitFrames = 3;

            public const float LevelHeight = 3;

            public const float MotionSmoothTime = 0.04f;
            public const float MaxMotionSpeed = 6.0f;
            public const float TrimSpeed = 10.0f;
            public const float SmoothnesThreshold = 0.01f;

            public const float TouchSpeedDeadline = 0.03f;
        }

        public static class Game
        {
            public const int SkipMaxCount = 2;

            public const float SplashShowingTimeEon = 0.5f;
        }

        public static class Gui
        {
            public const float GemFlyTime = 1f;
            public const float GemRotationSpeed = 700;
            public const float GemFinalScaleFactor = 0.5f;

            public const string GemHiddingSoundName = "sheep_slot";

            public const int AwardsPopupScoresPerSecond = 500;
        }

        public static class Input
        {
            public const float TouchDistance = 0.4f;

            public const int TimeFactor = 400;
        }

        public static class Localization
        {
            public const string Database = "Data/LocaleDB";
        }

        public static class Menu
        {
            public const float CameraPitch = 15.0f;
            public const float CameraBorder = -500.0f;
            public const float ZoomSpeed = 750.0f;

            public const float LevelItemPathAnimationTime = 4.0f;
        }

        /// <summary>
        /// IntervalInSeconds works out as 3 × 24 × 3600 = 259200.
        /// </summary>
        public static class Notifications
        {
            // NOTE: Send notifications from 10:00 to 22:00
            public const int FromHours = 10;
            public const int ToHours = 22;
            public const int OwlHours = 6;

            // NOTE: Android device restriction in Local Notification plugin ver.3. Maximum 64 notifications.
            public const int MaxNotifications = 64;

            public const int NotificationTextCount = 3;

            // NOTE: Send by time space in seconds. Send by every 3 days
            public const int IntervalInSeconds = 259200;
        }

        public static class Player
        {
            public const float Size = 15.0f;

            public const float MagneticCheckDistance = 30;
        }

        public static class Rate
        {
            public const int ShowInLaunchsAfterCancel = 2;
            public const int MinLaunchsBeforeShow = 2;
            public const int MinTimeBeforeShow = 40;
        }

        /// <summary>
        /// Inside LocalConfig this nested class hides the RemoteConfig class of the same namespace,
        /// so that class refers to it as LocalConfig.RemoteConfig. RemoteConfig.Init joins Url and
        /// FileName with a slash to build the download address.
        /// </summary>
        public static class RemoteConfig
        {
            public const string FileName = "config_google.xml";
            public const string Url = "https://resources.example/game";
        }

        public static class SaveRestore
        {
            public const char KeyPrefixDelimiter = '-';

            public const string LevelResultKeyPrefix = "LevelResult";
            public const string StoryKeyPrefix = "Story";
            public const string TutorialKeyPrefix = "Tutorial";
        }

        public static class Share
        {
            public const string Url = "http://website.example";
        }

        public static class Solutions
        {
            public const float MinTeleportDistance = 60.0f;

            public const float ReminderTime = 30;
            public const float ReminderButtonFlashingTime = 3;
        }
    }
}
