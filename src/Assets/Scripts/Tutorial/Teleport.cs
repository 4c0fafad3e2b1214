/*
 * Shows two teleport hints in sequence. Reaching waypoint12_1 shows the first message. Reaching
 * waypoint12_14 replaces it with the second and closes phase one. Passing waypoint13_5 while the
 * second message is up hides that message and reports completion on the next Repeater run. Init
 * indexes _teleportWpThird, so LoadWaypoints must run before it.
 */
using Assets.Scripts.Tutorial.Common;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Tutorial
{
	public class Teleport : Assets.Scripts.Tutorial.Common.Tutorial
	{
		private List<Waypoint> _teleportWpStart;
		private List<Waypoint> _teleportWpFirst;
		private List<Waypoint> _teleportWpSecond;
		private List<Waypoint> _teleportWpThird;

		private bool _complete1 = false;
		private bool _complete2 = false;
		private bool _active1 = false;
		private bool _active2 = false;
		private bool _disableWpPassed = false;

		/// <summary>
		/// Fetched at construction, before Init, so LocaleManager must already return texts then.
		/// </summary>
		private string _message1 = LocaleManager.GetText("tTeleport_1");
		private string _message2 = LocaleManager.GetText("tTeleport_2");

		private Vector3 _messagePosition1 = new Vector3(-322, 0, -204.3f);
		private Vector3 _messagePosition2 = new Vector3(293, 0, 245);

		protected override void Init()
		{
			CreateBubble();
			this._teleportWpThird[0].Passed_Event += OnDisablingWpPassed;
		}

		protected override void Repeater()
		{
			if(!this._complete1 && this.OnPath(this._teleportWpStart) && !this._active1)
			{
				this._active1 = true;
				this.ShowText(BubbleType.LeftBottom, this._message1, this._messagePosition1, true);
				this.SendAnalyticStart();
			}

			if(!this._complete2)
			{
				// Checked before the show branch below, so completion lands one run after the
				// pass; once _complete2 is set, this block no longer runs.
				if(this._active2 && this._disableWpPassed)
				{
					this.HideText();
					this._active2 = false;
					this._complete2 = true;
					this.SendAnalyticComplete();
				}

				if(this.OnPath(this._teleportWpSecond) && !this._active2)
				{
					this._active2 = true;
					this._active1 = false;
					this._complete1 = true;
					this.HideText();
					this.ShowText(BubbleType.RightTop, this._message2, this._messagePosition2, true);
				}
			}
		}

		public override void LoadWaypoints(List<Waypoint> wpList)
		{
			var list = new List<string> { "waypoint12_1" };
			this.LoadWaypointsInList(list, wpList, out this._teleportWpStart);
			list = new List<string> { "waypoint13_1" };
			this.LoadWaypointsInList(list, wpList, out this._teleportWpFirst);
			list = new List<string> { "waypoint12_14" };
			this.LoadWaypointsInList(list, wpList, out this._teleportWpSecond);
			list = new List<string> { "waypoint13_5" };
			this.LoadWaypointsInList(list, wpList, out this._teleportWpThird);
		}

		private void OnDisablingWpPassed(Waypoint waypoint)
		{
			// Counts only while the second message is up.
			this._disableWpPassed = this._active2;
		}
	}
}
