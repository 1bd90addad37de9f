/*
 * Builds the encrypted token that authenticates the embedded browser to a remote card platform and
 * loads pages there. Navigate first calls GetHostTokey, which fetches the host address, customer
 * id and key once through IotCardClient.QueryServerInfo. GetToken then serializes an IOTUser to
 * JSON, encrypts it with AES and stores it in the static token before the page loads.
 * CustomResourceRequestHandler reads that static field, so all browsers share the most recently
 * generated token.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxUser.Business
{
    public static class IotCardWebApi
    {
        /// <summary>
        /// Prefix for relative URLs; filled by GetHostTokey and lower-cased by the request handler
        /// when it matches URLs.
        /// </summary>
        public static string HostAddress = "";
        private static string HostAppid = "";
        private static string HostAppkey = "";

        static string UserId
        {
            get
            {
                return UserDoc.Init.LoginName;
            }
        }

        static string nickname = "";
        static string headimgurl = "";
        static bool IsGetTokey;
        /// <summary>
        /// Last token built; every GetToken call overwrites it.
        /// </summary>
        public static string token = "";

        /// <summary>
        /// 获取配置参数
        /// </summary>
        public static void GetHostTokey()
        {
            // The flag is set only after all three values are stored, so a failed fetch is retried
            // on the next call. Any failure is replaced by a generic network message.
            if (!IsGetTokey)
            {
                try
                {
                    string addr = null;
                    string appid = null;
                    string localServerkey = null;
                    IotCardClient.QueryServerInfo(ref addr, ref appid, ref localServerkey);
                    HostAddress = addr;
                    HostAppid = appid;
                    HostAppkey = localServerkey;
                    IsGetTokey = true;
                }
                catch (Exception)
                {
                    throw new Exception( MLanguage.Switch("与物联网卡信息管理平台交互失败，请检查网络设置！", "Failed to interact with the iot card information management platform, please check the network Settings!") );
                }
            }
        }

        /// <summary>
        /// AES-CBC with PKCS7 padding, with the result returned as Base64. The key and IV are the
        /// UTF-8 bytes of the strings, so 16 ASCII characters each give a 128-bit key and the
        /// required 16-byte IV.
        /// </summary>
        private static string Encrypt(string toEncrypt, string key, string iv)
        {
            //转换为字节
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] ivArray = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;      //加密的密钥key     
            rDel.IV = ivArray;        //初始化向量     
            rDel.Mode = CipherMode.CBC;     //指定加密模式为CBC  
            rDel.Padding = PaddingMode.PKCS7;     //指定填充模式 

            ICryptoTransform cTransform = rDel.CreateEncryptor();     //用当前加密算法的加密密钥和初始化向量创建一个转换器 
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Inverse of Encrypt, using the same key, IV, mode and padding.
        /// </summary>
        private static string Decrypt(string toDecrypt, string key, string iv)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] ivArray = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = ivArray;
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        static string GetToken(string userid, string data = "")
        {
            // HostAppkey needs at least 32 characters: the first 16 form the key and the next 16
            // the IV. A shorter string throws from Substring.
            string key = HostAppkey.Substring(0, 16);
            string iv = HostAppkey.Substring(16, 16);
            // The token's timestamp is the local current time.
            DateTime now = DateTime.UtcNow.ToLocalTime();
            string jsonStr = ToJsonStr(new IOTUser
            {
                customerid = HostAppid,
                userid = userid,
                headimgurl = headimgurl,
                nickname = nickname,
                datestamp = now,
                data = data
            });
            return token = Encrypt(jsonStr, key, iv);
        }

        static string ToJsonStr(IOTUser user)
        {
            // Properties are written in a fixed order without whitespace; the DateTime uses
            // Json.NET's default ISO 8601 form.
            return new JObject(
                new JProperty("customerid", user.customerid),
                new JProperty("data", user.data),
                new JProperty("datestamp", user.datestamp),
                new JProperty("headimgurl", user.headimgurl),
                new JProperty("nickname", user.nickname),
                new JProperty("userid", user.userid)
                ).ToString(Formatting.None);
        }

        /// <summary>
        /// Url转换
        /// </summary>
        /// <param name="pageName"></param>
        /// <returns></returns>
        static string GetUrl(string pageName)
        {
            // The URL comes from appSettings. Values not starting with "http" get HostAddress
            // prepended, and "{khid}" becomes the customer id.
            string url =  System.Configuration.ConfigurationManager.AppSettings[pageName];
            if (!url.StartsWith("http"))
            {
                url = HostAddress + url;
            }
            url = url.Replace("{khid}", HostAppid);
            return url;
        }

        /// <summary>
        /// 导航CEF浏览器
        /// </summary>
        /// <param name="browser">CEF浏览器</param>
        /// <param name="url">网页地址</param>
        /// <param name="data">传入参数</param>
        public static void Navigate(this CefSharp.IWebBrowser browser, string url, string data = "")
        {
            // Order matters: host data must be loaded before "{khid}" is replaced and the token is
            // built. The token must also be stored before Load so the request handler sends the
            // new value.
            GetHostTokey();
            url = url.Replace("{khid}", HostAppid);
            GetToken(UserId, data);
            if (!url.StartsWith("http"))
            {
                url = HostAddress + url;
            }
            browser.Load(url);
        }
    }

    public class IOTUser
    {
        public string customerid { get; set; }

        public DateTime datestamp { get; set; }

        public object data { get; set; }

        public string userid { get; set; }

        public string nickname { get; set; }

        public string headimgurl { get; set; }
    }
}
