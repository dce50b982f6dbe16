using System.IO;
using System.IO.Compression;

namespace JalvaRel.Data
{
    public static class CompressionUtils
    {
        /// <summary>
        /// The bytes of a raw deflate stream (archived rows of dat_signals).
        /// </summary>
        public static byte[] DecompressDeflateStream(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                    deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
