using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace TalvaTo.App.Crypt
{
    public static class Password
    {
        /// <summary>
        /// Calculate HashSHA512
        /// </summary>
        /// <param name="password">Password to be hashed</param>
        /// <returns>Hashed password</returns>
        public static string HashSHA512(string password)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] stringBuffer = encoding.GetBytes(password);

            SHA512Managed sha512 = new SHA512Managed();
            return Convert.ToBase64String(sha512.ComputeHash(stringBuffer));
        }

        /// <summary>
        /// Calculate HashSHA256
        /// </summary>
        /// <param name="password">Password to be hashed</param>
        /// <returns>Hashed password</returns>
        public static string HashSHA256(string password)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] stringBuffer = encoding.GetBytes(password);

            SHA256Managed sha256 = new SHA256Managed();
            return Convert.ToBase64String(sha256.ComputeHash(stringBuffer));
        }

        /// <summary>
        /// Calculate HashSHA384
        /// </summary>
        /// <param name="password">Password to be hashed</param>
        /// <returns>Hashed password</returns>
        public static string HashSHA384(string password)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] stringBuffer = encoding.GetBytes(password);

            SHA384Managed sha384 = new SHA384Managed();
            return Convert.ToBase64String(sha384.ComputeHash(stringBuffer));
        }

        /// <summary>
        /// Calculate HashSHA1
        /// </summary>
        /// <param name="password">Password to be hashed</param>
        /// <returns>Hashed password</returns>
        public static string HashSHA1(string password)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] stringBuffer = encoding.GetBytes(password);

            SHA1Managed sha1 = new SHA1Managed();
            return Convert.ToBase64String(sha1.ComputeHash(stringBuffer));
        }

        /// <summary>
        /// Calculate HashMD5
        /// </summary>
        /// <param name="password">Password to be hashed</param>
        /// <returns>Hashed password</returns>
        public static string HashMD5(string password)
        {
            using (var md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(password));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString(TalvaTo.Language.SetKey("e0c6b1f1")));
                }

                return sBuilder.ToString();
            }
        }
    }

}
