/*
 * The static LoadScene records the target type and loads build index 1. A SceneLoader's Awake
 * there clears the screen, raises OnSceneChangesEvent and shows localized loading text. It then
 * starts a coroutine that unloads unused assets before loading build index 2 for MENU or 3 for
 * LEVEL.
 */
using System;
using System.Collections;
using Assets.Scripts.Common.Analytics;
using Assets.Scripts.Common.Etc;
using Eon;
using UnityEngine;

public class SceneLoader : MonoBehaviour
{
	public TextMesh LoadingText;
	AsyncOperation _cleanOp;


	/// <summary>
	/// Static so the choice survives the level load between LoadScene and LoadTargetScene.
	/// </summary>
	static SceneType _sceneType = SceneType.MENU;

	public static SceneType sceneType { get { return _sceneType; } }
	public static event Action OnSceneChangesEvent;



	void Awake()
	{
		Singleton<GlobalTimeLogger>.instance.StartEvent("SceneLoader.Awake();");

		GL.Clear(true, true, Color.black, float.PositiveInfinity);

		if (OnSceneChangesEvent != null)
			OnSceneChangesEvent();


		LoadingText.text = LocaleManager.GetText("loader_loading");
		StartCoroutine(LoadScene());

		Singleton<GlobalTimeLogger>.instance.EndEvent("SceneLoader.Awake();");
	}

	

	IEnumerator LoadScene()
	{
		Singleton<GlobalTimeLogger>.instance.StartEvent("SceneLoader.LoadScene();//clean resources");
		_cleanOp = Resources.UnloadUnusedAssets();
		// Polls once per frame; the target level loads only after UnloadUnusedAssets has
		// completed.
		while (!_cleanOp.isDone) 
		{
			yield return null;
		}

		Singleton<GlobalTimeLogger>.instance.EndEvent("SceneLoader.LoadScene();//clean resources");
		LoadTargetScene();
	}

	public static void LoadScene(SceneType sceneType)
	{
		_sceneType = sceneType;
		Application.LoadLevel(1);
	}

	void LoadTargetScene()
	{
		switch (sceneType)
		{
			case SceneType.MENU:
				Application.LoadLevel(2);
				break;
			case SceneType.LEVEL:
				Application.LoadLevel(3);
				break;
			// Any other scene type goes to the same level as MENU.
			default:
				Application.LoadLevel(2);
				break;
		}
	}

	void OnLevelWasLoaded(int level)
	{
	}
}
