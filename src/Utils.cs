using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

/// <summary>
/// Game-wide helpers. World and level numbers are one-based for GetLevelName and zero-based for
/// the result of GetLevelByName, which is what the level progress arrays are indexed with.
/// </summary>
public static class Utils
{
    private const string RandomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    public static string GetLevelName(int world, int level)
    {
        return LocalConfig.Info.LevelNames[world - 1, level - 1];
    }

    public static string CurrentLevelName()
    {
        return GetLevelName(LocalConfig.WorldNo, LocalConfig.LevelNo);
    }

    public static bool GetLevelByName(string levelName, out int world, out int level)
    {
        for (world = 0; world < LocalConfig.Info.WorldCount; world++)
        {
            for (level = 0; level < LocalConfig.Info.LevelsPerWorld; level++)
            {
                if (LocalConfig.Info.LevelNames[world, level] == levelName)
                    return true;
            }
        }

        world = -1;
        level = -1;
        return false;
    }

    /// <summary>
    /// With showErrorPopup a missing connection is reported to the player with the info popup.
    /// </summary>
    public static bool HasInternet(bool showErrorPopup)
    {
        var hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
        if (!hasInternet && showErrorPopup)
        {
            ShowInfoPopop(LocaleManager.InternetError);
        }

        return hasInternet;
    }

    /// <summary>
    /// Opens the Info popup; its "Message" argument is the locale key of the text to show, as for
    /// Confirm.
    /// </summary>
    public static void ShowInfoPopop(string localeKey)
    {
        PopupManager.Open<Info>(new Dictionary<string, object>
        {
            { Info.MessageLocaleKeyArgument, localeKey }
        });
    }

    public static GameObject LoadPrefabObject(string path)
    {
        return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));
    }

    public static IEnumerator ExecInNextFrame(Action action)
    {
        yield return null;
        action();
    }

    public static IEnumerator WaitFrames(int frames)
    {
        for (var i = 0; i < frames; i++)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Reads bools stored as strings ("True" or "False").
    /// </summary>
    public static bool ParseBool(string value, out bool result)
    {
        return bool.TryParse(value, out result);
    }

    public static string RandomString(int length)
    {
        var chars = new char[length];
        for (var i = 0; i < length; i++)
        {
            chars[i] = RandomChars[UnityEngine.Random.Range(0, RandomChars.Length)];
        }

        return new string(chars);
    }

    /// <summary>
    /// The vector of a bookmark's current segment, from its back position to its forward one.
    /// </summary>
    public static Vector3 CalculatePath(Vector3 backPosition, Vector3 forwardPosition)
    {
        return forwardPosition - backPosition;
    }

    public static bool IsMovingForward(Vector3 path, Vector3 motionVec)
    {
        return Vector3.Dot(path, motionVec) > 0f;
    }

    /// <summary>
    /// Unit vector of a direction on the table plane: screen x runs along world x and screen y
    /// along world z. HORIZONTAL is along x, VERTICAL along z, DIAGONAL_RIGHT up and to the right,
    /// DIAGONAL_LEFT up and to the left; NEGATIVE reverses it. ZERO and UNKNOW give zero.
    /// </summary>
    public static Vector3 GetNormalizeDirection(MoveDirection direction, MoveOrientation orientation)
    {
        Vector3 result;
        switch (direction)
        {
            case MoveDirection.HORIZONTAL:
                result = new Vector3(1f, 0f, 0f);
                break;
            case MoveDirection.VERTICAL:
                result = new Vector3(0f, 0f, 1f);
                break;
            case MoveDirection.DIAGONAL_RIGHT:
                result = new Vector3(1f, 0f, 1f).normalized;
                break;
            case MoveDirection.DIAGONAL_LEFT:
                result = new Vector3(-1f, 0f, 1f).normalized;
                break;
            default:
                return Vector3.zero;
        }

        return orientation == MoveOrientation.NEGATIVE ? -result : result;
    }

    /// <summary>
    /// Sorts a touch delta into the nearest of the eight directions (45 degrees each) and gives
    /// its unit vector on the table plane, as GetNormalizeDirection does.
    /// </summary>
    public static void GetTouchDirections(Vector2 deltaPosition, out MoveDirection dir, out MoveOrientation orientation, out Vector3 normalizeDirection)
    {
        // 0 is right, 1 up-right, 2 up, 3 up-left, 4 left, and so on counter-clockwise.
        var angle = Mathf.Atan2(deltaPosition.y, deltaPosition.x) * Mathf.Rad2Deg;
        var sector = (Mathf.RoundToInt(angle / 45f) + 8) % 8;

        MoveDirection[] directions =
        {
            MoveDirection.HORIZONTAL, MoveDirection.DIAGONAL_RIGHT, MoveDirection.VERTICAL, MoveDirection.DIAGONAL_LEFT
        };
        dir = directions[sector % 4];
        orientation = sector < 4 ? MoveOrientation.POSITIVE : MoveOrientation.NEGATIVE;
        normalizeDirection = GetNormalizeDirection(dir, orientation);
    }
}
