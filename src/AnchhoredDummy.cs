/*
 * Each frame, moves this object to a point on the GUI camera's pixel rectangle picked by the
 * anchor side, then converts that point to world space. The point is shifted by an offset given as
 * a fraction of the rectangle's size. While there is no GUI camera, or the side is None, nothing
 * happens and the object stays where it is.
 */
using Eon.Gui;
using UnityEngine;

public class AnchhoredDummy : MonoBehaviour
{
    public AnchorSetup anchor;
    public bool useSetupHeight;

    // Update is called once per frame
    private void Update () {
	    ApplyAnchor(anchor);
	}

    private void ApplyAnchor(AnchorSetup setup) {
        if (GuiCameraHolder.cam != null && setup.side != Side.None) {
            var rect = GuiCameraHolder.cam.pixelRect;
            var x = (rect.xMin + rect.xMax) * 0.5f;
            var y = (rect.yMin + rect.yMax) * 0.5f;

            // Starts at the rectangle's centre. Center keeps it there; every other side replaces
            // one or both coordinates with an edge.
            var position = new Vector3(x, y, 0);
            if(setup.side != Side.Center) {
                if (setup.side == Side.Right || setup.side == Side.TopRight || setup.side == Side.BottomRight) {
                    position.x = rect.xMax;
                } else  if(setup.side == Side.Top || setup.side == Side.Center || setup.side == Side.Bottom) {
                    position.x = x;
                } else {
                    position.x = rect.xMin;
                }
                if(setup.side == Side.Top || setup.side == Side.TopRight || setup.side == Side.TopLeft) {
                    position.y = rect.yMax;
                } else if(setup.side == Side.Left || setup.side == Side.Center || setup.side == Side.Right) {
                    position.y = y;
                } else {
                    position.y = rect.yMin;
                }
            }    
            var width = rect.width;
            var height = rect.height;
            // Offsets scale with the rectangle. In an 800x600 rect at the origin, TopRight with
            // offset (-0.1, 0) gives x = 800 - 80 = 720 and y = 600.
            position.x += setup.relativeOffset.x * width;
            position.y += setup.relativeOffset.y * height;
            if(GuiCameraHolder.cam.orthographic) {
                // An orthographic GUI camera gets whole-pixel positions.
                position.x = Mathf.RoundToInt(position.x);
                position.y = Mathf.RoundToInt(position.y);
            }
            position = GuiCameraHolder.cam.ScreenToWorldPoint(position);

            // With useSetupHeight the object keeps its own world y and takes only x and z from the
            // anchor.
            if(!useSetupHeight) {
                transform.position = position;
            } else {
                transform.position = new Vector3(position.x, transform.position.y, position.z);
            }

        }
    }
}
