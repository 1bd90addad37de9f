/*
 * Provides static input checks that throw an Exception carrying an Error[code] message, plus
 * RecvPkt, which reads one length-prefixed reply from a socket. The checks either throw or finish
 * normally, and those declared bool only ever return true. FCMRegister uses RecvPkt for every
 * request, and DFMFrame parses the array it returns.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace FileCloudClient
{
    /// <summary>
    /// 帮助方法类，用于检验字段，数据接收，数据格式化。
    /// </summary>
    class Helper
    {
        #region 基本数据验证方法
        /// <summary>
        /// 检验用户名是否符规范， 只允许包含大小写字母、数位、汉字，小于40字节，首字符不能是数字
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static bool NameChecked(string strchk)
        {
            try
            {
                if (strchk.Length < 1)
                    throw new Exception("Error[0204]:用户名不能为空");
                // The length is counted in UTF-8 bytes, where each character in the accepted CJK
                // range takes 3 bytes. So 13 such characters (39 bytes) pass, 14 (42 bytes) fail,
                // and 39 ASCII letters pass.
                int CkLen = System.Text.Encoding.UTF8.GetByteCount(strchk);    //用户名字节长度检查
                if (CkLen >= 40)
                    throw new Exception("Error[0203]:用户名长度不能大于40个字节");
                char[] charArr = strchk.ToCharArray();
                int asc = charArr[0];
                // Codes 48-57 are the characters '0' to '9'.
                if ((48 <= asc) && (asc <= 57))                      //用户名首字符检查
                    throw new Exception("Error[0201]:用户名首字符不能是数字");
                foreach (char CkChr in charArr)                             //字符规范性验证
                {
                    int chrValue = (int)CkChr;
                    // A character is rejected only if it lies outside all four ranges: digits
                    // 0x30-0x39, A-Z 0x41-0x5A, a-z 0x61-0x7A and CJK 0x4E00-0x9FA5.
                    if (((0x30 > chrValue) || (chrValue > 0x39)) &&
                        ((0x41 > chrValue) || (chrValue > 0x5A)) &&
                        ((0x61 > chrValue) || (chrValue > 0x7A)) &&
                        ((0x4E00 > chrValue) || (chrValue > 0x9FA5)))
                    {
                        throw new Exception("Error[0202]:用户名只允许为字母、数字、汉字");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// 检验用户登陆账户是否符规范， 含@时直接通过，否则只允许包含大小写字母、数位、汉字，小于40字节
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static bool LogonNameChecked(string strchk)
        {
            if (strchk.Length < 1)
                throw new Exception("Error[0204]:用户名不能为空");
            // Any text containing @ passes at once, skipping the length and character checks.
            if (strchk.Contains("@"))
                return true;

            int CkLen = System.Text.Encoding.UTF8.GetByteCount(strchk);    //用户名字节长度检查
            if (CkLen >= 40)
                throw new Exception("Error[0203]:用户名长度不能大于40个字节");
            // This uses the same character set as NameChecked, but a leading digit is allowed
            // here.
            if (StringCheck.IsChineseName02(strchk) == false)
                throw new Exception("Error[0202]:用户名只允许为字母、数字、汉字");

            return true;
        }

        /// <summary>
        /// 检验手机或电话号码 5-30字符
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static bool TelPhoneChecked(string strchk)
        {
            if (strchk.Length < 5)
                throw new Exception("Error[0207]:手机号码长度过短");
            if (strchk.Length > 30)
                throw new Exception("Error[0206]:手机号码长度过长");
            // IsNumber passes only ASCII digits, so a plus sign, hyphen or space is rejected.
            if (StringCheck.IsNumber(strchk) == false)
                throw new Exception("Error[0205]:手机号码只允许为数字");
            return true;
        }
        
        /// <summary>
        /// 检验密码 3-16字符
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static void PwdCheckde(string strchk)
        {
            if (strchk.Length < 3)
                throw new Exception("Error[0210]:密码长度不能小于3位");
            if (strchk.Length > 16)
                throw new Exception("Error[0209]:密码长度不能大于16位");
            // The pattern matches any character that is not an ASCII letter or digit, so a single
            // match makes the password invalid.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");
            if (r.IsMatch(strchk))
                throw new Exception("Error[0208]:用户密码只允许为大小写字母、数字");
        }

        /// <summary>
        /// 检验身份标识是否正确 3-8字符
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static void TokenCheckde(string strchk)
        {
            // Both the length failure and the character failure give the same 0211 message.
            if (strchk.Length < 3 || strchk.Length > 8)
                throw new Exception("Error[0211]:服务器令牌不符合规范");
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");
            if (r.IsMatch(strchk))
                throw new Exception("Error[0211]:服务器令牌不符合规范");
        }

        /// <summary>
        /// 检验验证码是否正确 4-8字符
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static void VCodeCheckde(string strchk)
        {
            if (strchk.Length < 4 || strchk.Length > 8)
                throw new Exception("Error[0213]:验证码长度不符合规范");
            // Only ASCII digits 0-9 are allowed, so "12a4" fails even though its length is in
            // range.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^0-9]");
            if (r.IsMatch(strchk))
                throw new Exception("Error[0212]:验证码只允许为数字");
        }
        
        /// <summary>
        /// 检测文件名称是否正确，去除\/:*?"<>|，1-200字符
        /// </summary>
        /// <param name="strchk"></param>
        /// <returns></returns>
        internal static void FileNameCheckde(string strchk)
        {
            if (strchk.Length < 1 || strchk.Length > 200)
                throw new Exception("Error[0215]:文件名称长度不符合规范");
            // Each of the nine characters \ / : * ? " < > | is rejected anywhere in the name.
            if (strchk.Contains("\\") || strchk.Contains("/") || strchk.Contains(":") ||
                strchk.Contains("*") || strchk.Contains("?") || strchk.Contains("\"") ||
                strchk.Contains("<") || strchk.Contains(">") || strchk.Contains("|"))
                throw new Exception("Error[0214]:文件名称包含非法字符");
        }

        /// <summary>
        /// 检查文件大小，不允许超过20M
        /// </summary>
        /// <param name="bytechk"></param>
        internal static void FileByteCheckde(Byte[] bytechk)
        {
            if (bytechk == null)
                throw new Exception("Error[0217]:文件不允许为空"); 
            // The limit is 20 × 1024 × 1024 = 20,971,520 bytes, so an array of exactly that size
            // passes.
            if (bytechk.Length > 1024 * 1024 * 20)
                throw new Exception("Error[0216]:单个文件不允许超过20M");
        }
        #endregion

        #region 通讯数据处理方法
        /// <summary>
        /// 接收数据包方法
        /// </summary>
        /// <param name="_clientSock"></param>
        /// <returns></returns>
        internal static Byte[] RecvPkt(Socket _clientSock)
        {
            // The reply framing is 4 header bytes giving the body length, followed by the body.
            byte[] byteHeadData = new byte[4];
            Int32 byteRecvLen = 0;
            //读取头
            while (byteRecvLen < 4)
            {
                // Receive may return fewer bytes than requested, so the loop keeps reading into
                // the rest of the header until all 4 bytes are in.
                Int32 nLength = _clientSock.Receive(byteHeadData, byteRecvLen, 4 - byteRecvLen, SocketFlags.None);
                byteRecvLen += nLength;
                // Receive returns 0 when the peer has closed the connection; without this check
                // the loop would never end.
                if(nLength<=0)
                    throw new Exception("Error[0218]:远程主机积极拒绝");
            }

            // The header is read big-endian, so bytes 00 00 01 2C give 300.
            int nLen = ((int)byteHeadData[0] << 24) 
                + ((int)byteHeadData[1] << 16) 
                + ((int)byteHeadData[2] << 8) 
                + ((int)byteHeadData[3]);

            // A first header byte of 0x80 or more shifts into the sign bit and makes nLen
            // negative.
            if (nLen < 0)
                throw new Exception("Error[0220]:服务器响应的格式非法");

            // The buffer starts at no more than 65536 bytes and grows only as data arrives, capped
            // at nLen. For nLen 200000 it grows from 65536 to 131072 to 200000.
            byte[] RecvData = new byte[Math.Min(nLen, 65536)];
            byteRecvLen = 0;
            //读取包内容，缓冲区随实际收到的数据增长
            while (byteRecvLen < nLen)
            {
                // The buffer grows only when it is full, doubling each time without going past
                // nLen.
                if (byteRecvLen == RecvData.Length)
                    Array.Resize(ref RecvData, (int)Math.Min((long)nLen, (long)RecvData.Length * 2));
                // Each read asks only for the free space left, so the total never exceeds the
                // buffer, and the loop ends with a buffer of exactly nLen bytes.
                int nLength = _clientSock.Receive(RecvData, byteRecvLen, RecvData.Length - byteRecvLen, SocketFlags.None);
                byteRecvLen += nLength;
                if (nLength <= 0)
                    throw new Exception("Error[0218]:远程主机积极拒绝");
            }

            // A header of 0 returns an empty array without reading any body bytes.
            return RecvData;
        }
        #endregion
    }
}
