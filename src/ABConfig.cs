/*
 * Assigns the user to three ad experiments once and reports the groups to analytics on every
 * start. Each experiment compares Random.value with a fraction from RemoteConfig and stores the
 * result through UserConfig, and later starts reuse the stored flag. RemoteConfig calls Init after
 * loading its values.
 */
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Config;
using UnityEngine;

using Random = UnityEngine.Random;

public static class ABConfig
{
    public static void Init()
    {
		SetUpDisplayAdsBeforeLevels();
		SetUpRewardedGemCount();
		SetUpForcedRewardedOnLevels();
	}

	private static void SetUpDisplayAdsBeforeLevels()
	{
		if (UserConfig.IsNeverShowRewardedSet())
		{
			// A user stored as never-shown-rewarded who has not passed this step gets one fresh
			// draw. EnabledAdsAfterUpdate then sets the after-update flag, so later starts take
			// the else branch.
			if (UserConfig.GetNeverShowRewarded() && !UserConfig.IsAdsEnabledAfterUpdate())
			{
				EnabledAdsAfterUpdate();
			}
			else
			{
				General.SetRewardedDimention(UserConfig.GetNeverShowRewarded(), UserConfig.IsAdsEnabledAfterUpdate());
			}
		}
		else
		{
			General.SetRewardedDimention(SetupSkipRewardedState(), false);
		}
	}

	private static bool SetupSkipRewardedState()
	{
		// Random.value lies between 0 and 1. With a fraction of 0.5, a draw of 0.3 puts the user
		// in the group and 0.7 leaves them out; a fraction of 0 never does.
		bool neverShowRewarded = Random.value < RemoteConfig.SkipShowingRewardedFraction;

		UserConfig.SetNeverShowRewarded(neverShowRewarded);

		return neverShowRewarded;
	}

	private static void EnabledAdsAfterUpdate()
	{
		General.SetRewardedDimention(SetupSkipRewardedState(), true);

		UserConfig.SetAdsEnabledAfterUpdate(true);
	}

	private static bool SetupSkipAlternateRewarded()
	{
		bool alternateRewarded = Random.value < RemoteConfig.AlternateRewardedFraction;

		UserConfig.SetAlternateRewarded(alternateRewarded);

		return alternateRewarded;
	}

	private static bool SetupForcedAlternateRewarded()
	{
		bool isForcedRewarded = Random.value < RemoteConfig.ForcedRewardedFractionOnLevels;

		UserConfig.SetForcedRewarded(isForcedRewarded);

		return isForcedRewarded;
	}

	private static void SetUpRewardedGemCount()
	{
		if (!UserConfig.IsAlternateRewardedSet())
		{
			SetupSkipAlternateRewarded();
		}

		General.SetRewardedTypeDimention(UserConfig.GetAlternateRewarded());
	}

	private static void SetUpForcedRewardedOnLevels()
	{
		if (!UserConfig.IsForcedRewardedSet())
		{
			SetupForcedAlternateRewarded();
		}

		General.SetForcedRewardedDimention(UserConfig.GetForcedRewarded());
	}
}
