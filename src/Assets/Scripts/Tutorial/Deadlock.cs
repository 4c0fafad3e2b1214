/*
 * Hints at how to get out of a dead end on the waypoint8 path. The hint shows while the player is
 * there, Paperpart1 is still, and Paperpart1 and Paperpart2 are in states 1 and 0. It shows a
 * bubble and a finger that drags Paperpart1 back toward where it lay when Init ran; CheckStartMove
 * and CheckEndMove track only Paperpart1.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	public class Deadlock : Common.Tutorial {

		#region Fields
		private Vector3 _messagePosition = new Vector3(-130, 0, -110);

		private List<Waypoint> _pathWp;
		private List<InteractiveItem> _iiList;
		private Vector3 endPos;
		private bool notMove;

		#endregion

		#region Tutorial implementation

		/// <summary>
		/// Reads _iiList[0], so LoadInteractiveItmes must already have filled it; endPos is fixed
		/// here as the finger's target.
		/// </summary>
		protected override void Init() {
			CreateBubble();
			notMove = true;
			endPos = _iiList[0].transform.position;
		}

		protected override void Repeater() {
			if (OnPath(_pathWp) && notMove && _iiList[0].CurrentState == 1 && _iiList[1].CurrentState == 0) {
				if (!Active) {
					Message = LocaleManager.GetText("tDeadlock_1") ;
					ShowText(BubbleType.RightBottom, Message, _messagePosition);
					var tempPos = _iiList[0].transform.position;
					// Both ends are lifted by 215 on z, so the finger sits that far from the
					// sheet's own position.
					StartMoveFinger(new Vector3(tempPos.x, tempPos.y, tempPos.z + 215), new Vector3(endPos.x, endPos.y, endPos.z + 215));
					Active = true;
					SendAnalyticStart();
				}
				else {
					var tempPos = _iiList[0].transform.position;
					// While the hint is active, only the finger's start follows the sheet.
					SelectMoveFinger(new Vector3(tempPos.x, tempPos.y, tempPos.z + 215));
				}
			}
			// The hint shows only on the path with no sheet moving and the sheets in states 1 and
			// 0; otherwise it is hidden on every frame.
			if (!OnPath(_pathWp) || !notMove || _iiList[0].CurrentState != 1 || _iiList[1].CurrentState != 0) {
				HideMoveFinger();
				HideText();
				Active = false;
				// Returns early unless the player stands on waypoint3_1, so the completion
				// analytic is sent only there or when no Player instance exists.
				if (Player.instance != null) {
					var wp = Assets.Scripts.Common.Etc.Singleton<Player>.instance.ParentWaypoint;
					if (wp.name != "waypoint3_1") return;
				}
				SendAnalyticComplete();
			}
		}

		public override void CheckEndMove(InteractiveItem item) {
			if (item == _iiList[0]) {
				notMove = true;
			}
		}

		public override void CheckStartMove(InteractiveItem item) {
			if (item == _iiList[0]) {
				notMove = false;
			}
		}

		public override void LoadWaypoints(List<Waypoint> waypoints) {
			var namesList = new List<string>() {
				"waypoint8_1",
				"waypoint8_2",
				"waypoint8_3",
				"waypoint8_4",
			};
			LoadWaypointsInList(namesList, waypoints, out _pathWp);
		}

		public override void LoadInteractiveItmes(List<InteractiveItem> items) {
			var namesList = new List<string>() {
				"Paperpart1",
				"Paperpart2",
			};
			LoadInteractiveItemsInList(namesList, items, out _iiList);
		}

		#endregion
	}
}
