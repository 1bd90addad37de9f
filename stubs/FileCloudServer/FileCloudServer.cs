/*
 * Stand-in for the file cloud server that FileCloudClient (FCMClient, FCMRegister) talks to; for
 * tests and tries on 127.0.0.1 only. It keeps users, pending verify codes and pushed files in
 * memory. Two listeners: the dispatch port (public key, user init, register, reset password,
 * change phone, delete account) and the business port that user init hands back (logon, push,
 * pull, file list). A change of phone sends a code to the old phone, then one to the new phone;
 * deleting an account sends one to the phone and removes the user and its files.
 * Frame, one request per connection: 4-byte big-endian length, UTF-8 XML, a 0 byte, file bytes.
 * The SF block (u, p, t) comes RSA-encrypted as upper-case hex, except in UserInitRequest.
 * The SMS a real server would send is replaced by VerifyCodeOf(phone) and a console line
 * "verify code for <phone>: <code>".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace FileCloudServer
{
    public class FileCloudServer : IDisposable
    {
        class User { public string Name; public string Phone; public string Password; }
        class Pending { public string Name; public string Phone; public string Password; public string NewPhone; public string Code; public string Kind; }

        readonly string token;
        readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
        readonly TcpListener dispatch;
        readonly TcpListener business;
        readonly object sync = new object();
        readonly List<User> users = new List<User>();
        readonly Dictionary<string, Pending> pendings = new Dictionary<string, Pending>();
        readonly Dictionary<string, string> lastCodes = new Dictionary<string, string>();
        readonly Dictionary<string, KeyValuePair<string, byte[]>> files = new Dictionary<string, KeyValuePair<string, byte[]>>();
        readonly Random random = new Random();
        volatile bool stopped;

        public int DispatchPort { get { return ((IPEndPoint)dispatch.LocalEndpoint).Port; } }
        public int BusinessPort { get { return ((IPEndPoint)business.LocalEndpoint).Port; } }

        /// <param name="dispatchPort">0 picks a free port</param>
        /// <param name="serverToken">the token every request's t must carry</param>
        public FileCloudServer(int dispatchPort, string serverToken)
        {
            token = serverToken;
            dispatch = new TcpListener(IPAddress.Loopback, dispatchPort);
            business = new TcpListener(IPAddress.Loopback, 0);
            dispatch.Start();
            business.Start();
            StartAccept(dispatch, true);
            StartAccept(business, false);
        }

        public void AddUser(string name, string phone, string password)
        {
            lock (sync) users.Add(new User { Name = name, Phone = phone, Password = password });
        }

        /// <summary>The last verify code "sent" to this phone (the SMS stand-in), or null.</summary>
        public string VerifyCodeOf(string phone)
        {
            lock (sync) return lastCodes.TryGetValue(phone, out string c) ? c : null;
        }

        void StartAccept(TcpListener listener, bool isDispatch)
        {
            Thread t = new Thread(() =>
            {
                while (!stopped)
                {
                    TcpClient c;
                    try { c = listener.AcceptTcpClient(); }
                    catch { return; }
                    Thread h = new Thread(() => Serve(c, isDispatch)) { IsBackground = true };
                    h.Start();
                }
            }) { IsBackground = true };
            t.Start();
        }

        void Serve(TcpClient client, bool isDispatch)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 5000;
                    NetworkStream ns = client.GetStream();
                    byte[] head = ReadExact(ns, 4);
                    int len = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    byte[] body = ReadExact(ns, len);
                    int zero = Array.IndexOf(body, (byte)0);
                    if (zero < 0) zero = body.Length;
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(Encoding.UTF8.GetString(body, 0, zero));
                    byte[] data = new byte[Math.Max(0, body.Length - zero - 1)];
                    if (data.Length > 0) Array.Copy(body, zero + 1, data, 0, data.Length);

                    string cmd = req.SelectSingleNode("XmlField/CF/CmdName").InnerText;
                    string reply = cmd.EndsWith("Request") ? cmd.Substring(0, cmd.Length - 7) + "Reply" : cmd + "Reply";
                    var message = new List<KeyValuePair<string, string>>();
                    byte[] outData = null;
                    string result;
                    try
                    {
                        result = Handle(cmd, isDispatch, req, data, message, ref outData);
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                    Send(ns, reply, result, message, outData);
                }
                catch { }
            }
        }

        string Handle(string cmd, bool isDispatch, XmlDocument req, byte[] data, List<KeyValuePair<string, string>> msg, ref byte[] outData)
        {
            if (cmd == "PublicKeyRequest" && isDispatch)
            {
                msg.Add(new KeyValuePair<string, string>("PublicKey", rsa.ToXmlString(false)));
                return "OK";
            }
            if (cmd == "UserInitRequest" && isDispatch)
            {
                string[] sf = ReadSF(req, false);
                User u = FindUser(sf[0]);
                msg.Add(new KeyValuePair<string, string>("PublicKey", rsa.ToXmlString(false)));
                msg.Add(new KeyValuePair<string, string>("BusinessHost", "127.0.0.1"));
                msg.Add(new KeyValuePair<string, string>("BusinessPort", BusinessPort.ToString()));
                msg.Add(new KeyValuePair<string, string>("UserName", Escape(u.Name)));
                msg.Add(new KeyValuePair<string, string>("TelPhone", Escape(u.Phone)));
                return "OK";
            }
            string[] f = ReadSF(req, true);
            lock (sync)
            {
                if (isDispatch)
                {
                    switch (cmd)
                    {
                        case "RegisterRequest":
                            {
                                string phone = Node(req, "XmlField/CF/Message/TelPhone");
                                if (users.Exists(x => x.Name == f[0])) throw new Exception("用户名已存在");
                                if (users.Exists(x => x.Phone == phone)) throw new Exception("手机号码已注册");
                                SetCode(new Pending { Name = f[0], Phone = phone, Password = f[1], Kind = cmd });
                                return "OK";
                            }
                        case "RegisterVCodeRequest":
                            {
                                Pending p = TakeCode(Node(req, "XmlField/CF/Message/TelPhone"), Node(req, "XmlField/CF/Message/VerifyCode"), "RegisterRequest");
                                users.Add(new User { Name = p.Name, Phone = p.Phone, Password = p.Password });
                                return "OK";
                            }
                        case "ResetPasswordRequest":
                            {
                                User u = FindUser(f[0]);
                                SetCode(new Pending { Name = u.Name, Phone = u.Phone, Password = Node(req, "XmlField/CF/Message/ModifyContent"), Kind = cmd });
                                return "OK";
                            }
                        case "ResetPasswordVCodeRequest":
                            {
                                User u = FindUser(f[0]);
                                Pending p = TakeCode(u.Phone, Node(req, "XmlField/CF/Message/VerifyCode"), "ResetPasswordRequest");
                                u.Password = p.Password;
                                return "OK";
                            }
                        case "ResetPhoneRequest":
                            {
                                User u = LogonUser(f);
                                string phone = Node(req, "XmlField/CF/Message/ModifyContent");
                                if (users.Exists(x => x.Phone == phone)) throw new Exception("手机号码已注册");
                                SetCode(new Pending { Name = u.Name, Phone = u.Phone, NewPhone = phone, Kind = cmd });
                                return "OK";
                            }
                        case "ResetPhoneOldVCodeRequest":
                            {
                                User u = LogonUser(f);
                                Pending p = TakeCode(u.Phone, Node(req, "XmlField/CF/Message/VerifyCode"), "ResetPhoneRequest");
                                SetCode(new Pending { Name = u.Name, Phone = p.NewPhone, Kind = cmd });
                                return "OK";
                            }
                        case "ResetPhoneNewVCodeRequest":
                            {
                                User u = LogonUser(f);
                                Pending p = TakeCode(Node(req, "XmlField/CF/Message/ModifyContent"), Node(req, "XmlField/CF/Message/VerifyCode"), "ResetPhoneOldVCodeRequest");
                                u.Phone = p.Phone;
                                return "OK";
                            }
                        case "LogoutRequest":
                            {
                                User u = LogonUser(f);
                                SetCode(new Pending { Name = u.Name, Phone = u.Phone, Kind = cmd });
                                return "OK";
                            }
                        case "LogoutVCodeRequest":
                            {
                                User u = LogonUser(f);
                                TakeCode(u.Phone, Node(req, "XmlField/CF/Message/VerifyCode"), "LogoutRequest");
                                users.Remove(u);
                                foreach (string key in new List<string>(files.Keys))
                                    if (key.StartsWith(u.Name + "/")) files.Remove(key);
                                return "OK";
                            }
                    }
                }
                else
                {
                    User u = LogonUser(f);
                    switch (cmd)
                    {
                        case "LogonRequest":
                            return "OK";
                        case "PushRequest":
                            {
                                string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                                files[u.Name + "/" + Node(req, "XmlField/CF/Message/FileName")] = new KeyValuePair<string, byte[]>(stamp, data);
                                msg.Add(new KeyValuePair<string, string>("FileTimestamp", stamp));
                                return "OK";
                            }
                        case "PullRequest":
                            {
                                if (!files.TryGetValue(u.Name + "/" + Node(req, "XmlField/CF/Message/FileName"), out var file))
                                    throw new Exception("Error[0107]:文件不存在");
                                msg.Add(new KeyValuePair<string, string>("FileTimestamp", file.Key));
                                outData = file.Value;
                                return "OK";
                            }
                        case "GetFileListRequest":
                            {
                                StringBuilder sb = new StringBuilder();
                                foreach (string key in files.Keys)
                                    if (key.StartsWith(u.Name + "/"))
                                        sb.Append("<FileName>" + Escape(key.Substring(u.Name.Length + 1)) + "</FileName>");
                                msg.Add(new KeyValuePair<string, string>("FileList", sb.ToString()));
                                return "OK";
                            }
                    }
                }
            }
            throw new Exception("不支持的请求");
        }

        User FindUser(string logonName)
        {
            lock (sync)
            {
                User u = users.Find(x => x.Name == logonName || x.Phone == logonName);
                if (u == null) throw new Exception("用户不存在");
                return u;
            }
        }

        /// <summary>The user of u, p; throws when the password does not match.</summary>
        User LogonUser(string[] f)
        {
            User u = FindUser(f[0]);
            if (u.Password != f[1]) throw new Exception("用户名或密码错误");
            return u;
        }

        void SetCode(Pending p)
        {
            p.Code = random.Next(100000, 999999).ToString();
            pendings[p.Phone] = p;
            lastCodes[p.Phone] = p.Code;
            Console.WriteLine("verify code for {0}: {1}", p.Phone, p.Code);
        }

        /// <summary>Takes the code sent to phone by the request kind; throws when it does not match.</summary>
        Pending TakeCode(string phone, string code, string kind)
        {
            if (phone == null || !pendings.TryGetValue(phone, out Pending p) || p.Code != code || p.Kind != kind)
                throw new Exception("验证码错误");
            pendings.Remove(phone);
            return p;
        }

        /// <summary>Returns u, p of the SF block after checking t against the server token.</summary>
        string[] ReadSF(XmlDocument req, bool encrypted)
        {
            XmlNode sf = req.SelectSingleNode("XmlField/SF");
            if (sf == null) throw new Exception("请求格式错误");
            string inner = sf.InnerXml;
            if (encrypted)
            {
                string hex = sf.InnerText;
                byte[] cipher = new byte[hex.Length / 2];
                for (int i = 0; i < cipher.Length; i++)
                    cipher[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                inner = Encoding.UTF8.GetString(rsa.Decrypt(cipher, false));
            }
            XmlDocument d = new XmlDocument();
            d.LoadXml("<SF>" + inner + "</SF>");
            if (Node(d, "SF/t") != token) throw new Exception("服务器令牌错误");
            return new[] { Node(d, "SF/u"), Node(d, "SF/p") };
        }

        static string Node(XmlDocument d, string path)
        {
            XmlNode n = d.SelectSingleNode(path);
            return n == null ? null : n.InnerText;
        }

        static string Escape(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }

        static void Send(NetworkStream ns, string cmd, string result, List<KeyValuePair<string, string>> msg, byte[] data)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><XmlField><CF>");
            sb.Append("<CmdName>" + cmd + "</CmdName><Result>" + Escape(result) + "</Result>");
            if (msg.Count > 0)
            {
                sb.Append("<Message>");
                foreach (var kv in msg) sb.Append("<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">");
                sb.Append("</Message>");
            }
            sb.Append("</CF></XmlField>");
            byte[] xml = Encoding.UTF8.GetBytes(sb.ToString());
            int len = xml.Length + 1 + (data == null ? 0 : data.Length);
            MemoryStream ms = new MemoryStream();
            ms.Write(new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len }, 0, 4);
            ms.Write(xml, 0, xml.Length);
            ms.WriteByte(0);
            if (data != null) ms.Write(data, 0, data.Length);
            byte[] all = ms.ToArray();
            ns.Write(all, 0, all.Length);
        }

        static byte[] ReadExact(NetworkStream ns, int n)
        {
            byte[] b = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = ns.Read(b, got, n - got);
                if (r <= 0) throw new IOException("closed");
                got += r;
            }
            return b;
        }

        public void Dispose()
        {
            stopped = true;
            try { dispatch.Stop(); } catch { }
            try { business.Stop(); } catch { }
        }
    }
}
