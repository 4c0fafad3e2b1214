/// <summary>
/// Google Play games, analytics, gender and purchase enums, all with explicit values.
/// </summary>
public enum GP_InvitationType
{
    INVITATION_TYPE_REAL_TIME = 0,
    INVITATION_TYPE_TURN_BASED = 1
}

public enum GP_QuestSortOrder
{
    SORT_ORDER_RECENTLY_UPDATED_FIRST = 0,
    SORT_ORDER_ENDING_SOON_FIRST = 1
}

/// <summary>
/// Quest states start at 1, so default(GP_QuestState), 0, names no state.
/// </summary>
public enum GP_QuestState
{
    STATE_UPCOMING = 1,
    STATE_OPEN = 2,
    STATE_ACCEPTED = 3,
    STATE_COMPLETED = 4,
    STATE_EXPIRED = 5,
    STATE_FAILED = 6
}

/// <summary>
/// Holds the same values, 0 and 1, as GP_RTM_PackageType under different member names; moving
/// between the two needs a cast.
/// </summary>
public enum GP_RTM_MessageType
{
    Reliable = 0,
    Unreliable = 1
}

public enum GP_RTM_PackageType
{
    RELIABLE = 0,
    UNRELIABLE = 1
}

public enum GP_RTM_ParticipantStatus
{
    STATUS_NOT_INVITED_YET = 0,
    STATUS_INVITED = 1,
    STATUS_JOINED = 2,
    STATUS_DECLINED = 3,
    STATUS_LEFT = 4,
    STATUS_FINISHED = 5,
    STATUS_UNRESPONSIVE = 6
}

public enum GP_RTM_RoomStatus
{
    /// <summary>
    /// ROOM_VARIANT_DEFAULT is -1, so the zero default is ROOM_STATUS_INVITING, not
    /// ROOM_VARIANT_DEFAULT.
    /// </summary>
    ROOM_VARIANT_DEFAULT = -1,
    ROOM_STATUS_INVITING = 0,
    ROOM_STATUS_AUTO_MATCHING = 1,
    ROOM_STATUS_CONNECTING = 2,
    ROOM_STATUS_ACTIVE = 3
}

public enum GP_TBM_MatchStatus
{
    MATCH_STATUS_AUTO_MATCHING = 0,
    MATCH_STATUS_ACTIVE = 1,
    MATCH_STATUS_COMPLETE = 2,
    MATCH_STATUS_EXPIRED = 3,
    MATCH_STATUS_CANCELED = 4
}

public enum GP_TBM_MatchTurnStatus
{
    MATCH_TURN_STATUS_INVITED = 0,
    MATCH_TURN_STATUS_MY_TURN = 1,
    MATCH_TURN_STATUS_THEIR_TURN = 2,
    MATCH_TURN_STATUS_COMPLETE = 3
}

public enum GP_TBM_MatchesSortOrder
{
    SORT_ORDER_MOST_RECENT_FIRST = 0,
    SORT_ORDER_SOCIAL_AGGREGATION = 1
}

public enum GoogleAnalyticsHitType
{
    PAGEVIEW = 0,
    APPVIEW = 1,
    EVENT = 2,
    TRANSACTION = 3,
    ITEM = 4,
    SOCIAL = 5,
    EXCEPTION = 6,
    TIMING = 7
}

/// <summary>
/// Unknown = 0 is the default.
/// </summary>
public enum GoogleGender
{
    Unknown = 0,
    Male = 1,
    Female = 2
}

/// <summary>
/// PURCHASED is 0, so an unset GooglePurchaseState reads as PURCHASED.
/// </summary>
public enum GooglePurchaseState
{
    PURCHASED = 0,
    CANCELED = 1,
    REFUNDED = 2
}
