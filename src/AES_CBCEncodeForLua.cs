/*
 * Encrypts text to Base64 and decrypts it back with AES-128 in CBC mode with PKCS7 padding. One
 * key and IV are set in the constructor and shared by every call. Encode writes the string through
 * a StreamWriter into a CryptoStream over a MemoryStream. Decode turns Base64 into bytes and hands
 * them to Decript, which reads the plaintext back through the matching stream chain.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Lua代码的AES-CBC加解密
/// </summary>
public class AES_CBCEncodeForLua
{
    public const string mKey = "YOUR_AES_KEY_16B";
    private ICryptoTransform encryptor;
    private RijndaelManaged rijndael = new RijndaelManaged();

    public AES_CBCEncodeForLua()
    {
        rijndael.BlockSize = 128;
        rijndael.KeySize = 128;
        rijndael.FeedbackSize = 128;
        rijndael.Padding = PaddingMode.PKCS7;
        rijndael.Mode = CipherMode.CBC;
        // The key is the ASCII bytes of mKey, so with KeySize 128 it has to be exactly 16 ASCII
        // characters. The IV on the next line is also 16 bytes, one block.
        rijndael.Key = Encoding.ASCII.GetBytes(mKey);
        rijndael.IV = Encoding.ASCII.GetBytes("1234567890123456");
    }

    /// <summary>
    /// 加密字符串，返回Base64
    /// </summary>
    public string Encode(string str)
    {
        // A fresh encryptor is made on each call from the shared key and IV; the field only keeps
        // the most recent one.
        encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
        byte[] encrypted;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                using (StreamWriter writer = new StreamWriter(cryptoStream))
                {
                    writer.Write(str);
                }
                // The array is taken after the writer's using block ends, because disposing the
                // writer closes the CryptoStream, which writes the final padded block. For
                // example, "hello" is 5 UTF-8 bytes, which are padded to 16 and become 24 Base64
                // characters.
                encrypted = memoryStream.ToArray();
            }
        }
        return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// 解密Base64字符串
    /// </summary>
    public string Decode(string str)
    {
        // Invalid Base64 makes FromBase64String throw here, before Decript's try block, so that
        // error reaches the caller.
        return Decript(Convert.FromBase64String(str));
    }

    public string Decript(byte[] bytes)
    {
        string result = "";
        try
        {
            ICryptoTransform decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(cryptoStream))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // A wrong key, corrupted data or bad padding lands here. The error is logged and the
            // empty string is returned, so callers cannot tell a failure from empty plaintext.
            Debug.LogError("解析字符串错误" + e.ToString());
        }
        return result;
    }
}
