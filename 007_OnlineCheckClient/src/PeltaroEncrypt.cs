using System;

namespace OnlineCheckClient
{
    public class PeltaroEncrypt
    {
        public static byte[] EncryptBytes(byte[] sourcebyt)
        {
            byte[] retbyt = new byte[sourcebyt.Length + 1];
            byte rulebyt = (byte)new Random().Next(0, 255);

            retbyt[sourcebyt.Length] = rulebyt;

            for (int i = 0; i < sourcebyt.Length; i++)
            {
                retbyt[i] = (byte)(~(sourcebyt[i]) ^ rulebyt);
            }
            return retbyt;
        }

        public static byte[] DecryptBytes(byte[] sourcebyt, int decptlen)
        {
            byte[] retbyt = new byte[decptlen - 1];
            byte rulebyt = sourcebyt[decptlen - 1];

            for (int i = 0; i < decptlen - 1; i++)
            {
                retbyt[i] = (byte)~(sourcebyt[i] ^ rulebyt);
            }

            return retbyt;
        }


    }
}
