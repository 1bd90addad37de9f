/*
 * Handles account registration and password reset through short TCP exchanges with the dispatch
 * server. The constructor validates the server token and then fetches the server's RSA public key,
 * which every later request needs. Each request opens a new socket and fills an XML template. It
 * replaces the SF element's content with its RSA-encrypted hex form, sends it, reads one framed
 * reply and checks that CmdName names the matching reply. Register must run before RegisterVCode,
 * and ResetPassword before ResetPasswordVCode, because the second call of each pair resends fields
 * stored by the first.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;

namespace FileCloudClient
{
    /// <summary>
    /// 用户注册，密码找回，云存储服务注册管理类
    /// </summary>
    public class FCMRegister
    {
        #region 内部属性定义

        /// <summary>
        /// 指定DispatchHost attribute 属性
        /// </summary>
        private string DispatchHost;

        /// <summary>
        /// 指定DispatchPort attribute 属性
        /// </summary>
        private Int32 DispatchPort;

        /// <summary>
        /// 用于当前系统的身份标识符，当设置时检查是否符合规范，长度3-8个字符，由大小写+数字组成
        /// </summary>
        private string _servetoken;

        /// <summary>
        /// RSAHelper类型全局变量实例
        /// </summary>
        private RSAHelper RsaHelper;

        /// <summary>
        /// 声明用户名，当设置时检查是否符合规范，只允许包含大小写字母、数位、汉字，小于40字节
        /// </summary>
        private string _usename;

        /// <summary>
        /// 手机号码
        /// </summary>
        private string _contact;

        /// <summary>
        /// 声明用户密码，当密码被设置时检查是否符合规范，只允许包含大小写字母、数位，3-16字符。
        /// </summary>
        private string _passwrd;

        /// <summary>
        /// 声明用户登陆名
        /// </summary>
        internal string    LogonName;

        /// <summary>
        /// 声明用户新密码，当密码被设置时检查是否符合规范，只允许包含大小写字母、数位，3-16字符。
        /// </summary>
        private string _newpasswrd;

        #endregion

        #region 外部属性定义
        /// <summary>
        /// 用于当前系统的身份标识符，当设置时检查是否符合规范，长度3-8个字符，由大小写+数字组成
        /// </summary>
        internal string ServerToken
        {
            get
            {
                return _servetoken;
            }
            set
            {
                // The check throws before the field is assigned, so an invalid token leaves the
                // previous value in place.
                Helper.TokenCheckde(value);
                _servetoken = value;
            }
        }

        /// <summary>
        /// 声明用户名，当设置时检查是否符合规范，只允许包含大小写字母、数位、汉字，小于40字节
        /// </summary>
        internal string UseName
        {
            get
            {
                return _usename;
            }
            set
            {
                // A name that fails NameChecked throws and is not stored.
                Helper.NameChecked(value);
                _usename = value;
            }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        internal string Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                // No check is made here; the value is later sent unencrypted in
                // CF/Message/TelPhone.
                _contact = value;
            }
        }

        /// <summary>
        /// 声明用户密码，当密码被设置时检查是否符合规范，只允许包含大小写字母、数位，3-16字符。
        /// </summary>
        internal string Password
        {
            get
            {
                return _passwrd;
            }
            set
            {
                // Validation runs first, so only passwords of 3-16 ASCII letters or digits are
                // ever stored.
                Helper.PwdCheckde(value);
                _passwrd = value;
            }
        }

        /// <summary>
        /// 声明用户登陆名新密码，当密码被设置时检查是否符合规范，只允许包含大小写字母、数位，3-16字符。
        /// </summary>
        internal string NewPasswrd
        {
            get
            {
                return _newpasswrd;
            }
            set
            {
                // This follows the same rule as Password: 3-16 ASCII letters or digits, checked
                // before assignment.
                Helper.PwdCheckde(value);
                _newpasswrd = value;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数，用户登陆管理类，初始化管理类内部变量
        /// </summary>
        /// <param name="_dispatchHost"></param>
        /// <param name="_dispatchPort"></param>
        /// <param name="_serverToken"></param>
        public FCMRegister(string _dispatchHost, Int32 _dispatchPort, string _serverToken)
        {
            DispatchHost   = _dispatchHost;
            DispatchPort   = _dispatchPort;
            // Assigning through the property runs TokenCheckde, so a malformed token throws here
            // before any network traffic.
            ServerToken    = _serverToken;
            // If fetching the key fails, the constructor throws and no instance is created, so a
            // constructed object always has RsaHelper set.
            UserInitRequest();
        }
        #endregion

        #region 请求服务端公钥

        /// <summary>
        /// 向服务器端发起传输公钥请求
        /// </summary>
        /// <returns></returns>
        private bool UserInitRequest()
        {
            // Asks the server for its public key in one round trip. It returns true once RsaHelper
            // holds the key, and throws on a network error, a non-OK result or a reply with
            // another CmdName.
            Socket _clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                _clientSock.Connect(DispatchHost, DispatchPort);
                // A Receive that waits longer than 10000 ms (10 s) throws a SocketException, which
                // the catch below passes on.
                _clientSock.ReceiveTimeout = 10000;

                XmlDocument xmlDoc = ClientAPPXml.PublicKeyRequest();
                _clientSock.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));

                byte[] recvdata = Helper.RecvPkt(_clientSock);
                DFMFrame DfmData = new DFMFrame(recvdata);
                try
                {
                    // The socket is closed as soon as the reply is in; the empty catch stops a
                    // close error from replacing the reply handling.
                    _clientSock.Close();
                    _clientSock.Dispose();
                }
                catch { }

                // If an element is missing, SelectSingleNode returns null and the InnerXml access
                // throws; the catch then closes the socket and rethrows.
                if (DfmData.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "PublicKeyReply")
                {
                    string RespResult = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    // Any Result other than OK becomes the exception message, so the server's text
                    // reaches the caller unchanged.
                    if (RespResult == "OK")
                    {
                        // RSAHelper.Encrypt later loads this string with FromXmlString, so it must
                        // be an RSA key in XML form.
                        string PublicKeyStr = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Message/PublicKey").InnerXml;
                        RsaHelper = new RSAHelper(PublicKeyStr);
                        return true;
                    }
                    else
                        throw new Exception(RespResult);
                }
            }
            catch (Exception ex)
            {
                // Close and Dispose each have their own empty catch, so a failure in either, or a
                // socket already closed above, does not replace the exception being rethrown.
                try
                {
                    _clientSock.Close();
                }
                catch { }
                try
                {
                    _clientSock.Dispose();
                }
                catch { }
                throw ex;
            }
            // This is reached only when the reply parsed but its CmdName was not PublicKeyReply.
            throw new Exception("Error[0220]:服务器响应的格式非法");
        }

        #endregion

        #region 用户注册
        /// <summary>
        /// 发出一个新的账户请求,是否接收返回结果,true返回成功,false返回失败
        /// </summary>
        /// <param name="usename"></param>
        /// <param name="telphone"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Register(string usename, string telphone, string password)
        {
            // 判断数据合法性
            UseName  = usename;
            // The UseName and Password setters validate their values, so bad input throws before
            // any socket opens; Contact is stored unchecked. All three stay stored for
            // RegisterVCode.
            Contact  = telphone;
            Password = password;

            Socket _clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp);
            try
            {
                // 请求连接服务器
                _clientSock.Connect(DispatchHost, DispatchPort);
                _clientSock.ReceiveTimeout = 10000;
                // 创建XML格式数据
                XmlDocument xmlDoc = ClientAPPXml.RegisterRequest();
                // 配置xml数据
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerXml = UseName;
                // The u, p and t children of SF are filled in plain text first because the next
                // step encrypts them together.
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerXml = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerXml = ServerToken;
                // Replaces the whole SF content (the u, p and t children) with the hex of its RSA
                // encryption, so that serialized text must fit within one RSA block.
                xmlDoc.SelectSingleNode("XmlField/SF").InnerXml = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                // TelPhone lies under CF, outside SF, so it is filled after encryption and sent
                // unencrypted.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/TelPhone").InnerXml = Contact;
                // 发送xml请求数据
                _clientSock.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                // 接收xml回馈数据
                byte[] recvdata = Helper.RecvPkt(_clientSock);
                DFMFrame DfmData = new DFMFrame(recvdata);
                try
                {
                    _clientSock.Close();
                    _clientSock.Dispose();
                }
                catch { }

                // Only RegisterReply is accepted; any other CmdName skips the if and reaches the
                // format error after the catch.
                if (DfmData.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "RegisterReply")
                {
                    string RespResult = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (RespResult == "OK")
                    {
                        return true;
                    }
                    else
                        throw new Exception(RespResult);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _clientSock.Close();
                }
                catch { }
                try
                {
                    _clientSock.Dispose();
                }
                catch { }
                throw ex;
            }
            // This is reached only when the reply's CmdName is not RegisterReply.
            throw new Exception("Error[0220]:服务器响应的格式非法");
        }

        /// <summary>
        /// 交互用户的注册验证码,是否接收返回结果,true返回成功,false返回失败
        /// </summary>
        /// <param name="vcode"></param>
        /// <returns></returns>
        public bool RegisterVCode(string vcode)
        {
            // A code that is not 4-8 digits throws before any connection is made.
            Helper.VCodeCheckde(vcode);
            Socket _clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // 请求连接服务器
                _clientSock.Connect(DispatchHost, DispatchPort);
                // This exchange waits up to 60000 ms (60 s) for the reply, instead of the 10 s
                // used by the other requests.
                _clientSock.ReceiveTimeout = 60000;
                // 创建XML格式数据
                XmlDocument xmlDoc = ClientAPPXml.RegisterVCodeRequest();
                // 配置xml数据
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerXml = UseName;
                // UseName, Password and Contact come from the last Register call on this instance,
                // which stores them before contacting the server; without such a call they are
                // still null.
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerXml = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerXml = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerXml = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/TelPhone").InnerXml = Contact;
                // The verification code goes under CF, so it is sent unencrypted next to TelPhone.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerXml = vcode;
                // 发送xml请求数据
                _clientSock.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                // 接收xml回馈数据
                byte[] recvdata = Helper.RecvPkt(_clientSock);
                DFMFrame DfmData = new DFMFrame(recvdata);
                try
                {
                    _clientSock.Close();
                    _clientSock.Dispose();
                }
                catch { }

                // The request succeeds only when the reply is named RegisterVCodeReply with Result
                // OK; a non-OK result is rethrown after the socket is closed.
                if (DfmData.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "RegisterVCodeReply")
                {
                    string RespResult = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (RespResult == "OK")
                    {
                        return true;
                    }
                    else
                        throw new Exception(RespResult);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _clientSock.Close();
                }
                catch { }
                try
                {
                    _clientSock.Dispose();
                }
                catch { }
                throw ex;
            }
            throw new Exception("Error[0220]:服务器响应的格式非法");
        }

        #endregion

        #region 用户密码修改
        /// <summary>
        /// 发出一个密码修改请求,是否接收返回结果,true返回成功,false返回失败
        /// </summary>
        /// <param name="logonName"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public bool ResetPassword(string logonName, string newPassword)
        {
            // 判断数据合法性
            Helper.LogonNameChecked(logonName);
            // LogonNameChecked accepts any non-empty text containing @; the stored name is reused
            // by ResetPasswordVCode.
            LogonName = logonName;
            Helper.PwdCheckde(newPassword);
            // The new password is kept in Password, not NewPasswrd, and that is the value
            // ResetPasswordVCode resends.
            Password  = newPassword;
            Socket _clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // 请求连接服务器
                _clientSock.Connect(DispatchHost, DispatchPort);
                _clientSock.ReceiveTimeout = 10000;
                // 创建XML格式数据
                XmlDocument xmlDoc = ClientAPPXml.ResetPasswordRequest();
                // 配置xml数据
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerXml = logonName;
                // SF/p carries the new password, because Password now holds it.
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerXml = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerXml = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerXml = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                // ModifyContent under CF repeats the new password outside the encrypted SF part.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerXml = Password;
                // 发送xml请求数据
                _clientSock.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                // 接收xml回馈数据
                byte[] recvdata = Helper.RecvPkt(_clientSock);
                DFMFrame DfmData = new DFMFrame(recvdata);
                try
                {
                    _clientSock.Close();
                    _clientSock.Dispose();
                }
                catch { }

                // The expected reply name is ResetPasswordReply; anything else falls through to
                // the format error below.
                if (DfmData.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPasswordReply")
                {
                    string RespResult = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (RespResult == "OK")
                    {
                        return true;
                    }
                    else
                        throw new Exception(RespResult);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _clientSock.Close();
                }
                catch { }
                try
                {
                    _clientSock.Dispose();
                }
                catch { }
                throw ex;
            }
            throw new Exception("Error[0220]:服务器响应的格式非法");
        }

        /// <summary>
        /// 发送一个密码修改验证码
        /// </summary>
        /// <param name="vcode"></param>
        /// <returns></returns>
        public bool ResetPasswordVCode(string vcode)
        {
            // Only the code is checked here; LogonName and Password are reused from the last
            // ResetPassword call.
            Helper.VCodeCheckde(vcode);
            Socket _clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // 请求连接服务器
                _clientSock.Connect(DispatchHost, DispatchPort);
                _clientSock.ReceiveTimeout = 10000;
                // 创建XML格式数据
                XmlDocument xmlDoc = ClientAPPXml.ResetPasswordVCodeRequest();
                // 配置xml数据
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerXml = LogonName;
                // Password is the new password that ResetPassword stored, sent both inside SF and
                // in ModifyContent, as in that request.
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerXml = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerXml = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerXml = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerXml = Password;
                // The request mirrors ResetPassword, with the unencrypted VerifyCode field added
                // under CF.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerXml = vcode;
                // 发送xml请求数据
                _clientSock.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                // 接收xml回馈数据
                byte[] recvdata = Helper.RecvPkt(_clientSock);
                DFMFrame DfmData = new DFMFrame(recvdata);
                try
                {
                    _clientSock.Close();
                    _clientSock.Dispose();
                }
                catch { }

                // The expected reply name is ResetPasswordVCodeReply; a non-OK Result is thrown as
                // its own message.
                if (DfmData.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPasswordVCodeReply")
                {
                    string RespResult = DfmData.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (RespResult == "OK")
                    {
                        return true;
                    }
                    else
                        throw new Exception(RespResult);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _clientSock.Close();
                }
                catch { }
                try
                {
                    _clientSock.Dispose();
                }
                catch { }
                throw ex;
            }
            throw new Exception("Error[0220]:服务器响应的格式非法");
        }
        #endregion
    }
}
