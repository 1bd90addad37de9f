/*
 * Builds the username, password and client ID strings for an MQTT login to the device platform,
 * and translates between Chinese region labels and region identifier strings. calculate must run
 * first, because until it returns true the three getters return empty strings. The password is an
 * HMAC-SHA1 over a fixed concatenation of the client ID input, device name and product key. It is
 * keyed by the device secret and written as uppercase hex.
 */
using System;
using System.Text;


namespace SolvoTec.Business
{
    /// <summary>
    /// MQTT登录FORMAT生成
    /// </summary>
    public class AliMqttSign
    {
        /// <summary>
        /// Only calculate fills these fields, and each successful call overwrites all three.
        /// </summary>
        private string username = "";
        private string password = "";
        private string clientid = "";

        /// <summary>
        /// hmacSha256加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static String hmacSha256(String plainText,String key)
        {
            // Both the text and the key are encoded as UTF-8. BitConverter.ToString writes
            // dash-separated uppercase pairs and the dashes are removed, so the 32-byte MAC comes
            // back as 64 hex characters.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] pt = encoding.GetBytes(plainText);
            byte[] newKey = encoding.GetBytes(key);
            System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(newKey);
            byte[] resultBytes = hmac.ComputeHash(pt);
            return BitConverter.ToString(resultBytes).Replace("-", string.Empty);
        }
        /// <summary>
        /// hmacSha1加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static String hmacSha1(String plainText,String key)
        {
            // Works the same as hmacSha256 but produces a 20-byte SHA1 MAC, which gives 40
            // uppercase hex characters.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] pt = encoding.GetBytes(plainText);
            byte[] newKey = encoding.GetBytes(key);
            System.Security.Cryptography.HMACSHA1 hmac = new System.Security.Cryptography.HMACSHA1(newKey);
            byte[] resultBytes = hmac.ComputeHash(pt);
            return BitConverter.ToString(resultBytes).Replace("-", string.Empty);
        }
        /// <summary>
        /// 获取用户名
        /// </summary>
        /// <returns></returns>
        public string getUsername()
        {
            return username;
        }
        /// <summary>
        /// 获取连接密码
        /// </summary>
        /// <returns></returns>
        public string getPassword()
        {
            return password;
        }
        /// <summary>
        /// 获取clientid
        /// </summary>
        /// <returns></returns>
        public string getClientid()
        {
            return clientid;
        }

        /// <summary>
        /// 计算sign及相关信息
        /// </summary>
        /// <param name="clientidInput">自定义客户端输入的部分</param>
        /// <param name="productKey">产品key</param>
        /// <param name="deviceName">设备名称注意大小写</param>
        /// <param name="deviceSecret">设备密钥</param>
        /// <returns></returns>
        public bool calculate(String clientidInput,string productKey, string deviceName, string deviceSecret)
        {
            // A null clientidInput is not rejected, because string concatenation treats it as
            // empty.
            if (productKey == null || deviceName == null || deviceSecret == null)
            {
                return false;
            }
            // For example, device name dev1 and product key pk give the username dev1&pk.
            username = deviceName + "&" + productKey;
            // Field names and values are joined with no separators in the fixed order clientId,
            // deviceName, productKey. Changing the order, spelling or case changes the signature.
            String message = "clientId" + clientidInput + "deviceName" + deviceName + "productKey" + productKey;
            password = hmacSha1(message, deviceSecret);
            // The suffix declares hmacsha1 as the signing method, so it must stay in step with the
            // hmacSha1 call that produced the password.
            clientid = clientidInput+"|securemode=3,signmethod=hmacsha1|";
            return true;
        }


        /// <summary>
        /// 匹配中文区域名为阿里服务器区域码
        /// </summary>
        /// <param name="regionstr"></param>
        /// <returns></returns>
        public static string RegionConver(string regionstr)
        {
            // Matching is exact and case-sensitive. A null and an unlisted label both give an
            // empty string, so callers can't tell the two apart.
            if (regionstr == null) return "";
            switch (regionstr)
            {
                case "华北1":
                    return "cn-qingdao";
                case "华北2":
                    return "cn-beijing";
                case "华北3":
                    return "cn-zhangjiakou";
                case "华北5":
                    return "cn-huhehaote";
                case "华东1":
                    return "cn-hangzhou";
                case "华东2":
                    return "cn-shanghai";
                case "华南1":
                    return "cn-shenzhen";
                case "华南2":
                    return "cn-heyuan";
                case "西南1":
                    return "cn-chengdu";
                default:
                    return "";
            }
        }


        /// <summary>
        /// 匹配阿里服务器区域码为中文
        /// </summary>
        /// <param name="regionID"></param>
        /// <returns></returns>
        public static string RegionBack(string regionID)
        {
            // Inverts RegionConver over the same nine pairs, so the two switches must stay in step
            // when a region is added.
            if (regionID == null) return "";
            switch (regionID)
            {
                case "cn-qingdao":
                    return "华北1";
                case "cn-beijing":
                    return "华北2";
                case "cn-zhangjiakou":
                    return "华北3";
                case "cn-huhehaote":
                    return "华北5";
                case "cn-hangzhou":
                    return "华东1";
                case "cn-shanghai":
                    return "华东2";
                case "cn-shenzhen":
                    return "华南1";
                case "cn-heyuan":
                    return "华南2";
                case "cn-chengdu":
                    return "西南1";
                default:
                    return "";
            }
        }
    }
}
