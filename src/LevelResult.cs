/*
 * Holds a level's state, score and skip flag; Initial returns the default value with every field
 * zeroed.
 */
using Assets.Scripts.Common.Config;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Platforms.Platforms;
using UnityEngine;

public struct LevelResult
{
    public LevelState levelState;
    public int score;
    public bool skip;

    public static LevelResult Initial
    {
        get { return new LevelResult(); }
    }
}
