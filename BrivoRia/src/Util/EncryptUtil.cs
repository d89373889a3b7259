/*
 * Hashes a string with MD5 over its UTF-8 bytes and returns the digest as lowercase hex text.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace BrivoRia.Util
{
    public class EncryptUtil
    {
        #region MD5

        /// <summary>
        /// A null input throws from Encoding.GetBytes before any hashing.
        /// </summary>
        public static string MD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var result = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var strResult = new StringBuilder();

                for (int i = 0; i < result.Length; i++)
                {
                    // "x2" writes each of the 16 digest bytes as two lowercase hex digits, giving
                    // 32 characters; byte 10 becomes "0a".
                    strResult.Append(result[i].ToString("x2"));
                }

                return strResult.ToString();
            }
        }

        #endregion
    }
}
