namespace Assets.Scripts.Common.Shop
{
    /// <summary>
    /// NaN = 0 is default(Product), the value for no product.
    /// </summary>
    public enum Product
    {
        NaN = 0,
        Hint1 = 1,
        Hint2 = 2,
        World2 = 3,
        World3 = 4,
        AllWorlds = 5,
        Vip = 6
    }
}
