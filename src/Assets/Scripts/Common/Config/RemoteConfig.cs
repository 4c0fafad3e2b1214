/*
 * Keeps the active tuning values in one static RemoteConfigValues object that starts with built-in
 * defaults, and exposes them through read-only getters. Init downloads the XML file named in
 * LocalConfig.RemoteConfig and, on success, stores the text through ResourceManager. On both
 * success and failure it then reloads from ResourceManager and runs ABConfig.Init, so the ad
 * experiments are drawn only after that reload. Until the download callback fires, the getters
 * return the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Managers;

using UnityEngine;

namespace Assets.Scripts.Common.Config
{
	internal class RemoteConfig
	{
		private static RemoteConfigValues _values = new RemoteConfigValues();

		public static float SkipShowingRewardedFraction
		{
			get { return _values.SkipShowingRewardedFraction; }
		}

		public static float AlternateRewardedFraction
		{
			get { return _values.AlternateRewardedFraction; }
		}


		public static float ForcedRewardedFractionOnLevels
		{
			get { return _values.ForcedRewardedFractionOnLevels; }
		}


		public static int GetInterstitialsMinLevel
		{
			get { return _values.InterstitialsMinLevel; }
		}

		public static int GetInterstitialsIntervalSeconds
		{
			get { return _values.InterstitialsIntervalSeconds; }
		}


		public static void Init()
		{
			string url = string.Format("{0}/{1}", LocalConfig.RemoteConfig.Url, LocalConfig.RemoteConfig.FileName);

			DownloadManager.instance.Download(url, new DataCallbacks
			{
				OnLoad = data =>
				{
					string xml = Encoding.UTF8.GetString(data);
					try
					{
						ResourceManager.SaveRemoteConfig(xml);
					}
					catch (Exception)
					{
						Debug.LogError("Error saving remote config. Going use default config instead");
					}
					// Runs even when saving failed, so whatever ResourceManager can still load, or
					// else the current values, stay in use.
					LoadConfig();
					ABConfig.Init();
				},
				OnError = _ =>
				{
					LoadConfig();
					ABConfig.Init();
				},
			});
		}


		public static int GetGemPrice(Product product)
		{
			int price;
			if (!_values.GemPrices.TryGetValue(product, out price))
			{
				// -1 marks a product with no price. With the defaults, Product.Hint2 gives 3, and
				// any product outside the five listed gives -1.
				return -1;
			}

			return price;
		}


		public static int GetGemPackCount(GemPack pack)
		{
			int count;
			if (!_values.GemPackCounts.TryGetValue(pack, out count))
			{
				return -1;
			}

			return count;
		}

		public static List<LevelData> GetForcedAdsLevels()
		{
			return _values.ForcedAdsLevelDataContainer.LevelDataList;
		}


		private static void LoadConfig()
		{
			RemoteConfigValues values = ResourceManager.LoadRemoteConfig();
			if (values == null)
			{
				// A null load keeps the current values rather than clearing them.
				return;
			}

			lock (_values)
			{
				_values = values;
			}
		}


		public static void SaveConfig()
		{
			string filePath = "x:/output.xml";

			try
			{
				var serializer = new XmlSerializer(typeof(RemoteConfigValues));
				using (TextWriter writer = new StreamWriter(filePath))
				{
					serializer.Serialize(writer, _values);
				}
			}
			catch (Exception ex)
			{
				Debug.Log("Exception: " + ex);
			}
		}
	}
}
