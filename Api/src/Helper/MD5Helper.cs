/*
 * Hashes a string's UTF-8 bytes with MD5 into 32 hex characters, uppercase from ToMD5 and
 * lowercase from NewMd5; a null input hashes as the empty string.
 */
using System.Security.Cryptography;
using System.Text;

namespace Api.Helper
{
    /// <summary>
    /// MD5摘要，按UTF-8字节计算
    /// </summary>
    public static class MD5Helper
    {
        /// <summary>
        /// 大写十六进制（与微信支付的签名比较）
        /// </summary>
        public static string ToMD5(string str)
        {
            return Hash(str).ToUpper();
        }

        /// <summary>
        /// 小写十六进制
        /// </summary>
        public static string NewMd5(string str)
        {
            return Hash(str);
        }

        private static string Hash(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                {
                    // x2 gives two lowercase digits per byte, padded with a zero, so 16 bytes
                    // always yield 32 characters, the length OperService treats as a stored hash.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
