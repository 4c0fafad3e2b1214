/// <summary>
/// Dialog, connection, leaderboard range, ad engine and WP8 purchase enums; MNDialogResult matches
/// IOSDialogResult and adds CLOSED = 5.
/// </summary>
public enum MNDialogResult
{
    YES = 0,
    NO = 1,
    RATED = 2,
    REMIND = 3,
    DECLINED = 4,
    CLOSED = 5
}

/// <summary>
/// Values run opposite to declaration order: FRIENDS = 0 is the default though GLOBAL is listed
/// first.
/// </summary>
public enum UM_CollectionType
{
    GLOBAL = 1,
    FRIENDS = 0
}

public enum UM_ConnectionState
{
    UNDEFINED = 0,
    CONNECTING = 1,
    CONNECTED = 2,
    DISCONNECTED = 3
}

public enum UM_IOSAdEngineOprions
{
    iAdAppNetwork = 0,
    GoogleMobileAd = 1
}

/// <summary>
/// Also reversed: TODAY = 0 is the default and ALL_TIME = 2 the largest.
/// </summary>
public enum UM_TimeSpan
{
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

public enum UM_WP8AdEngineOprions
{
    GoogleMobileAd = 0
}

public enum WP8DialogResult
{
    YES = 0,
    NO = 1,
    RATED = 2,
    REMIND = 3,
    DECLINED = 4
}

public enum WP8PurchaseCodes
{
    SUCCSES = 0,
    CANCELED = 1,
    ERROR = 2,
    PURCHASED = 3
}

public enum WP8PurchaseProductType
{
    Consumable = 0,
    Durable = 1
}
