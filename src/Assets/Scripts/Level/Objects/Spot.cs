/*
 * Impactor that decides whether a spot is blocked by an interactive item. On awake it caches the
 * parent Bone and hooks Reconnect to Waypoint.CompleteUpdateStateEvent, and on destroy it unhooks
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Level.Objects
{
    public class Spot : Impactor
    {
        public List<InteractiveItem> NotBlockingItem;

        public List<int> BookmarkNonBlockPositions;

        private Bone _bone;
        
        public int[] DepBookmarkPos;

        // Use this for initialization
        protected override void OnAwake()
        {
            _bone = transform.parent.GetComponent<Bone>();
            SaveEmptySide();
            Waypoint.CompleteUpdateStateEvent += Reconnect;
        }

        protected override void OnDestroy()
        {
            Waypoint.CompleteUpdateStateEvent -= Reconnect;
        }

        /// <summary>
        /// An item that does not let the spot pass always blocks. Otherwise a first DepBookmarkPos
        /// entry of -1 means no dependency. Else the state of the Bone's first item must be listed:
        /// with DepBookmarkPos {2,3}, state 1 blocks and state 3 does not.
        /// </summary>
        public bool CanBeBlockedByItem(InteractiveItem item)
        {
            if (!CanPassThroughtItem(item)) return true;
            if (DepBookmarkPos[0] == -1) return false;
            var itemState = _bone.InteractiveItems[0].CurrentState;          
            return !DepBookmarkPos.Contains(itemState);          
        }

        private bool CanPassThroughtItem(InteractiveItem item)
        {
            // Segments pass only when listed in NotBlockingItem, and bookmarks only in a listed
            // state; any other item type passes.
            if (item is Segment)
            {
                return NotBlockingItem.Contains(item);
            }
            if (item is Bookmark)
            {
                return BookmarkNonBlockPositions.Contains(item.CurrentState);
            }
            return true;
        }
    }
}
