// Stand-in for DamienG's Crc32 (DamienG.Security.Cryptography), written from the game's calls;
// the CRC-32 itself comes from the System.IO.Hashing package.
namespace DamienG.Security.Cryptography
{
    public class Crc32
    {
        public static uint Compute(byte[] buffer)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(buffer);
        }
    }
}
