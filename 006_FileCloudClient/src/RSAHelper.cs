/*
 * Encrypts short strings with the server's RSA public key and returns the ciphertext as uppercase
 * hex. FCMRegister places this text into each request's SF element.
 */
using System;
using System.Security.Cryptography;

namespace FileCloudClient
{
    /// <summary>
    /// RSA加密类,专用于客户端
    /// </summary>
    class RSAHelper
    {
        /// <summary>
        /// 公钥，只用于加密
        /// </summary>
        internal string publicKey;

        /// <summary>
        /// 构造RSAHelper类，初始化公钥对
        /// </summary>
        /// <param name="_publicKey">XML的字符串格式_公钥</param>
        internal RSAHelper(string _publicKey) 
        {
            publicKey = _publicKey;
        }

        /// <summary>
        /// RSA公钥加密，返回16进制字符串
        /// </summary>
        /// <param name="_plainString"></param>
        /// <returns></returns>
        internal string Encrypt (string _plainString) 
        {
            byte[] cipherbytes;
            using (var rsa = new RSACryptoServiceProvider())
            {
                // publicKey must be in the XML key form that FromXmlString reads.
                rsa.FromXmlString(publicKey);
                // Passing false selects PKCS#1 v1.5 padding. The UTF-8 plaintext may be at most
                // the key size in bytes minus 11, for example 117 bytes with a 1024-bit key;
                // anything longer makes Encrypt throw.
                cipherbytes = rsa.Encrypt(System.Text.Encoding.UTF8.GetBytes(_plainString), false);
            }
            return ToHexString(cipherbytes);
        }

        /// <summary>
        /// 二进制字节流转16进制字符串
        /// </summary>
        /// <param name="bytes">二进制字节流</param>
        /// <returns>返回的16进制字符串</returns>
        private String ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                System.Text.StringBuilder strB = new System.Text.StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    // X2 writes each byte as two uppercase hex digits, so 128 bytes of ciphertext
                    // become 256 characters.
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }
    }
}
