/*
 * Runs the flow for watching a rewarded ad for gems. It checks availability, shows an optional
 * confirmation popup and mutes audio while gems are requested through Seller. It then restores
 * audio and shows a Gift popup with the granted count. showedCallback gets true only after the
 * Gift popup closes, and false on unavailability, refusal or failure. Closing the confirmation
 * with back calls only closed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Common.PSDK
{
	public static class Rewarded
	{
		/// <summary>
		/// Pass false to check without logging an analytics request, as Show does.
		/// </summary>
		public static bool IsReady(bool sendAnalytics = true)
		{
			var isReady = PsdkServices.IsRewardedReady();
			if (sendAnalytics)
			{
				Analytics.Events.Rewarded.Request(isReady);
			}
			return isReady;
		}

		// User confirmed show rewarded
		// Skipping confirmation:
		// Force break any user settings, like never show this window again
		public static void Show(bool userInitiated, bool forced, Action<bool> showedCallback = null, Action closed = null)
		{
			if (!IsReady(false))
			{
				Utils.ShowInfoPopop(LocaleManager.InternetError);
				Actions.Exec(showedCallback, false);
				return;
			}

			// The never-show-again option is offered only to players with a store purchase, and
			// only when the player did not start the prompt.
			var showNeverCheckbox = Seller.IsAnyStoreItemPurchased() && !userInitiated;

			ShowRewardedConfirmation(showNeverCheckbox, forced,
				(bool confirmed, bool neverShow, bool closedByBack) =>
				{
					if (closedByBack)
					{
						Actions.Exec(closed);
						return;
					}

					Analytics.Events.Rewarded.PopupClosed(userInitiated, confirmed, neverShow);

					// Saved even when the player declines.
					if (neverShow)
					{
						UserConfig.SetNeverShowRewarded(true, true);
					}

					if (!confirmed)
					{
						Actions.Exec(showedCallback, false);
						return;
					}

					// Audio is switched off before the request and restored from the saved
					// settings in its callback, whatever the outcome.
					SoundManager.SetMusicEnabled(false);
					SoundManager.SetSoundsEnabled(false);

					var alternate = UserConfig.GetAlternateRewarded();

					Seller.RequestGems(alternate ? GemPack.RewardedAlternate : GemPack.Rewarded, (success, count) =>
						{
							SoundManager.SetMusicEnabled(UserConfig.IsMusicEnabled());
							SoundManager.SetSoundsEnabled(UserConfig.IsSoundEnabled());

							if (!success)
							{
								Actions.Exec(showedCallback, false);
							}
							else
							{
								var data = new Dictionary<string, object>
								{
									{"Count", count}
								};

								PopupManager.Open<Gift>(data, () => Actions.Exec(showedCallback, true));
							}
						});
				});
		}

		/// <summary>
		/// When forced, the popup is skipped and the callback gets confirmed, not never-show and
		/// not closed by back. Otherwise the callback reaches ConfirmRewarded inside the data
		/// dictionary.
		/// </summary>
		static void ShowRewardedConfirmation(bool showNeverCheckbox, bool forced, Action<bool, bool, bool> callback)
		{
			if (forced)
			{
				Actions.Exec(callback, true, false, false);
				return;
			}

			var data = new Dictionary<string, object>
			{
				{"Message", LocaleManager.RewardedConfirmation},
				{"Callback", callback}
			};

			if (showNeverCheckbox)
			{
				data["OptionTitle"] = LocaleManager.NeverShow;
			}

			PopupManager.Open<ConfirmRewarded>(data);
		}
	}
}
