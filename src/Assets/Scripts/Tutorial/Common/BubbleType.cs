/*
 * Four corner placements: left or right, each with top or bottom.
 */
namespace Assets.Scripts.Tutorial.Common
{
    public enum BubbleType
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }
}
