/*
 * Public fields keep every remotely tunable number serializable as XML, as RemoteConfig.SaveConfig
 * writes it.
 */
using System.Collections.Generic;

using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;

namespace Assets.Scripts.Common.Config
{
	[System.Serializable]
	public class RemoteConfigValues
	{
		/// <summary>
		/// Defaults are filled here; a stored remote config replaces what it carries. Everything else
		/// in the app reads them through RemoteConfig.
		/// </summary>
		public SerializableDictionary<Product, int> GemPrices;
		public SerializableDictionary<GemPack, int> GemPackCounts;
		public float SkipShowingRewardedFraction;
		public float AlternateRewardedFraction;
		public float ForcedRewardedFractionOnLevels;
		public LevelDataContainer ForcedAdsLevelDataContainer;
		public int InterstitialsMinLevel;
		public int InterstitialsIntervalSeconds;

		public RemoteConfigValues()
		{
			GemPrices = new SerializableDictionary<Product, int>
			{
				{ Product.Hint1, 1 },
				{ Product.Hint2, 3 },

				{ Product.World2, 100 },
				{ Product.World3, 100 },

				{ Product.AllWorlds, 200 },
			};

			GemPackCounts = new SerializableDictionary<GemPack, int>
			{
				{ GemPack.Puzzle, 1 },
				{ GemPack.Small, 50 },
				{ GemPack.Medium, 120 },
				{ GemPack.Large, 200 },
				{ GemPack.Vip, 250 },
				{ GemPack.Rewarded, 2 },
				{ GemPack.RewardedAlternate, 1 },
			};

			// ABConfig compares Random.value against each of the three fractions, so 0.5 splits
			// users roughly in half for each experiment.
			SkipShowingRewardedFraction = 0.5f;

			AlternateRewardedFraction = 0.5f;

			ForcedRewardedFractionOnLevels = 0.5f;

			// Two forced-ad entries, both world 0, at levels 10 and 16; GetForcedAdsLevels returns
			// this list.
			ForcedAdsLevelDataContainer = new LevelDataContainer(new List<LevelData>()
			{
				new LevelData(0, 10),
				new LevelData(0, 16)
			});
			
			// Read through GetInterstitialsMinLevel and GetInterstitialsIntervalSeconds.
			InterstitialsMinLevel = 5;
			InterstitialsIntervalSeconds = 120;
		}
	}
}
