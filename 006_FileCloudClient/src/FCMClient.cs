/*
 * Client for a file cloud service that sends XML request packets over short-lived TCP connections,
 * one connection per call. The constructor validates the password and token, then sends an
 * unencrypted init request to the dispatch server. That reply supplies the RSA public key, the
 * business server address and the user's stored name and contact, so every later call depends on
 * it. Password, phone and deregistration calls go to the dispatch server; logon, listing,
 * deletion, download and upload go to the business server. Each call fills the SF credentials,
 * encrypts them as one block, sends, closes the socket, then checks the reply's command name and
 * Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Xml;

namespace FileCloudClient
{
    /// <summary>
    /// Each instance keeps one user's credentials, token, encryption helper and server endpoints in
    /// its fields; every method reads them, and a few successful replies update them, so the same
    /// object carries the pending and confirmed values between the two-step password and phone
    /// calls.
    /// </summary>
    public class FCMClient
    {
        //构造初始化远程客户端
        public FCMClient(string _dispatchHost, int _dispatchPort, string _serverToken, string _logonName, string _password)
        {
            // Order matters here: the init request reads DispatchHost, DispatchPort, Password and
            // ServerToken, so all four are assigned first. The ServerToken and Password setters
            // run their checks, so a bad value throws before any connection is made. If
            // UserInitRequest throws, the exception leaves the constructor and no client exists,
            // which is why later methods use RsaHelper, BusinessHost and BusinessPort without
            // checking them.
            DispatchHost = _dispatchHost;
            DispatchPort = _dispatchPort;
            ServerToken = _serverToken;
            Password = _password;
            // The logon name is only checked here, not stored; UseName is later filled from the
            // UserName the server returns, which passes through the NameChecked setter instead.
            Helper.LogonNameChecked(_logonName);
            // The bool result is not needed because UserInitRequest returns true on success and
            // throws in every other case.
            UserInitRequest(_logonName);
        }
        //客户端属性
        private string DispatchHost { get; set; }
        /// <summary>
        /// Together with DispatchHost this is the endpoint for the init request and for all
        /// password, phone and deregistration calls; both are fixed by the constructor and never
        /// change afterwards.
        /// </summary>
        private int DispatchPort { get; set; }
        /// <summary>
        /// The business endpoint is not given by the caller but read from the UserInitReply; the
        /// logon, file list, delete, pull and push calls connect here.
        /// </summary>
        private string BusinessHost;
        private int BusinessPort;
        private string _serertoken;
        /// <summary>
        /// The token is sent as the t element inside the encrypted SF block of every request; the
        /// setter validates before storing, so the field never holds a value that failed
        /// TokenCheckde.
        /// </summary>
        internal string ServerToken { get { return _serertoken; } set { Helper.TokenCheckde(value); _serertoken = value; } }
        /// <summary>
        /// Built only from the PublicKey in the UserInitReply; it encrypts the SF credential block
        /// of every request after the init one.
        /// </summary>
        private RSAHelper RsaHelper { get; set; }
        private string _usname;                                                                 //登陆名
        private string _contact;                                                                //联系方式
        private string _newtephone;                                                             //修改的电话
        private string _pasword;                                                                //密码
        private string _newpasword;                                                             //修改的密码
        /// <summary>
        /// Starts as the UserName from the init reply, not the logon name the constructor received;
        /// sent as u in every later request.
        /// </summary>
        internal string UseName { get { return _usname; } set { Helper.NameChecked(value); _usname = value; } }
        /// <summary>
        /// The setter has no check; the value comes from the init reply's TelPhone and is replaced
        /// by NewTelphone after a successful ResetPhoneNewVCode.
        /// </summary>
        internal string Contact { get { return _contact; } set { _contact = value; } }
        /// <summary>
        /// Pending phone number: written only after ResetPhone gets an OK, then sent as
        /// ModifyContent by both phone verify-code calls.
        /// </summary>
        internal string NewTelphone { get { return _newtephone; } set { Helper.TelPhoneChecked(value); _newtephone = value; } }
        /// <summary>
        /// Sent as p in every request, including the unencrypted init request; replaced by
        /// NewPassword only when ResetPasswordVCode succeeds.
        /// </summary>
        internal string Password { get { return _pasword; } set { Helper.PwdCheckde(value); _pasword = value; } }
        /// <summary>
        /// Pending password: written only after ResetPassword gets an OK and read by
        /// ResetPasswordVCode.
        /// </summary>
        internal string NewPassword { get { return _newpasword; } set { Helper.PwdCheckde(value); _newpasword = value; } }
        //获取文件列表
        public bool GetFileList(out List<string> _fileNameList)
        {
            // The list is created before anything else, so an OK reply with no FileName entries
            // hands back an empty list rather than null.
            _fileNameList = new List<string>();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // Every call opens a fresh TCP connection and closes it after one request and one
                // reply; nothing is kept open between calls.
                socket.Connect(BusinessHost, BusinessPort);
                // The timeout is set after Connect, so it governs reads on this socket and not the
                // connect itself.
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                // The request template is filled in place: SF carries the credentials, CF the
                // command and its message.
                XmlDocument xmlDoc = ClientAPPXml.GetFileListRequest();
                // u, p and t must be written before SF is encrypted below; after that these child
                // elements no longer exist in the document.
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                // Setting InnerText on SF replaces its u, p and t children with a single text node
                // holding the cipher text of their serialized XML, so these values travel only in
                // encrypted form. A SelectSingleNode on XmlField/SF/u after this line would return
                // null.
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                // ProtocolWork turns the XML string into the bytes to send; the reply is read as
                // one packet, and DFMFrame exposes it as an XML section and a data section.
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                // The socket is closed as soon as the reply is in, before the reply is inspected;
                // errors while closing are swallowed so they cannot replace the outcome of the
                // request.
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                // A reply whose CmdName differs from the expected one is rejected with error 0220;
                // if the CmdName or Result node is missing, the null access throws and reaches the
                // catch below like any other failure.
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "GetFileListReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    // Any Result other than "OK" is used verbatim as the exception message, so
                    // server error text reaches the caller unchanged. The method therefore returns
                    // true or throws; it never returns false.
                    if (result == "OK")
                    {
                        // Each FileName element under Message/FileList becomes one entry, in
                        // document order.
                        XmlNodeList list = dFMFrame.XmlSection.SelectNodes("XmlField/CF/Message/FileList/FileName");
                        if (list.Count > 0)
                        {
                            foreach (XmlNode node in list)
                            {
                                string name = node.InnerText;
                                _fileNameList.Add(name);
                            }
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                // Close and Dispose are tried separately so Dispose still runs when Close throws;
                // repeating them after the close in the try block causes no trouble because every
                // error from them is ignored.
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                // Whatever failed, whether the network, the reply check or a server Result, the
                // same exception is passed on to the caller after cleanup.
                throw ex;
            }
        }
        //登录【无输出】
        public bool Logon()
        {
            // Sends the credentials to the business server and reports only whether it accepted
            // them; no client state changes on success. It follows the same connect, encrypt,
            // send, close and check sequence as GetFileList.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(BusinessHost, BusinessPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.LogonRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                // Only LogonReply is accepted as the command name, and Result must be exactly "OK"
                // for the call to return.
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "LogonReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //登录（输出登录名和联系方式）
        public bool Logon(out string _username, out string _telphone)
        {
            // Same LogonRequest as the parameterless Logon; the out values are not read from this
            // reply but copied from the client's stored fields.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(BusinessHost, BusinessPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.LogonRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "LogonReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // UseName is the name the init reply returned, and Contact is either that
                        // reply's TelPhone or the number confirmed by the last successful
                        // ResetPhoneNewVCode.
                        _username = UseName;
                        _telphone = Contact;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //重置密码【有验证码】
        public bool ResetPasswordVCode(string _vcode)
        {
            // Second step of a password change: the pending NewPassword stored by a successful
            // ResetPassword goes to the dispatch server together with the verify code. The code is
            // checked locally first, so a malformed code throws before any connection.
            Helper.VCodeCheckde(_vcode);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Account changes go to the dispatch server, not to the business server obtained
                // at init.
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.ResetPasswordVCodeRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                // CF fields are written after SF is encrypted and stay in plain form; only u, p
                // and t are inside the cipher text.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerText = NewPassword;
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerText = _vcode;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPasswordVCodeReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // Only after the server confirms does the stored Password change, so later
                        // requests authenticate with the new one; the setter runs PwdCheckde
                        // again, and on any failure Password keeps its old value.
                        Password = NewPassword;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //重置密码【无验证】
        public bool ResetPassword(string _newPassword)
        {
            // First step of a password change: the new password is validated locally, then sent as
            // ModifyContent while the request still authenticates with the current Password.
            Helper.PwdCheckde(_newPassword);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.ResetPasswordRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerText = _newPassword;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPasswordReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // The value is kept as pending in NewPassword; Password itself changes
                        // only in ResetPasswordVCode. A failed call leaves NewPassword as it was.
                        NewPassword = _newPassword;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //修改手机号【无验证】
        public bool ResetPhone(string _newtelPhone)
        {
            // First step of a phone change: the number is checked locally, then sent as
            // ModifyContent to the dispatch server.
            Helper.TelPhoneChecked(_newtelPhone);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.ResetPhoneRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerText = _newtelPhone;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPhoneReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // The number becomes pending in NewTelphone; Contact keeps the old number
                        // until ResetPhoneNewVCode succeeds.
                        NewTelphone = _newtelPhone;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //修改联系方式【对原手机号验证】
        public bool ResetPhoneOldVCode(string _vcode)
        {
            // Sends the verify code together with the pending NewTelphone as ModifyContent; an OK
            // changes no client state.
            Helper.VCodeCheckde(_vcode);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.ResetPhoneOldVCodeRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                // NewTelphone holds whatever the last successful ResetPhone stored; if none has
                // succeeded, the field still has its default value.
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerText = NewTelphone;
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerText = _vcode;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPhoneOldVCodeReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // Nothing is updated locally here; only ResetPhoneNewVCode moves the new
                        // number into Contact.
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //修改联系方式【对新手机号验证】
        public bool ResetPhoneNewVCode(string _vcode)
        {
            // Sends the pending NewTelphone with the verify code; this is the step whose success
            // makes the new number the stored contact.
            Helper.VCodeCheckde(_vcode);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.ResetPhoneNewVCodeRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/ModifyContent").InnerText = NewTelphone;
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerText = _vcode;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "ResetPhoneNewVCodeReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // Contact now matches the server, so Logon with out values reports the new
                        // number from here on.
                        Contact = NewTelphone;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //注销用户【无验证】
        public bool Logout()
        {
            // Deregistration request carrying only the encrypted credentials; after an OK the
            // client's fields are left as they were, and nothing in the object records that the
            // account was removed.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.LogoutRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "LogoutReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //注销用户【有验证】
        public bool LogoutVCode(string _vcode)
        {
            // Deregistration variant that adds a verify code, checked locally before connecting
            // and sent as plain VerifyCode in CF.
            Helper.VCodeCheckde(_vcode);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.LogoutVCodeRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/VerifyCode").InnerText = _vcode;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "LogoutVCodeReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //删除文件列表【直接删除】
        public bool DelFileList(List<string> _fileNameList)
        {
            // Builds one request listing every name to delete; the server's single Result covers
            // the whole list.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(BusinessHost, BusinessPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.DelFileListRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                //获得删除文件列表
                if (_fileNameList != null)
                {
                    // A null list throws inside the try, so the connected socket is still cleaned
                    // up; an empty list returns true without sending anything, although the
                    // connection has already been opened.
                    if (_fileNameList.Count > 0)//文件名列表
                    {
                        foreach (string file in _fileNameList)
                        {
                            // Each name is checked before it is added; the first invalid name
                            // throws and nothing is sent, even if earlier names were valid.
                            Helper.FileNameCheckde(file);
                            XmlElement fileName = xmlDoc.CreateElement("FileName");
                            fileName.InnerText = file;
                            // The FileName elements are appended under the template's FileList
                            // node in the order given; duplicates are sent as they are.
                            xmlDoc.SelectSingleNode("XmlField/CF/Message/FileList").AppendChild(fileName);
                        }
                    }
                    else
                    {
                        try
                        {
                            socket.Close();
                            socket.Dispose();
                        }
                        catch
                        {
                        }
                        return true;
                    }
                }
                else
                {
                    throw new Exception("文件名不允许为空");
                }
                // Sending happens only after the whole list has been built and validated.
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "DelFileListReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //下载文件返回[文件+文件时间戳]
        public bool PullFile(string _fileName, out byte[] _file, out string fileTimestamp)
        {
            // Downloads one file: the name goes as plain FileName in CF, and the reply carries the
            // content in its data section and a timestamp in its XML.
            fileTimestamp = "";
            Helper.FileNameCheckde(_fileName);
            _file = null;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(BusinessHost, BusinessPort);
                XmlDocument xmlDoc = ClientAPPXml.PullRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/FileName").InnerText = _fileName;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "PullReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // The timestamp is returned as the raw string from FileTimestamp without
                        // parsing, and the file bytes are the frame's DataSection as received.
                        fileTimestamp = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/FileTimestamp").InnerXml;
                        _file = dFMFrame.DataSection;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //上传文件
        public bool PushFile(string _fileName, byte[] _file, out string fileTimestamp)
        {
            // Both the content and the name are validated before connecting, so bad input throws
            // without any network traffic.
            fileTimestamp = "";
            Helper.FileByteCheckde(_file);
            Helper.FileNameCheckde(_fileName);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(BusinessHost, BusinessPort);
                XmlDocument xmlDoc = ClientAPPXml.PushRequest();
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = UseName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                xmlDoc.SelectSingleNode("XmlField/SF").InnerText = RsaHelper.Encrypt(xmlDoc.SelectSingleNode("XmlField/SF").InnerXml);
                xmlDoc.SelectSingleNode("XmlField/CF/Message/FileName").InnerText = _fileName;

                // The file bytes go to the two-argument ProtocolWork next to the XML string, not
                // into the XML itself; PullFile reads them back from the reply's DataSection.
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml, _file));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "PushReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // As in PullFile, the server's timestamp is handed back as the raw string
                        // from the reply.
                        fileTimestamp = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/FileTimestamp").InnerXml;
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }
        //客户端初始化
        private bool UserInitRequest(string logonName)
        {
            // Runs once, from the constructor. RsaHelper is still null at this point, so the SF
            // credentials are sent as plain child elements and not encrypted.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                socket.Connect(DispatchHost, DispatchPort);
                socket.ReceiveTimeout = 10 * 1000;//设置接受超时为10秒
                XmlDocument xmlDoc = ClientAPPXml.UserInitRequest();
                // The logon name from the constructor is sent, not UseName, which has not been set
                // yet.
                xmlDoc.SelectSingleNode("XmlField/SF/u").InnerText = logonName;
                xmlDoc.SelectSingleNode("XmlField/SF/p").InnerText = Password;
                xmlDoc.SelectSingleNode("XmlField/SF/t").InnerText = ServerToken;
                socket.Send(ClientAPPXml.ProtocolWork(xmlDoc.InnerXml));
                byte[] recvPkt = Helper.RecvPkt(socket);
                DFMFrame dFMFrame = new DFMFrame(recvPkt);
                try
                {
                    socket.Close();
                    socket.Dispose();
                }
                catch
                {
                }
                if (dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/CmdName").InnerXml == "UserInitReply")
                {
                    string result = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Result").InnerXml;
                    if (result == "OK")
                    {
                        // Everything the later calls need comes from this reply: the key for
                        // encrypting SF, the business endpoint, and the user's name and contact.
                        string RsaPublicKey = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/PublicKey").InnerXml;
                        RsaHelper = new RSAHelper(RsaPublicKey);
                        BusinessHost = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/BusinessHost").InnerXml;
                        // For example "9000" becomes 9000; a non-numeric value throws
                        // FormatException and one too large for an int throws OverflowException,
                        // both rethrown by the catch and so aborting the constructor.
                        BusinessPort = Convert.ToInt32(dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/BusinessPort").InnerXml);//只是防止输入错误，保证业务端口为数字而已
                        // Assigning through UseName runs NameChecked, so a returned name that
                        // fails that check also aborts construction.
                        UseName = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/UserName").InnerText;//保存登录名
                        Contact = dFMFrame.XmlSection.SelectSingleNode("XmlField/CF/Message/TelPhone").InnerText;//保存联系方式
                        return true;
                    }
                    else
                    {
                        throw new Exception(result);
                    }
                }
                else
                {
                    throw new Exception("Error[0220]:服务器响应的格式非法");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                try
                {
                    socket.Dispose();
                }
                catch
                {
                }
                throw ex;
            }
        }

    }
}
