/*
 * Serializable settings that say which object and method a button invokes, and the optional timed
 * call made while it is held.
 */
using System;
using UnityEngine;

namespace Eon.Gui
{
    [Serializable]
    public class ActionSetup
    {
        public ActionType actionType;
        public GameObject target;
        public string invokeMethod;
        public string timedMethod;

        public float startTouchTime;
        /// <summary>
        /// Button.Update runs the timed method only when this is above zero, so the default -1
        /// turns it off.
        /// </summary>
        public float reactionTime = -1f;

        public bool isValid {
            // && binds tighter than ||, so this is true when a target is set and invokeMethod is
            // not empty, or when the type is NONE.
            get { return target != null && invokeMethod !=string.Empty || actionType == ActionType.NONE; }
        }

    }
}
