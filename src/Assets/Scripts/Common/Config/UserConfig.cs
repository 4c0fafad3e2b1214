/*
 * Keeps player progress, settings, ad flags and shop purchases in Unity PlayerPrefs through typed
 * private helpers, and copies some values to iCloud when a save call asks for it. Keys are either
 * plain names or a fixed prefix joined to a name, and booleans are stored as the ints 1 and 0.
 * Cloud values are handled only after Init subscribes to iCloud. On Initialized, RequestCloudData
 * asks for the ad and purchase keys, and each value that arrives runs through CloudReceived's
 * chain of restore handlers until one of them claims its key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.MainMenu;
using UnityEngine;

namespace Assets.Scripts.Common.Config
{
	public static class UserConfig
	{
		/// <summary>
		/// Held only in memory, so it starts false on every launch rather than being read from
		/// PlayerPrefs.
		/// </summary>
		public static bool NeedToShowPuzzleCollectInfo = false;

		#region Keys

		private static String _levelAwardNeedKeyname = "LevelAwardNeedToShow";
		private static String _levelAward = "LevelAward";

		private static String _rateNextAllowedSessionNumKey = "RateNextSessionNum";

		/// <summary>
		/// The "{0}_{1}" format adds a second underscore, so consumer "Daily" is stored under
		/// "TimeConsume__Daily".
		/// </summary>
		private static readonly string _timeCousumerPrefix = "TimeConsume_";
		/// <summary>
		/// In memory only. It starts 120 seconds before the class is first used and is lost on
		/// restart.
		/// </summary>
		private static DateTime _interstitialShowTime = DateTime.Now.AddSeconds(-120);
		
		#endregion

		#region Public methods
		
		/// <summary>
		/// Each call adds another pair of subscriptions, so a second call would make every cloud
		/// value be handled twice.
		/// </summary>
		public static void Init()
		{
			iCloud.DataReceived += CloudReceived;
			iCloud.Initialized += RequestCloudData;

			RecoverGemsValue();
		}

		/// <summary>
		/// Yields "prefix-key", so "Tutorial" and "Intro" give "Tutorial-Intro".
		/// </summary>
		private static string KeyWithPrefix(string key, string prefix)
		{
			return prefix + '-' + key;
		}

		/// <summary>
		/// Splits on every '-', so only keys with exactly one dash work. "Story-Page1" gives
		/// "Page1", while "Story-a-b" or a key without a dash logs an error and returns null.
		/// </summary>
		public static string KeyWithoutPrefix(string key)
		{
			var parts = key.Split('-');
			if (parts.Length != 2)
			{
				Debug.LogError("KeyWithoutPrefix: invalid key");
				
				return null;
			}

			return parts[1];
		}

		/// <summary>
		/// When the key exists, its int becomes the gem count through SetGems, which also flushes
		/// PlayerPrefs, and the key is then deleted.
		/// </summary>
		private static void RecoverGemsValue()
		{
			var key = string.Format("Hint_{0}", Utils.RandomString(32));
			if (!PlayerPrefs.HasKey(key))
			{
				return;
			}

			var value = PlayerPrefs.GetInt(key);
			SetGems(value);
			PlayerPrefs.DeleteKey(key);
		}

		#region LevelsSerialization

		/// <summary>
		/// Takes a zero-based world and level and passes them one-based, so world 0, level 2
		/// becomes GetLevelName(1, 3). The name is then prefixed to "LevelResult-&lt;name&gt;".
		/// </summary>
		public static string GetLevelResultKey(int world, int level)
		{
			var levelName = Utils.GetLevelName(world + 1, level + 1);
			return KeyWithPrefix(levelName, "LevelResult");
		}

		/// <summary>
		/// The result is serialized by GameProgress and written locally, and iCloud gets it only
		/// when saveToCloud is true.
		/// </summary>
		public static void SaveLevelResult(int world, int level, LevelResult result, bool saveToCloud = true)
		{
			var key = GetLevelResultKey(world, level);
			var data = GameProgress.LevelResultToString(result);

			Set(key, data, saveToCloud);
			if (saveToCloud)
			{
				iCloud.Set(key, data);
			}
		}

		/// <summary>
		/// A key that was never saved gives a new default LevelResult instead of parsing an empty
		/// string.
		/// </summary>
		public static LevelResult RestoreLevelResult(int world, int level)
		{
			var key = GetLevelResultKey(world, level);
			if (!HasKey(key))
			{
				return new LevelResult();
			}

			var data = GetString(key);
			return GameProgress.LevelResultFromString(data);
		}

		/// <summary>
		/// The cloud string is parsed and merged by GameProgress. Only a merged state of Completed
		/// or any later LevelState leads to CompleteLevel with the merged score and skip. The menu
		/// refresh is skipped when no MainMenuManager instance exists.
		/// </summary>
		public static void MergeLevelResults(string levelName, string resultString)
		{
			var localResult = new LevelResult();
			var cloudResult = GameProgress.LevelResultFromString(resultString);

			var mergedResult = GameProgress.instance.MergeLevelResults(localResult, cloudResult);
			if (mergedResult.levelState >= LevelState.Completed)
			{
				var score = mergedResult.score;
				var skip = mergedResult.skip;
				GameProgress.instance.CompleteLevel(levelName, score, skip, false);
			}

			if (MainMenuManager.instance != null)
			{
				MainMenuManager.instance.UpdateProgress();
			}
		}
		
		/// <summary>
		/// Stored as "world,level", so (2, 5) becomes "2,5".
		/// </summary>
		public static void SaveCurrentLevel(KeyValuePair<int, int> curLevel)
		{
			var data = string.Format("{0},{1}", curLevel.Key, curLevel.Value);
			Set("CurrentLevel", data);
		}

		/// <summary>
		/// A missing key gives (0, 0). A part that fails to parse only logs an error and leaves
		/// that number at 0, since TryParse writes 0 on failure, so "x,5" restores as (0, 5).
		/// </summary>
		public static KeyValuePair<int, int> RestoreCurrentLevel()
		{
			if (HasKey("CurrentLevel"))
			{
				var data = GetString("CurrentLevel");
				var parts = data.Split(',');
				
				int world;
				if (!Int32.TryParse(parts[0], out world))
				{
					Debug.LogError("invalid current level");
				}
				
				int level;
				if (!Int32.TryParse(parts[1], out level))
				{
					Debug.LogError("invalid current level");
				}
				
				return new KeyValuePair<int, int>(world, level);
			}

			return new KeyValuePair<int, int>(0, 0);
		}

		public static void SaveLaunchLevelCount(string levelName, int launchCount)
		{
			var key = string.Format("LaunchCount_{0}", levelName);
			Set(key, launchCount);
		}

		public static int RestoreLaunchLevelCount(string levelName)
		{
			var key = string.Format("LaunchCount_{0}", levelName);
			return GetInt(key);
		}

		public static void ResetAllDownloads()
		{
			Set(string.Format("WorldDownloaded_{0}", 1), false);
			Set(string.Format("WorldDownloaded_{0}", 2), false);
		}

		#endregion
		
		#region Rewards, Tutorial, Tips..

		/// <summary>
		/// The flag and the position go under two separate keys. The position is "world_level", so
		/// world 1, level 4 is "1_4" and the defaults give "-1_-1".
		/// </summary>
		public static void SaveLevelAwardNeedToShow(bool state, int world = -1, int level = -1)
		{
			Set(_levelAwardNeedKeyname, state);
			Set(_levelAward, string.Format("{0}_{1}", world, level));
		}

		/// <summary>
		/// A never-saved position is an empty string, which is one part after the split, so both
		/// outputs stay -1. With two parts, a part that fails to parse becomes 0, not -1, because
		/// TryParse writes 0 on failure.
		/// </summary>
		public static bool RestoreLevelAwardNeedToShow(out int world, out int level)
		{
			var result = GetBool(_levelAwardNeedKeyname);
			var award = GetString(_levelAward);
			var parts = award.Split('_');
			var worldRes = -1;
			var levelRes = -1;
			if (parts.Length > 1)
			{
				int.TryParse(parts[0], out worldRes);
				int.TryParse(parts[1], out levelRes);
			}

			world = worldRes;
			level = levelRes;
			return result;
		}

		public static void SaveScrollShow(bool state)
		{
			Set("ScrollShow", state);
		}

		public static bool RestoreScrollShow()
		{
			return GetBool("ScrollShow");
		}

		public static void SaveRateState(bool state)
		{
			Set("RateMeState", state);
		}

		public static bool RestoreRateState()
		{
			return GetBool("RateMeState");
		}

		public static void SaveRateNextSessinoNumber(int num)
		{
			Set(_rateNextAllowedSessionNumKey, num);
		}

		public static int RestoreRateNextSessinoNumber()
		{
			return GetInt(_rateNextAllowedSessionNumKey);
		}
		
		public static string GetTutorialKey(string name)
		{
			return KeyWithPrefix(name, "Tutorial");
		}

		/// <summary>
		/// Stored under "Tutorial-&lt;name&gt;". The local write skips the cloud, and iCloud gets
		/// the value only when saveToCloud is true.
		/// </summary>
		public static void SaveTutorialComplete(string name, bool state, bool saveToCloud = true)
		{
			var key = GetTutorialKey(name);
			Set(key, state);

			if (saveToCloud)
			{
				iCloud.Set(key, state);
			}
		}

		public static bool RestoreTutorialComplete(string name)
		{
			var key = GetTutorialKey(name);
			return GetBool(key);
		}

		public static string GetStoryKey(string pageName)
		{
			return KeyWithPrefix(pageName, "Story");
		}

		public static void SaveStoryPageState(string pageName, bool state, bool saveToCloud = true)
		{
			var key = GetStoryKey(pageName);
			Set(key, state);

			if (saveToCloud)
			{
				iCloud.Set(key, state);
			}
		}

		public static bool RestoreStoryPageState(string pageName)
		{
			var key = GetStoryKey(pageName);
			return GetBool(key);
		}

		/// <summary>
		/// Uses its own "storypageseen_&lt;page&gt;" key, separate from the "Story-" state, and
		/// never goes to iCloud.
		/// </summary>
		public static void SaveStoryPageSeenState(string pageName, bool state)
		{
			Set(String.Format("storypageseen_{0}", pageName), state);
		}

		public static bool RestoreStorySeenPageState(string pageName)
		{
			return GetBool(String.Format("storypageseen_{0}", pageName));
		}

		public static void SaveFirstAudio(bool state)
		{
			Set("Audio", state);
		}

		/// <summary>
		/// Inverted: it returns true until SaveFirstAudio(true) stores the key, because a missing
		/// key reads as false.
		/// </summary>
		public static bool RestoreFirstAudio()
		{
			return !GetBool("Audio");
		}

		public static void SaveCloudState(bool state)
		{
			Set("Cloud", state);
		}

		public static void AlreadySystemLanguageSet()
		{
			Set("FirstlyLanguageSet", true);
		}

		public static bool NeedSetSystemlanguage()
		{
			return !GetBool("FirstlyLanguageSet");
		}

		public static void SaveLanguage(string lang)
		{
			Set("Language", lang);
		}

		public static string RestoreLanguage()
		{
			string value = GetString("Language");
			
			return value;
		}

		public static void SaveTimeConsumer(string consumerName, decimal globalTime)
		{
			var key = string.Format("{0}_{1}", _timeCousumerPrefix, consumerName);
			// Written and read back with the invariant culture, so a culture change between runs
			// reads the same value.
			Set(key, globalTime.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// A missing key reads as an empty string and is treated as "0", so a new consumer starts
		/// at 0m. A stored string that is not an invariant-culture number makes decimal.Parse
		/// throw.
		/// </summary>
		public static decimal RestoreTimeConsumer(string consumerName)
		{
			var key = string.Format("{0}_{1}", _timeCousumerPrefix, consumerName);
			var time = GetString(key);
			if (time == string.Empty)
			{
				time = "0";
			}
			return decimal.Parse(time, CultureInfo.InvariantCulture);
		}

		public static void SetInterstitialShowTime(DateTime time)
		{
			_interstitialShowTime = time;
		}

		public static DateTime GetInterstitialsShowTime()
		{
			return _interstitialShowTime;
		}

		public static void SetInterstitialShowTime()
		{
			_interstitialShowTime = DateTime.Now;
		}
		#endregion

		#region Shop

		/// <summary>
		/// Stored under "Shop_Gems" and flushed with Save at once, unlike the setters in the
		/// earlier regions, which only call Set.
		/// </summary>
		public static void SetGems(int count)
		{
			var key = GetGemsKey();
			Set(key, count);
			Save();
		}

		public static int GetGems()
		{
			var key = GetGemsKey();
			var value = GetInt(key);
			return value;
		}

		public static void SetPurchased(string product, bool purchased = true, bool saveToCloud = true)
		{
			var key = GetProductKey(product);
			Set(key, purchased, saveToCloud);
			Save();

			if (saveToCloud)
			{
				iCloud.Set(key, purchased);
			}
		}

		public static bool IsPurchased(string product)
		{
			var key = GetProductKey(product);
			var value = GetBool(key);
			return value;
		}

		public static void SetAnyStorePurchase(bool purchased = true, bool saveToCloud = true)
		{
			var key = GetAnyStorePurchaseKey();
			Set(key, purchased, saveToCloud);
			Save();

			if (saveToCloud)
			{
				iCloud.Set(key, purchased);
			}
		}

		public static bool IsAnyStorePurchase()
		{
			var key = GetAnyStorePurchaseKey();
			var value = GetBool(key);
			return value;
		}

		/// <summary>
		/// Builds "Shop_&lt;key&gt;". An empty key yields the bare prefix "Shop_", which
		/// CloudRestorePurchased matches against.
		/// </summary>
		private static string GetPurchaseKey(string key)
		{
			return string.Format("{0}_{1}", "Shop", key);
		}

		private static string GetProductKey(string product)
		{
			return GetPurchaseKey(product);
		}

		private static string GetGemsKey()
		{
			return GetPurchaseKey("Gems");
		}

		private static string GetAnyStorePurchaseKey()
		{
			return GetPurchaseKey("AnyPurchase");
		}

		/// <summary>
		/// Returns true for its key even when the value does not parse, so no later handler sees
		/// it. A parsed value overwrites the local one with saveToCloud false, so it is not sent
		/// back.
		/// </summary>
		private static bool CloudRestoreAnyStorePurchase(string key, string value)
		{
			if (key != GetAnyStorePurchaseKey())
				return false;
			
			bool purchased;
			if (!Utils.ParseBool(value, out purchased))
			{
				return true;
			}
			
			SetAnyStorePurchase(purchased, false);

			return true;
		}

		/// <summary>
		/// Claims every key that starts with "Shop_". A purchase that is already true locally is
		/// kept, so the cloud can set a product but never clear it: local true with cloud "false"
		/// stays true. Because "Shop_AnyPurchase" also matches, CloudReceived must try
		/// CloudRestoreAnyStorePurchase first.
		/// </summary>
		private static bool CloudRestorePurchased(string key, string value)
		{
			if (!key.StartsWith(GetPurchaseKey(string.Empty)))
				return false;
			
			bool purchased;
			if (!Utils.ParseBool(value, out purchased))
			{
				return true;
			}

			var localValue = GetBool(key);
			if (localValue)
			{
				return true;
			}
			
			Set(key, purchased);
			Save();

			return true;
		}

		/// <summary>
		/// Builds one "Shop_&lt;product&gt;" key per permanent product. The query is lazy and runs
		/// when RequestCloudData enumerates it.
		/// </summary>
		private static IEnumerable<string> CloudRequestPurchasedKeys()
		{
			return Seller.GetPermanentProductNames().Select(product => GetPurchaseKey(product));
		}

		public static void SetLaunchCount(int count)
		{
			Set("LaunchCount", count);
			Save();
		}

		public static int GetLaunchCount()
		{
			return GetInt("LaunchCount");
		}

		public static void SetAchievmentProgress(string id, float progress)
		{
			SetFloat(id, progress);
		}

		public static float GetAchievmentProgress(string id)
		{
			return GetFloat(id);
		}

		public static void SetSkipStoryInGameplay(bool show)
		{
			Set("SkipStoryInGameplay", show);
			Save();
		}

		public static bool IsSkipStoryInGameplay()
		{
			var value = GetBool("SkipStoryInGameplay");
			return value;
		}

		public static void SetSoundEnabled(bool state)
		{
			Set("SoundEnabled", state);
			Save();
		}

		public static bool IsSoundEnabled()
		{
			var value = GetBool("SoundEnabled");
			return value;
		}
		public static void SetMusicEnabled(bool state)
		{
			Set("MusicEnabled", state);
			Save();
		}

		public static bool IsMusicEnabled()
		{
			var value = GetBool("MusicEnabled");
			return value;
		}

		public static void SetNeverShowRewarded(bool neverShow = true, bool saveToCloud = true)
		{
			Set("NeverShowRewarded", neverShow);
			Save();

			if (saveToCloud)
			{
				iCloud.Set("NeverShowRewarded", neverShow);
			}
		}

		public static bool GetNeverShowRewarded()
		{
			var value = GetBool("NeverShowRewarded");
			return value;
		}

		/// <summary>
		/// A value that does not parse is claimed but ignored, so the local setting is kept.
		/// </summary>
		private static bool CloudRestoreNeverShowRewarded(string key, string value)
		{
			if (key != "NeverShowRewarded")
				return false;
			
			var neverShow = default(bool);
			if (!Utils.ParseBool(value, out neverShow))
			{
				return true;
			}
			
			SetNeverShowRewarded(neverShow, false);

			return true;
		}

		/// <summary>
		/// Tells a stored false apart from a value that was never stored, which
		/// GetNeverShowRewarded cannot do.
		/// </summary>
		public static bool IsNeverShowRewardedSet()
		{
			var value = HasKey("NeverShowRewarded");
			return value;
		}

		public static void SetAdsEnabledAfterUpdate(bool state = true, bool saveToCloud = true)
		{
			Set("AdsEnabledAfterUpdate", state);
			Save();

			if (saveToCloud)
			{
				iCloud.Set("AdsEnabledAfterUpdate", state);
			}
		}

		public static bool IsAlternateRewardedSet()
		{
			var value = HasKey("AlternateRewarded");
			return value;
		}

		public static bool GetAlternateRewarded()
		{
			var value = GetBool("AlternateRewarded");
			return value;
		}

		public static void SetAlternateRewarded(bool alternate = false, bool saveToCloud = true)
		{
			Set("AlternateRewarded", alternate);
			Save();

			if (saveToCloud)
			{
				iCloud.Set("AlternateRewarded", alternate);
			}
		}
		
		public static bool IsForcedRewardedSet()
		{
			var value = HasKey("ForcedFevardedOnLevels");
			return value;
		}

		public static bool GetForcedRewarded()
		{
			var value = GetBool("ForcedFevardedOnLevels");
			return value;
		}

		public static void SetForcedRewarded(bool forced = false, bool saveToCloud = true)
		{
			Set("ForcedFevardedOnLevels", forced);
			Save();

			if (saveToCloud)
			{
				iCloud.Set("ForcedFevardedOnLevels", forced);
			}
		}

		/// <summary>
		/// Stores the cloud value without pushing it back. Only when the value is true does it also
		/// call General.SetRewardedDimention(false, true).
		/// </summary>
		private static bool CloudRestoreAdsEnabledAfterUpdate(string key, string value)
		{
			if (key != "AdsEnabledAfterUpdate")
				return false;
			
			var enabled = default(bool);
			
			if (!Utils.ParseBool(value, out enabled))
			{
				return true;
			}

			SetAdsEnabledAfterUpdate(enabled, false);
			if (enabled)
			{
				General.SetRewardedDimention(false, true);
			}

			return true;
		}

		/// <summary>
		/// Checks only that the key exists, so it returns true after any SetAdsEnabledAfterUpdate
		/// call, even one that stored false.
		/// </summary>
		public static bool IsAdsEnabledAfterUpdate()
		{
			var value = HasKey("AdsEnabledAfterUpdate");
			return value;
		}

		/// <summary>
		/// The first handler to return true ends the chain, so the order matters for keys that more
		/// than one handler would claim. A key that no handler claims is dropped.
		/// </summary>
		private static void CloudReceived(string key, string value)
		{
			if (CloudRestoreNeverShowRewarded(key, value))
			{
				return;
			}
			if (CloudRestoreAdsEnabledAfterUpdate(key, value))
			{
				return;
			}
			if (CloudRestoreAnyStorePurchase(key, value))
			{
				return;
			}
			if (CloudRestorePurchased(key, value))
			{
				return;
			}
		}

		
		/// <summary>
		/// Requests the keys that the CloudReceived handlers restore. Other values pushed to
		/// iCloud, such as level results, tutorials, story pages, AlternateRewarded and
		/// ForcedFevardedOnLevels, are not requested here.
		/// </summary>
		private static void RequestCloudData()
		{
			iCloud.Request("NeverShowRewarded");
			iCloud.Request("AdsEnabledAfterUpdate");

			var anyStorePurchaseKey = GetAnyStorePurchaseKey();
			iCloud.Request(anyStorePurchaseKey);

			var productKeys = CloudRequestPurchasedKeys();
			foreach (var productKey in productKeys)
			{
				iCloud.Request(productKey);
			}
		}
		
		#endregion

		#region PlayerPrefs

		private static void Set(String key, bool value, bool saveToCloud = false)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);

			if (saveToCloud)
			{
				iCloud.Set(key, value);
			}
		}

		private static void Set(String key, int value, bool saveToCloud = false)
		{
			PlayerPrefs.SetInt(key, value);

			if (saveToCloud)
			{
				iCloud.Set(key, value);
			}
		}

		private static void Set(String key, string value, bool saveToCloud = false)
		{
			PlayerPrefs.SetString(key, value);

			if (saveToCloud)
			{
				iCloud.Set(key, value);
			}
		}

		private static void SetFloat(String key, float value, bool saveToCloud = false)
		{
			PlayerPrefs.SetFloat(key, value);

			if (saveToCloud)
			{
				iCloud.Set(key, value);
			}
		}

		/// <summary>
		/// The -1 fallback tells a missing key apart from a stored 0. A missing key returns
		/// defaultValue, and any stored int other than 1, such as 0 or 2, reads as false.
		/// </summary>
		private static bool GetBool(String key, bool defaultValue = false)
		{
			var value = PlayerPrefs.GetInt(key, -1);
			if (value == -1)
			{
				return defaultValue;
			}

			return value == 1;
		}

		private static int GetInt(String key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}
		private static float GetFloat(String key, float defaultValue = 0)
		{
			return PlayerPrefs.GetFloat(key, defaultValue);
		}

		private static string GetString(String key, string defaultValue = "")
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}

		private static bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		private static void Save()
		{
			PlayerPrefs.Save();
		}
		
		#endregion

		#endregion
	}
}
