/*
 * Three tiers in rising order, so LOW < MIDDLE < HIGH compares correctly.
 */
namespace Assets.Scripts.Platforms.Platforms
{
    public enum HardwareLevel
    {
        LOW,
        MIDDLE,
        HIGH
    }
}
