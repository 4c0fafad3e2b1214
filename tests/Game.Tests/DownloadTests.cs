using System.IO;
using System.Text;
using Assets.Scripts.Managers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What a world's download rests on: the bundle's info made from its bytes, and the cache that
    /// the download's OnLoad hands the bytes to (ResourceManager.DownloadWorld → BundleCache.Set).
    /// </summary>
    public class DownloadTests : WorldTest
    {
        // "123456789" is CRC-32's check string; its CRC is 0xCBF43926.
        private static readonly byte[] Bytes = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Set_WritesTheBundleUnderTheDataFolder_ContainFindsIt()
        {
            var info = new RemoteBundleInfo("world2", default(RuntimePlatform), Bytes);

            Assert.Equal(0xCBF43926u, info.Hash);
            Assert.Equal("world2_" + 0xCBF43926u + ".unity3d", info.FileName);

            Assert.NotNull(BundleCache.Set(info, Bytes));

            Assert.Equal(Bytes, File.ReadAllBytes(Path.Combine(DataDir, info.FileName)));
            Assert.True(BundleCache.Contain(info));
        }

        [Fact]
        public void Set_RefusesBytesWhoseCrcDiffers()
        {
            var info = new RemoteBundleInfo("world3", default(RuntimePlatform), Bytes);

            Assert.Null(BundleCache.Set(info, Encoding.ASCII.GetBytes("123456780")));

            Assert.False(File.Exists(Path.Combine(DataDir, info.FileName)));
            Assert.False(BundleCache.Contain(info));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Get_LoadsTheFileOnDiskOnlyWhenItsCrcMatches(bool changed)
        {
            var info = new RemoteBundleInfo("world2", default(RuntimePlatform), Bytes);
            var onDisk = changed ? Encoding.ASCII.GetBytes("123456780") : Bytes;
            File.WriteAllBytes(Path.Combine(DataDir, info.FileName), onDisk);

            Assert.Equal(!changed, BundleCache.Get(info) != null);
        }
    }
}
