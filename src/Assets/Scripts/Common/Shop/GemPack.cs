/*
 * Gem packs numbered 1 to 7; the zero default matches no pack.
 */
namespace Assets.Scripts.Common.Shop
{
    public enum GemPack
    {
        Puzzle = 1,
        Small = 2,
        Medium = 3,
        Large = 4,
        Vip = 5,
        Rewarded = 6,
        RewardedAlternate = 7
    }
}
