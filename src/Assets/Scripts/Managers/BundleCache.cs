/*
 * Keeps loaded asset bundles keyed by their remote description, backed by files in the app's
 * persistent data folder. Init reads the bundle list and tries to load each entry from disk. Get
 * returns a cached bundle or builds one from a stored file whose CRC matches, and Set checks,
 * writes and caches freshly downloaded bytes. Entries whose file is missing stay in the table with
 * a null bundle, so GetWorldRemoteBundleInfo can still find them by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Managers
{
	public static class BundleCache
	{
		private static readonly Dictionary<RemoteBundleInfo, AssetBundle> Bundles = new Dictionary<RemoteBundleInfo, AssetBundle>(); 
		
		public static void Init() 
		{
			var remoteBundlesInfo = ResourceManager.LoadRemoteBundlesInfo();
			foreach (var remoteBundleInfo in remoteBundlesInfo ?? Enumerable.Empty<RemoteBundleInfo>())
			{
				// The entry is not present yet, so Get reads from disk, and a null result is
				// stored as well.
				Bundles[remoteBundleInfo] = BundleCache.Get(remoteBundleInfo);
			}
		}

		public static bool Contain(RemoteBundleInfo remoteBundleInfo)
		{
			return Bundles.Keys.Contains(remoteBundleInfo) && Bundles[remoteBundleInfo] != null;
		}

		public static AssetBundle Get(RemoteBundleInfo remoteBundleInfo)
		{
			if (BundleCache.Contain(remoteBundleInfo))
			{
				return Bundles[remoteBundleInfo];
			}
			
			var data = GetData(remoteBundleInfo);
			if (data == null)
			{
				return null;
			}
			
			// A bundle built on this path is returned without being stored in the table.
			return AssetBundle.CreateFromMemoryImmediate(data);
		}

		public static AssetBundle Set(RemoteBundleInfo remoteBundleInfo, byte[] data)
		{
			// Bytes whose CRC differs from the expected hash are refused, as GetData refuses such a file.
			if (data == null || RemoteBundleInfo.CalculateHash(data) != remoteBundleInfo.Hash)
			{
				return null;
			}
			
			var path = GetPath(remoteBundleInfo.FileName);
			File.WriteAllBytes(path, data);
			return Bundles[remoteBundleInfo] = AssetBundle.CreateFromMemoryImmediate(data);
		}

		public static RemoteBundleInfo GetWorldRemoteBundleInfo(int worldNo)
		{
			var bundleName = string.Format("world{0}", worldNo);
			// Example: world 3 looks for the name world3. When no entry matches, the default pair
			// is returned and its key is null.
			var key = Bundles.FirstOrDefault (info => info.Key.Name == bundleName);
		    return key.Key;
		}

		private static string GetPath(string fileName)
		{
			return Path.Combine(Application.persistentDataPath, fileName);
		}

		private static byte[] GetData(RemoteBundleInfo remoteBundleInfo)
		{
			var path = GetPath(remoteBundleInfo.FileName);
			if (!File.Exists(path))
			{
				return null;
			}
			
			var data = File.ReadAllBytes(path);
			var hash = RemoteBundleInfo.CalculateHash(data);
			return hash == remoteBundleInfo.Hash ? data : null;
		}
	}
}
