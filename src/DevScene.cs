/*
 * Boots the game straight into a chosen level, for starting play from this scene. Awake sets a
 * static flag, initialises the platform and the Balance and GameProgress singletons, and copies
 * the inspector's WORLD and LEVEL into LocalConfig. It then passes both values, each reduced by
 * one, to SetCurrentLevel and loads the level scene.
 */
using UnityEngine;

public class DevScene : MonoBehaviour
{
    public int WORLD = 0;
    public int LEVEL = 0;

    public static bool itsMe;

    private void Awake()
    {
        itsMe = true;

        Assets.Scripts.Platforms.Platforms.Platform.Init();
        Assets.Scripts.Common.Etc.NonScriptableSingleton<Balance>.instance.Setup();
        Assets.Scripts.Common.Etc.NonScriptableSingleton<GameProgress>.instance.Setup();

        Assets.Scripts.Common.Config.LocalConfig.WorldNo = WORLD;
        Assets.Scripts.Common.Config.LocalConfig.LevelNo = LEVEL;
        // The returned name is not used here.
        Utils.CurrentLevelName();
        // For example, WORLD 2 and LEVEL 3 become SetCurrentLevel(1, 2).
        Assets.Scripts.Common.Etc.NonScriptableSingleton<GameProgress>.instance.SetCurrentLevel(Assets.Scripts.Common.Config.LocalConfig.WorldNo - 1, Assets.Scripts.Common.Config.LocalConfig.LevelNo - 1);

        SceneLoader.LoadScene(SceneType.LEVEL);
    }
}
