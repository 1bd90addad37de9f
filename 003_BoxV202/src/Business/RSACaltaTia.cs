/*
 * Opens the service code a cloud platform hands out for a gateway: the code is base64 text of
 * RSA blocks made with the platform's private key, so it is read back with its public key (the
 * base64 X.509 key the page holds): each block is raised to the public exponent and its PKCS#1
 * padding removed; the blocks together are UTF-8 JSON.
 */
using System;
using System.IO;
using System.Numerics;
using System.Text;

namespace BoxV2_02.Business
{
    public static class RSACaltaTia
    {
        public static string RSADecrypt(string publicKey, string cipherText)
        {
            BigInteger modulus, exponent;
            int keyBytes;
            ReadPublicKey(Convert.FromBase64String(publicKey), out modulus, out exponent, out keyBytes);
            byte[] cipher = Convert.FromBase64String(cipherText.Trim());
            if (cipher.Length == 0 || cipher.Length % keyBytes != 0)
                throw new Exception(MLanguage.Switch("序列码格式错误", "The code has a wrong format"));
            using (MemoryStream plain = new MemoryStream())
            {
                for (int pos = 0; pos < cipher.Length; pos += keyBytes)
                {
                    byte[] block = new byte[keyBytes];
                    Array.Copy(cipher, pos, block, 0, keyBytes);
                    BigInteger c = FromBigEndian(block);
                    byte[] m = ToBigEndian(BigInteger.ModPow(c, exponent, modulus), keyBytes);
                    // 00 01 FF..FF 00 data (or 00 02 random 00 data)
                    if (m[0] != 0 || (m[1] != 1 && m[1] != 2))
                        throw new Exception(MLanguage.Switch("序列码校验失败", "The code does not match the key"));
                    int sep = Array.IndexOf(m, (byte)0, 2);
                    if (sep < 0) throw new Exception(MLanguage.Switch("序列码校验失败", "The code does not match the key"));
                    plain.Write(m, sep + 1, m.Length - sep - 1);
                }
                return Encoding.UTF8.GetString(plain.ToArray());
            }
        }

        private static BigInteger FromBigEndian(byte[] data)
        {
            byte[] le = new byte[data.Length + 1];
            for (int i = 0; i < data.Length; i++) le[i] = data[data.Length - 1 - i];
            return new BigInteger(le);
        }

        private static byte[] ToBigEndian(BigInteger value, int length)
        {
            byte[] le = value.ToByteArray();
            byte[] be = new byte[length];
            for (int i = 0; i < length && i < le.Length; i++) be[length - 1 - i] = le[i];
            return be;
        }

        /// <summary>
        /// Reads modulus and exponent out of a DER SubjectPublicKeyInfo (or a bare RSAPublicKey).
        /// </summary>
        private static void ReadPublicKey(byte[] der, out BigInteger modulus, out BigInteger exponent, out int keyBytes)
        {
            int pos = 0;
            ReadTag(der, ref pos, 0x30);
            int save = pos;
            if (der[pos] == 0x30)
            {
                // AlgorithmIdentifier, then the BIT STRING holding RSAPublicKey
                int len = ReadTag(der, ref pos, 0x30);
                pos += len;
                ReadTag(der, ref pos, 0x03);
                pos++;
                ReadTag(der, ref pos, 0x30);
            }
            else
            {
                pos = save;
            }
            int mlen = ReadTag(der, ref pos, 0x02);
            byte[] m = new byte[mlen];
            Array.Copy(der, pos, m, 0, mlen);
            pos += mlen;
            int elen = ReadTag(der, ref pos, 0x02);
            byte[] e = new byte[elen];
            Array.Copy(der, pos, e, 0, elen);
            modulus = FromBigEndian(m);
            exponent = FromBigEndian(e);
            int lead = 0;
            while (lead < m.Length && m[lead] == 0) lead++;
            keyBytes = m.Length - lead;
        }

        private static int ReadTag(byte[] der, ref int pos, byte tag)
        {
            if (der[pos] != tag) throw new Exception(MLanguage.Switch("公钥格式错误", "The public key has a wrong format"));
            pos++;
            int len = der[pos++];
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n; i++) len = (len << 8) | der[pos++];
            }
            return len;
        }
    }
}
