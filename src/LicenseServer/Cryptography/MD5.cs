/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns 32 lowercase hex characters.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


namespace LicenseServer.Cryptography
{
    public class MD5
    {
        public static String MD5Encode(String str)
        {
            var md5 = System.Security.Cryptography.MD5.Create();

            var  hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
       
            var sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" pads each byte to two digits, so 0x0A becomes "0a".
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
