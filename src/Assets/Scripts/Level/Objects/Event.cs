/*
 * Event kinds that IChangeState.ChangeStateEvent passes with a string-keyed dictionary, grouped by
 * source: items, player, segments, bookmarks, then one kind each for other objects.
 */
namespace Assets.Scripts.Level.Objects
{
    //Local events
    public enum Event
    {
        ItemStartMove = 0,
        ItemEndMove = 1,
        ItemMovedToStart = 2,
        ItemMovedToEnd = 3,
        /// <summary>
        /// Unnumbered: ItemMoved = 4, ItemChangeDir = 5, ItemTap = 6, so PlayerStartMove = 7
        /// follows without a gap; adding a member here would make ItemTap 7 and clash.
        /// </summary>
        ItemMoved,
        ItemChangeDir,
        ItemTap,

        PlayerStartMove = 7,
        PlayerEndMove = 8,
        PlayerDelta = 9,
        
        SegmentMoved = 10,
        SegmentUpdated = 11,
        SegmentEndAnim = 12,

        BookmarkStartMove = 13,
        BookmarkEndMove = 14,
        BookmarkWillMoveToState = 15,
        
        HeightControllerSetStartHeight = 16,
        
        StickyPointTurnPlayer = 17,

        Teleport = 18,

        InkChangeLayer = 19,
        
        CnConnect = 20,
        
        AcChangeState = 21
    }
}
