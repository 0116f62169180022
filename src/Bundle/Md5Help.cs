/*
 * Computes MD5 digests and returns them as hexadecimal text. Md5Sum hashes the UTF-8 bytes of a
 * string and gives lowercase hex, while Md5Buffer hashes a byte array and gives uppercase hex. The
 * two results for the same bytes therefore differ in letter case and only compare equal when case
 * is ignored.
 */
namespace Bundle
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// MD5 Hash类
    /// </summary>
    public class Md5Help
    {
        public static string Md5Sum(string strToEncrypt)
        {
            MD5 md5 = MD5.Create();

            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(strToEncrypt);

            byte[] hash = md5.ComputeHash(inputBytes);



            // Convert the byte array to hexadecimal string

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {

                sb.Append(hash[i].ToString("x2"));

            }

            return sb.ToString();

        }
        public static string Md5Buffer(byte[] data)
        {

            MD5 md5 = MD5.Create();



            byte[] hash = md5.ComputeHash(data);



            // Convert the byte array to hexadecimal string



            System.Text.StringBuilder sb = new System.Text.StringBuilder();



            for (int i = 0; i < hash.Length; i++)
            {

                // Each byte becomes two uppercase hex digits, so the 16-byte digest gives 32
                // characters.
                sb.Append(hash[i].ToString("X2"));

            }

            return sb.ToString();

        }
    }
}
