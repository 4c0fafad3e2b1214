/*
 * Payment currencies numbered from 1, so default(Currency), 0, names neither.
 */
namespace Assets.Scripts.Common.Shop
{
    public enum Currency
    {
        Gems = 1,
        Money = 2
    }
}
