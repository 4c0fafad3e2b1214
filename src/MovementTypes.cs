/*
 * Movement vocabulary: direction, orientation, move-state and player-state enums, a per-frame move
 * record, and player tuning constants; UnityEngine supplies the Vector3 in MovePerFrame.
 */
using UnityEngine;

public enum MoveDirection
{
    HORIZONTAL = 0,
    VERTICAL = 1,
    DIAGONAL_LEFT = 2,
    DIAGONAL_RIGHT = 3,
    /// <summary>
    /// UNKNOW and ZERO follow the four axis directions, at 4 and 5.
    /// </summary>
    UNKNOW = 4,
    ZERO = 5
}

public enum MoveOrientation
{
    POSITIVE = 0,
    NEGATIVE = 1,
    UNKNOW = 2
}

public struct MovePerFrame
{
    public float length;
    public bool forward;
    public Vector3 dir;
    public bool obstacle;
    public bool notBlock;
}

public enum MoveState
{
    NONE = 0,
    INITIAL = 1,
    MANUAL = 2,
    AUTO = 3,
    TRIMMER = 4,
    POSTTRIMMER = 5,
    MAGNET = 6,
    POSTMAGNET = 7,
    COMPLETION = 8
}

/// <summary>
/// Being const, these values are copied into each caller at compile time, so changing one needs
/// callers rebuilt; movingSens is 0f.
/// </summary>
public static class PlayerSetup
{
    public const float playerMovementSpeed = 900f;
    public const float timeToIdle = 1f;
    public const float animSpeedLimit = 8f;
    public const float movingSens = 0f;
}

public enum PlayerState
{
    IDLE = 0,
    WALK = 1,
    FLATTEN = 2,
    BLOCK = 3,
    FINISH = 4,
    NONE = 5
}

public enum PointProjState
{
    DEFAULT = 0,
    BEHIND = 1,
    MIDDLE = 2,
    AHEAD = 3
}
