/*
 * Computes the MD5 digest of a whole file as 16 raw bytes; File.OpenRead shares only reading, so a
 * file another process holds open for writing throws.
 */
using System.IO;
using System.Security.Cryptography;

namespace ActiveProtect.Filesystem.Hash
{
    public class Md5Hash
    {
        public static byte[] GetHashForFile(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }
    }
}
