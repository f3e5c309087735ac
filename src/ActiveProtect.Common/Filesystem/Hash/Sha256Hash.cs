/*
 * Computes the SHA-256 digest of a whole file as 32 raw bytes.
 */
using System.IO;
using System.Security.Cryptography;

namespace ActiveProtect.Filesystem.Hash
{
    public class Sha256Hash
    {
        public static byte[] GetHashForFile(string filename)
        {
            using (var sha = SHA256.Create())
            {
                // FileShare.ReadWrite lets this open files another process still has open for
                // writing; the hash then reflects the contents at read time.
                using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return sha.ComputeHash(stream);
                }
            }
        }
    }
}
