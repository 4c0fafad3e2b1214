// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK.GameAnalytics, GAProgressionStatus,
// GameAnalyticsSDK.Game), written from the game's calls. Events are recorded in public static lists
// and logged, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public class GameAnalytics : MonoBehaviour
    {
        public static readonly List<(string currency, int amount, string itemType, string itemId, string cartType)> BusinessEvents =
            new List<(string currency, int amount, string itemType, string itemId, string cartType)>();
        public static readonly List<(string eventName, float? value)> DesignEvents = new List<(string eventName, float? value)>();
        public static readonly List<(GAProgressionStatus status, string progression01, string progression02, int? score)> ProgressionEvents =
            new List<(GAProgressionStatus status, string progression01, string progression02, int? score)>();
        /// <summary>The current custom dimensions 01 to 03, at index 0 to 2.</summary>
        public static readonly string[] CustomDimensions = new string[3];

        /// <summary>
        /// The receipt and signature are ignored here, while the real SDK sends them with the
        /// business event so that the Google Play purchase can be validated.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            BusinessEvents.Add((currency, amount, itemType, itemId, cartType));
            Debug.Log(string.Format("GameAnalytics: business event {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
        }

        public static void NewDesignEvent(string eventName)
        {
            DesignEvents.Add((eventName, null));
            Debug.Log("GameAnalytics: design event " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            DesignEvents.Add((eventName, eventValue));
            Debug.Log("GameAnalytics: design event " + eventName + " " + eventValue);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            ProgressionEvents.Add((progressionStatus, progression01, progression02, null));
            Debug.Log(string.Format("GameAnalytics: progression {0} {1}:{2}", progressionStatus, progression01, progression02));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            ProgressionEvents.Add((progressionStatus, progression01, progression02, score));
            Debug.Log(string.Format("GameAnalytics: progression {0} {1}:{2} score {3}", progressionStatus, progression01, progression02, score));
        }

        public static void SetCustomDimension01(string customDimension)
        {
            SetCustomDimension(0, customDimension);
        }

        public static void SetCustomDimension02(string customDimension)
        {
            SetCustomDimension(1, customDimension);
        }

        public static void SetCustomDimension03(string customDimension)
        {
            SetCustomDimension(2, customDimension);
        }

        private static void SetCustomDimension(int index, string customDimension)
        {
            // Any string is stored here, while the real SDK accepts only a value listed for that
            // dimension in its settings.
            CustomDimensions[index] = customDimension;
            Debug.Log(string.Format("GameAnalytics: custom dimension 0{0} = {1}", index + 1, customDimension));
        }
    }

    public class Game
    {
        public string Name { get; set; }
    }
}
