/*
 * Shows an ad after a level and runs the caller's callback when it ends. A rewarded video is
 * played if one is ready, with music and sounds muted during it and restored from the user's saved
 * settings afterwards. Otherwise an interstitial is shown.
 */
using UnityEngine;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using System;

public class AdsManager : Singleton<AdsManager> {
    private Action _adsCallback;

	public void ShowAdsAfterLevel(Action callback)
	{
        // Only one pending callback is kept, so a second call before the first ad finishes
        // replaces it.
        _adsCallback = callback;

	    if (PsdkServices.IsRewardedReady())
	    {
            Debug.Log("play revarded video!");
            SoundManager.SetMusicEnabled(false);
            SoundManager.SetSoundsEnabled(false);
            PsdkServices.ShowRewarded (VideoCallbackHandler);
	    }
	    else
	    {
            Debug.Log("trying to show interstitial");
	        PsdkServices.ShowInterstitial (InterstitialCallbackHandler);
	    }
	}

    /// <summary>
    /// The callback runs whether or not the video succeeded.
    /// </summary>
    private void VideoCallbackHandler(bool success)
    {
        SoundManager.SetMusicEnabled(UserConfig.IsMusicEnabled());
        SoundManager.SetSoundsEnabled(UserConfig.IsSoundEnabled());
        _adsCallback();
    }

    private void InterstitialCallbackHandler()
    {
        Debug.Log("trying to get back with callback");
        _adsCallback();
    }
}
