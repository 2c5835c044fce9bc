using System.IO.Hashing;

namespace ResourceManager
{
    /// <summary>
    /// Checks downloaded bytes against the CRC-32 of their web info.
    /// </summary>
    public class MyCRCClass
    {
        public bool CheckCRC(byte[] bytes, uint crc)
        {
            return Crc32.HashToUInt32(bytes) == crc;
        }
    }
}
