/// <summary>
/// Top-level game, menu, scene and screen-position enums, each with explicit values starting at 0.
/// </summary>
public enum GameState
{
    Init = 0,
    Game = 1,
    Pause = 2,
    Skipped = 3,
    Completed = 4
}

public enum MenuAction
{
    OPEN_BOOK = 0,
    CLOSE_BOOK = 1,
    CHANGE_WORLD = 2,
    ZOOMING = 3,
    SHOW_POPUP = 4,
    SCROLLING = 5,
    AWARD = 6,
    NONE = 7
}

public enum MenuMode
{
    HIDDEN = 0,
    INITIAL = 1,
    GLOBAL = 2,
    DETAIL = 3
}

public enum SceneType
{
    INIT = 0,
    MENU = 1,
    LEVEL = 2
}

/// <summary>
/// A 3x3 grid read row by row: value = row * 3 + column, so LowerMiddle is 2 * 3 + 1 = 7.
/// </summary>
public enum ScreenPosition
{
    UpperLeft = 0,
    UpperMiddle = 1,
    UpperRight = 2,
    Left = 3,
    Middle = 4,
    Right = 5,
    LowerLeft = 6,
    LowerMiddle = 7,
    LowerRight = 8
}
