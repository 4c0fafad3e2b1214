/*
 * Shows hints for one tutorial step built around the draggable item Paperpart1. A text bubble
 * appears while the player is on the main path. At one waypoint, text appears along with a finger
 * sliding the item forward. At another waypoint, a finger alone slides it back while that waypoint
 * is blocked. LoadWaypoints and LoadInteractiveItmes fill the lists that Repeater then polls each
 * time it runs. CheckStartMove and CheckEndMove clear and set notMove, which hides every hint
 * during a drag, and CheckEndMove also records when the item reaches state 1.
 */
using Assets.Scripts.Tutorial.Common;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Tutorial
{
	public class StickyPoint : Assets.Scripts.Tutorial.Common.Tutorial
	{
		private List<Waypoint> _pathWp;
		private List<Waypoint> _endWp;
		private List<Waypoint> _otherWp;

		private List<InteractiveItem> _iiList;

		private bool _complete1 = false;
		
		private Vector3 _messagePosition1 = new Vector3(-35, 0, 80);
        private Vector3 _messagePosition2 = new Vector3(-30, 0, -220);
		/// <summary>
		/// Distance along z that the finger travels from the item: +220 for the forward hint and
		/// -220 for the blocked case.
		/// </summary>
		private float deltaBookmarkPos = 220;

		private bool notMove = true;

		private bool _active2 = false;
		private bool _active3 = false;
		
		protected override void Init()
		{
			CreateBubble();
			// Resets the phase flags so the step starts again from the first hint, undoing a
			// completion recorded by CheckEndMove.
			this._complete1 = false;
			this.notMove = true;
			this._active2 = false;
			this._active3 = false;
		}

		/// <summary>
		/// Each phase clears the other phases' flags when it starts, so only one hint is shown at a
		/// time; none is shown while the piece is being dragged.
		/// </summary>
		protected override void Repeater()
		{
			//ставим палец
			if(this.OnPath(this._pathWp) && !this._endWp[0].isBlocked && !this._complete1 && notMove)
			{
				if(!this.Active)
				{
                    _active2 = false;
                    _active3 = false;

                    this.Message = LocaleManager.GetText("tStickyPoint_1");
                    this.ShowText(BubbleType.RightTop, this.Message, this._messagePosition1, true);
					this.Active = true;
					this.SendAnalyticStart();
				}
			}
			else if (this.Active)
			{
				this.HideText();
                this.HideFinger();
				this.Active = false;
			}

			//двигаем палец
			if(this.OnPath(this._endWp) && !this._endWp[0].isBlocked && notMove)
			{
				if(!this._active2)
				{
                    this.Active = false;
                    _active3 = false;

                    this.Message = LocaleManager.GetText("tStickyPoint_2");
                    this.ShowText(BubbleType.RightBottom, this.Message, this._messagePosition2, false);

					Vector3 target = this._iiList[0].transform.position;
					// The finger starts at the item and points 220 units further along +z.
					this.StartMoveFinger(target, new Vector3(target.x, target.y, target.z + deltaBookmarkPos));

					this._active2 = true;
				}
				else
				{
					// While the hint stays up, the item's current position is passed to
					// SelectMoveFinger on each run instead of restarting the finger.
					this.SelectMoveFinger(this._iiList[0].transform.position);
				}
			}
			else if(this._active2)
			{
				this.HideText();
                this.HideFinger();
				this._active2 = false;
			}

			//двигаем палец (проверяем нет ли закладки в выключенном режиме)
			if(this.OnPath(this._otherWp) && this._otherWp[0].isBlocked && notMove)
			{
				if(!this._active3)
				{
                    this.Active = false;
                    _active2 = false;

                    this.Message = string.Empty;
				    this.HideText();

					Vector3 target = this._iiList[0].transform.position;
					// The same finger pointing 220 units along -z; the message is cleared, so no
					// text accompanies it.
					this.StartMoveFinger(target, new Vector3(target.x, target.y, target.z - deltaBookmarkPos));

					this._active3 = true;
				}
				else
				{
					this.SelectMoveFinger(this._iiList[0].transform.position);
				}
			}
			else if(this._active3)
			{
				this.HideText();
                this.HideFinger();
				this._active3 = false;
			}

			// && binds tighter than ||, so this reads (off all three waypoint lists) or (item
			// being dragged), and either case clears every hint at once.
			if(!this.OnPath(this._pathWp) && !this.OnPath(this._endWp) && !this.OnPath(this._otherWp) || !notMove)
			{
				this.HideText();
				this.HideFinger();
				this.Active = false;
                this._active2 = false;
                this._active3 = false;
			}
			if (Player.instance != null)
			{
				// Completion is reported only when no player instance exists or the player stands
				// on waypoint6_1; otherwise the method returns here. Each run that gets past this
				// point calls it again.
				Waypoint playerWp = Player.instance.ParentWaypoint;
				if (playerWp.name != "waypoint6_1")
				{
					return;
				}
			}
			this.SendAnalyticComplete();
		}

		public override void CheckEndMove(InteractiveItem item)
		{
			if(item == this._iiList[0])
			{
				notMove = true;
				// Only a drop that leaves the item in state 1 ends the first hint; _complete1 then
				// stays true until Init.
				if(this._iiList[0].CurrentState == 1 && !this._complete1)
				{
					this._complete1 = true;
				}
			}
		}

		public override void CheckStartMove(InteractiveItem item)
		{
			if(item == this._iiList[0]) 
				notMove = false;    
		}
		
		public override void LoadWaypoints(List<Waypoint> waypoints)
		{
			// Main walking path; the first hint shows while OnPath reports the player on this
			// list. Repeater indexes [0] of _endWp, _otherWp and _iiList, so each of those names
			// must resolve.
			var list = new List<string> { "waypoint1_1", "waypoint1_2", "waypoint1_3", "waypoint1_4", "waypoint1_5", "waypoint1_6", "waypoint1_7", "waypoint1_8", "waypoint1_9", "waypoint1_10", "waypoint1_11", "waypoint1_12", "waypoint1_13", "waypoint1_14", "waypoint2_1", "waypoint2_2", "waypoint2_3", "waypoint2_4", "waypoint3_1", "waypoint3_2", "waypoint3_3", "waypoint3_4", "waypoint3_5", "waypoint3_6", "waypoint3_7", "waypoint3_8", "waypoint3_9", "waypoint3_10", "waypoint3_11", "waypoint3_12", "waypoint3_13", "waypoint3_14", "waypoint3_15", "waypoint3_16", "waypoint3_17", "waypoint3_18", "waypoint3_19", "waypoint3_20", "waypoint3_21", "waypoint4_1", "waypoint4_2", "waypoint4_3", "waypoint4_4", "waypoint4_5", "waypoint4_6", "waypoint4_7", "waypoint4_8", "waypoint4_9", "waypoint4_10"};
			this.LoadWaypointsInList(list, waypoints, out this._pathWp);
			list = new List<string> { "waypoint_sticky_point_2" };
			this.LoadWaypointsInList(list, waypoints, out this._otherWp);
			list = new List<string> { "waypoint_sticky_point_1" };
			this.LoadWaypointsInList(list, waypoints, out this._endWp);
		}

		public override void LoadInteractiveItmes(List<InteractiveItem> items)
		{
			var ii = new List<string>{"Paperpart1"};
			this.LoadInteractiveItemsInList(ii, items, out this._iiList);
		}
	}
}
