/*
 * Splits one received reply packet into an XML part and a binary part. The whole packet is decoded
 * as UTF-8, stripped of trailing zero characters and loaded as XML. The bytes after the first zero
 * byte are kept as the data section.
 */
using System.Xml;
using System.Text;

namespace FileCloudClient
{
    /// <summary>
    /// 用于解析文件模块与客户端的通信数据
    /// </summary>
    class DFMFrame
    {
        #region 内部成员

        /// <summary>
        /// 用于存储接收到的数据块
        /// </summary>
        internal byte[] DataSection;

        /// <summary>
        /// 用于存储接收到的元数据
        /// </summary>
        internal XmlDocument XmlSection = new XmlDocument();
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数，用于解析通讯协议的数据
        /// </summary>
        /// <param name="_recvPkt">待解析的字节数据流</param>
        internal DFMFrame(byte[] _recvPkt)
        {
            // 解析包的内容
            string XmlData = System.Text.Encoding.UTF8.GetString(_recvPkt).TrimEnd((char)0);
            XmlSection.LoadXml(XmlData);

            // Holds the index just after the first zero byte. It stays 0 when the packet has no
            // zero byte, and the whole packet is then copied into DataSection.
            int FCMPos = 0;
            for (int i = 0; i < _recvPkt.Length; i++)
            {
                if (_recvPkt[i] == 0)
                {
                    FCMPos = i + 1;
                    break;
                }
            }

            // A zero in the last position makes FCMPos equal the length, so DataSection stays
            // null. For example, 10 bytes with the zero at index 6 give a 3-byte section.
            if (FCMPos < _recvPkt.Length)
            {
                DataSection = new byte[_recvPkt.Length - FCMPos];
                System.Array.Copy(
                    _recvPkt,         //  源数组
                    FCMPos,           //  源数组中的起始索引 
                    DataSection,      //  目标数组
                    0,                //  目标数组的起始索引
                    DataSection.Length //  要复制的数组元素的数量。
                );
            }
        }
        #endregion
    }
}
