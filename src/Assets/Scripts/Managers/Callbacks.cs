/*
 * Holds optional handler delegates for asynchronous loads: a shared error and progress pair, plus
 * a typed OnLoad for each kind of result (asset bundle, raw bytes, a list of game objects, one
 * game object). The internal raise methods do nothing when no handler is set, so callers may leave
 * any of them unassigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Managers
{
	public class Callbacks
	{
		public Action<string> OnError;
		public Action<float> OnProgress;

		internal void Error(string error)
		{
			if (OnError == null)
			{
				return;
			}
			OnError(error);
		}

		internal void Progress(float progress)
		{
			if (OnProgress == null)
			{
				return;
			}
			OnProgress(progress);
		}
	}
	
	public class BundleCallbacks : Callbacks
	{
		public Action<AssetBundle> OnLoad;
		
		internal void BundleLoaded(AssetBundle budle)
		{
			if (OnLoad == null)
			{
				return;
			}
			OnLoad(budle);
		}
	}
	
	public class DataCallbacks : Callbacks
	{
		public Action<byte[]> OnLoad;
		
		internal void DataLoaded(byte[] data)
		{
			if (OnLoad == null)
			{
				return;
			}
			OnLoad(data);
		}
	}

	public class GameObjectListCallbacks : Callbacks
	{
		public Action<IEnumerable<GameObject>> OnLoad;
		
		/// <summary>
		/// The enumerable is passed on as given, so a lazy query is evaluated by whoever enumerates
		/// it.
		/// </summary>
		internal void GameObjectListLoaded(IEnumerable<GameObject> gameObjects)
		{
			if (OnLoad == null)
			{
				return;
			}
			OnLoad(gameObjects);
		}
	}

	public class GameObjectCallbacks : Callbacks
	{
		public Action<GameObject> OnLoad;
		
		internal void GameObjectLoaded(GameObject gameObject)
		{
			if (OnLoad == null)
			{
				return;
			}
			OnLoad(gameObject);
		}
	}
}
