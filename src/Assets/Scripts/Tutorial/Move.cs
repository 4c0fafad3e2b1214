/*
 * Teaches walking. While the player is on waypoint1_1 to waypoint1_9, a bubble shows and a finger
 * runs from the player to the last of those waypoints, its start following the player. Leaving the
 * path hides both and sends the completion analytic; coming back starts the hint, and its start
 * analytic, again.
 */
using System.Collections.Generic;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	/// <summary>
	/// Показ клавіш для переміщення і складування паперу
	/// </summary>
	public class Move : Common.Tutorial {
		#region Fields

		private List<Waypoint> _pathWp;
		
		private Vector3 _messagePosition = new Vector3(-200, -10, -50);

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			
			CreateBubble();
		}

		protected override void Repeater() {

			if (OnPath(_pathWp)) {
				if (Active) {
					SelectMoveFinger(PlayerTransform.position);
				}
				else {
					
					// _pathWp must hold at least one waypoint for its last entry to be read.
					StartMoveFinger(PlayerTransform.position, _pathWp[_pathWp.Count - 1].transform.position);
					Message = LocaleManager.GetText("tMove_1");
					ShowText(BubbleType.LeftBottom, Message, _messagePosition);
					Active = true;
					SendAnalyticStart();
				}
			}
			else {
				if (Active) {
					HideMoveFinger();
					HideText();
					Active = false;
					SendAnalyticComplete();
				}
			}
		}

		public override void LoadWaypoints(List<Waypoint> waypoints) {
			var namesList = new List<string>() {
				"waypoint1_1",
				"waypoint1_2",
				"waypoint1_3",
				"waypoint1_4",
				"waypoint1_5",
				"waypoint1_6",
				"waypoint1_7",
				"waypoint1_8",
				"waypoint1_9",
			};
			LoadWaypointsInList(namesList, waypoints, out _pathWp);

		}

		#endregion
	}
}
