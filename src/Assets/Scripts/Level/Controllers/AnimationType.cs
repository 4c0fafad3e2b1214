/*
 * Implicit values run from Default = 0 to MoveTopDoubleLevel = 4.
 */
namespace Assets.Scripts.Level.Controllers
{
    public enum AnimationType
    {
        Default,
        Move,
        InvolvedBottom,
        InvolvedAndBaseTogether,
        MoveTopDoubleLevel
    }
}
