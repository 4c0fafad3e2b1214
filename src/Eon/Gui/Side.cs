namespace Eon.Gui
{
    /// <summary>
    /// The side or corner of the GUI camera's pixel rect that a GUI element is anchored to.
    /// </summary>
    public enum Side
    {
        None = 0,
        Center = 1,
        Left = 2,
        Right = 3,
        Top = 4,
        Bottom = 5,
        TopLeft = 6,
        TopRight = 7,
        BottomLeft = 8,
        BottomRight = 9
    }
}
