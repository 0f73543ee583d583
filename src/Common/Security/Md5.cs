/*
 * Turns text into its MD5 digest as 32 lowercase hex characters; SecurityTests expects stored user
 * passwords to equal this form.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ralsalin.Common.Security
{
    /// <summary>
    /// MD5 加密
    /// </summary>
    public static class Md5
    {
        /// <summary>
        /// 返回文本(UTF-8)的 MD5 摘要,32 位小写十六进制。
        /// </summary>
        public static string Encrypt(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    // The x2 format pads each of the 16 hash bytes to two digits, so byte 5
                    // becomes "05".
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
