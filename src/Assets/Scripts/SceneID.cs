/// <summary>
/// Build indices of the scenes (SceneLoader loads them by number: 1 the loader, 3 a level).
/// </summary>
public enum SceneID
{
    Menu = 2
}
