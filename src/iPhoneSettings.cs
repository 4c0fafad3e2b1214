/// <summary>
/// Static device settings: every text field is fixed to PC and screenCanDarken starts true.
/// </summary>
public static class iPhoneSettings
{
    public static bool screenCanDarken = true;

    public static string uniqueIdentifier = "PC";
    public static string name = "PC";
    public static string model = "PC";
    public static string systemName = "PC";
    public static string systemVersion = "PC";
}
