/*
 * Describes one downloadable bundle: its name, a CRC-32 of its bytes, a file name built from both,
 * and a download URL for a platform.
 */
using System;
using DamienG.Security.Cryptography;
using UnityEngine;

namespace Assets.Scripts.Managers
{
	[Serializable]
	public class RemoteBundleInfo
	{
		private RemoteBundleInfo()
		{ }
		
		public RemoteBundleInfo(string name, RuntimePlatform platform, byte[] data)
		{
			Name = name;
			Hash = RemoteBundleInfo.CalculateHash(data);
			// Example: name world2 with hash 1234 gives world2_1234.unity3d.
			FileName = string.Format("{0}_{1}.unity3d", Name, Hash);
			Url = string.Format("{0}/{1}/{2}", "https://bundles.example/resources", platform, FileName);
		}

		public string Name { get; set; }
		public string FileName { get; set; }
		public uint Hash { get; set; }
		public string Url { get; set; }

		public static uint CalculateHash(byte[] data)
		{
			return Crc32.Compute(data);
		}
	}
}
