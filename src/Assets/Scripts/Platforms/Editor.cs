/*
 * Exposes ImportAsset, which takes an asset path and does nothing with it.
 */
namespace Assets.Scripts.Platforms
{
    public static class Editor
    {
        public static void ImportAsset(string path)
        {
        }
    }
}
