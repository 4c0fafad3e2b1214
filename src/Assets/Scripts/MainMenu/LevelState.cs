/*
 * Closed = 0 is the default, then Opened, Skip, Completed.
 */
namespace Assets.Scripts.MainMenu
{
    public enum LevelState
    {
        Closed, 
        Opened, 
        Skip, 
        Completed
    }
}
