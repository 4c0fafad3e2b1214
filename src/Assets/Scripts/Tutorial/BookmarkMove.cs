/*
 * Tutorial step that shows a finger dragging the bookmark item toward the world origin, and
 * finishes once the player has moved that item more than 20 units from where it stood at Init.
 * LoadInteractiveItmes must fill _iiList before Start runs Init, because Init reads its first
 * entry. After that, the base class's per-frame loop calls Repeater: its first call shows the hint
 * and starts the finger, and later calls animate the finger and test the distance.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Tutorial.Common;

namespace Assets.Scripts.Tutorial
{
    public class BookmarkMove : Common.Tutorial
    {
        private List<InteractiveItem> _iiList;

        private Vector3 startPos;
        private Vector3 endPos = new Vector3(0, 0, 0);
        private Vector3 _messagePosition = new Vector3(-80, 0, 100);

        protected override void Init()
        {
            CreateBubble();
            // Baseline for the distance test in CheckMove.
            startPos = _iiList[0].transform.position;
        }

        protected override void Repeater()
        {
            if (!Complete)
            {
                if (Active)
                {
                    Vector3 pos = _iiList[0].transform.position;
                    // Passing the bookmark's current position makes each new finger pass start
                    // from wherever the bookmark is now.
                    SelectMoveFinger(new Vector3(pos.x, pos.y, pos.z));
                    CheckMove();
                }
                else
                {
                    Message = LocaleManager.GetText("tBookmarkMove_1");

                    ShowText(BubbleType.RightTop, Message, _messagePosition, true);

                    Vector3 pos = _iiList[0].transform.position;
                    StartMoveFinger(new Vector3(pos.x, pos.y, pos.z), endPos);

                    Active = true;
                    SendAnalyticStart();
                }
            }
        }

        private void CheckMove()
        {
            // Only a move beyond 20 units counts, so small nudges keep the step running.
            // Completion hides the hint and the finger and sends the completion event.
            if (Vector3.Distance(startPos, _iiList[0].transform.position) > 20)
            {
                Complete = true;
                HideText();
                HideMoveFinger();
                SendAnalyticComplete();
            }
            else Active = true;
        }

        public override void LoadInteractiveItmes(List<InteractiveItem> items)
        {
            List<string> iiInputList = new List<string>
            {
                "Bookmark01"
            };

            LoadInteractiveItemsInList(iiInputList, items, out _iiList);
        }
    }
}
