namespace Assets.Scripts.Common.Shop
{
    /// <summary>
    /// Values start at 1, so default(Product) matches no member.
    /// </summary>
    public enum Product
    {
        Hint1 = 1,
        Hint2 = 2,
        World2 = 3,
        World3 = 4,
        AllWorlds = 5,
        Vip = 6
    }
}
