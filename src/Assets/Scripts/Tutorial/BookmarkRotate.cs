/*
 * Tutorial step for the rotating bookmark: it shows a hint and a finger sweeping sideways between
 * two fixed points. It completes once the "bookmark_rotating" item is more than 20 units from a
 * fixed reference position. Init sets the fixed points, the first Repeater call starts the hint
 * and the finger, and later calls keep the finger looping and test the distance.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Tutorial.Common;

namespace Assets.Scripts.Tutorial
{
    public class BookmarkRotate : Common.Tutorial
    {
        private List<InteractiveItem> _iiList;

        private Vector3 startPos;
        private Vector3 endPos;
        private Vector3 startPosBookmark;
        private Vector3 _messagePosition = new Vector3(65, 0, -70);

        protected override void Init()
        {
            CreateBubble();
            startPosBookmark = new Vector3(65.9f, 3, 108.8f);
            // The sweep is 200 units long, so at the base class's Speed of 200 each drag takes
            // about one second before it restarts at startPos.
            startPos = new Vector3(100, 10, 50);
            endPos = new Vector3(-100, 10, 50);
        }

        protected override void Repeater()
        {
            if (!Complete)
            {
                if (Active)
                {
                    SelectMoveFinger(startPos);
                    CheckMove();
                }
                else
                {
                    Message = LocaleManager.GetText("tBookmarkRotate_1");

                    ShowText(BubbleType.LeftTop, Message, _messagePosition, true);

                    StartMoveFinger(startPos, endPos);

                    Active = true;
                    SendAnalyticStart();
                }
            }
        }

        private void CheckMove()
        {
            // Distance is measured against the constant set in Init, not against the item's
            // position when the step began.
            if (Vector3.Distance(startPosBookmark, _iiList[0].transform.position) > 20)
            {
                Complete = true;
                HideText();
                HideMoveFinger();
                Active = false;
                SendAnalyticComplete();
            }
        }

        public override void LoadInteractiveItmes(List<InteractiveItem> items)
        {
            List<string> iiInputList = new List<string>
            {
                "bookmark_rotating"
            };

            LoadInteractiveItemsInList(iiInputList, items, out _iiList);
        }
    }
}
