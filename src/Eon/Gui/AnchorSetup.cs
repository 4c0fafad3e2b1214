/*
 * Inspector data giving an anchor side and an offset as screen-size fractions.
 */
using System;
using UnityEngine;

namespace Eon.Gui
{
    [Serializable]
    public class AnchorSetup
    {
        public Side side = Side.None;
        public Vector2 relativeOffset = Vector2.zero;
    }
}
