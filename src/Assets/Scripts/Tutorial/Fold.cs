/*
 * Guides the first fold on the waypoint1_10 to waypoint1_16 path in two stages while Paperpart1 is
 * not moving. With Paperpart1 in state 0, a bubble and a finger from Paperpart2 show the fold.
 * Once Paperpart1 is in another state, the text goes and a finger instead traces the way from the
 * player along the remaining waypoints of the first two blocks. Starting to move Paperpart1 hides
 * everything and ends the first stage.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Tutorial {
	/// <summary>
	/// Показ клавіш для переміщення і складування паперу
	/// </summary>
	public class Fold : Common.Tutorial {



		#region Fields

		private Vector3 startPosItem;

		private List<Waypoint> _pathWp;
		private List<Waypoint> _pathFinger;
		private List<InteractiveItem> _iiList;
		/// <summary>
		/// World positions of _pathFinger, built once on first use in the second stage.
		/// </summary>
		private List<Vector3> _positionsFinger;

		private Vector3 _messagePosition = new Vector3(220, 0, -50);

		private bool notMove;
		private bool _active_2;

		#endregion

		#region Tutorial implementation

		protected override void Init() {
			CreateBubble();
			notMove = true;
		}

		protected override void Repeater() {
			if (OnPath(_pathWp) && notMove) {
				if (_iiList[0].CurrentState == 0) {
					if (!Active) {
						var tempPos = _iiList[1].transform.position;
						// The finger runs from Paperpart2 lifted 160 on z to the point x 0, z 160
						// at the sheet's height.
						StartMoveFinger(new Vector3(tempPos.x, tempPos.y, tempPos.z + 160), new Vector3(0, tempPos.y, 160));
						Message = LocaleManager.GetText("tFold_1");
						ShowText(BubbleType.RightTop, Message, _messagePosition);
						Active = true;
						SendAnalyticStart();
					}
					else {
						var tempPos = _iiList[1].transform.position;
						SelectMoveFinger(new Vector3(tempPos.x, tempPos.y, tempPos.z + 160));
					}

				}
				else {
					if (Active) {
						HideText();
						Active = false;
					}
					if (!_active_2) {
						_active_2 = true;
						if (_positionsFinger == null) {
							_positionsFinger = new List<Vector3>();
							foreach (var wp in _pathFinger) {
								_positionsFinger.Add(wp.transform.position);
							}
						}

						// The path is rebuilt from the player's current position on each call
						// while this stage lasts.
						StartMoveFinger(CreateFingerPath());
					}
					else {
						SelectMoveFinger(CreateFingerPath());
					}

				}
			}
			else {
				if (Active || _active_2) {
					HideMoveFinger();
					HideText();
					// Returning before the flags are reset leaves them set, so this branch runs
					// again on later calls and the completion analytic is sent only once the
					// player stands on waypoint1_16.
					if (notMove && _active_2) {
						var wp = Player.instance.ParentWaypoint;
						if (wp.name != "waypoint1_16") return;
						SendAnalyticComplete();
					}
					Active = false;
					_active_2 = false;
				}
			}
		}


		/// <summary>
		/// Finds the index of the finger position nearest the player, then returns the player's
		/// position followed by every later position. With 13 positions and index 4 nearest, the
		/// list holds the player and indices 5 to 12, nine points in all; if the last position is
		/// nearest, only the player. _positionsFinger needs at least one entry.
		/// </summary>
		private List<Vector3> CreateFingerPath() {
			var playerPos = PlayerTransform.position;

			//Знаходимо ближу точку
			var nearWayPoint = 0;
			var dist = Vector3.Distance(playerPos, _positionsFinger[0]);
			for (int i = 1; i < _positionsFinger.Count; i++) {
				var temp = Vector3.Distance(playerPos, _positionsFinger[i]);
				if (temp < dist) {
					nearWayPoint = i;
					dist = temp;
				}
			}

			var list = new List<Vector3>();
			list.Add(playerPos);

			for (int i = nearWayPoint + 1; i < _positionsFinger.Count; i++) {
				list.Add(_positionsFinger[i]);

			}

			return list;
		}

		public override void CheckEndMove(InteractiveItem item) {
			if (item == _iiList[0]) {
				notMove = true;
			}
		}

		public override void CheckStartMove(InteractiveItem item) {
			if (item == _iiList[0]) {
				notMove = false;
				// Clearing Active here means the next call on the path with Paperpart1 in state 0
				// opens the first stage afresh.
				Active = false;
				HideMoveFinger();
				HideText();
			}
		}

		public override void LoadWaypoints(List<Waypoint> waypoints) {
			//Шлях до першого блоку
			var namesList = new List<string>() {
				"waypoint1_10",
				"waypoint1_11",
				"waypoint1_12",
				"waypoint1_13",
				"waypoint1_14",
				"waypoint1_15",
				"waypoint1_16",
			};

			LoadWaypointsInList(namesList, waypoints, out _pathWp);


			//пераших два блоки
			namesList = new List<string>() {
				"waypoint1_10",
				"waypoint1_11",
				"waypoint1_12",
				"waypoint1_13",
				"waypoint1_14",
				"waypoint1_15",
				"waypoint1_16",
				"waypoint2_1",
				"waypoint2_2",
				"waypoint2_3",
				"waypoint2_4",
				"waypoint2_5",
				"waypoint2_6",
			};

			LoadWaypointsInList(namesList, waypoints, out _pathFinger);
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
