// Stand-in for the maker's AbCommons library: hashes as text.
using System.Security.Cryptography;
using System.Text;

namespace AbCommons.Helper
{
    public static class HashHelper
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string CreateMd5HexString(string value)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
