using System;

namespace BasePublicLib.Format
{
    /// <summary>
    /// 字节数组加解密（配置文件 .dcfg 编码：末尾追加随机密钥字节，c = ~p ^ k）
    /// </summary>
    public class ByteFormat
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
