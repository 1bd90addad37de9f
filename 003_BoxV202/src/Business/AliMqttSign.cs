/*
 * Builds MQTT login credentials for a cloud IoT device and converts between region labels and
 * region ids. The password is made by signing the client id, device name and product key with the
 * device secret. calculate fills the fields that the three getters return, so it must succeed
 * first, and until then they return empty strings. The HMAC helpers are static and return the
 * digest as upper-case hex with no separators.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace BoxV2_02.Business
{
    /// <summary>
    /// 阿里MQTT签名算法
    /// version: 2.0的签名算法
    /// id2 := String("clientId") + clientIdInput + String("deviceName") + deviceName + String("productKey") + productKey;
    /// </summary>
    public class AliMqttSign
    {
        private string username = "";
        private string password = "";
        private string clientid = "";
        /// <summary>
        /// System.Security.Cryptography中直接封装了HmacSha256加密方式
        /// </summary>
        /// <param name="plainText">明文字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>返回加密后的字符串</returns>
        public static String hmacSha256(String plainText, String key)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            var inputBytes = encoding.GetBytes(plainText);
            var keyBytes = encoding.GetBytes(key);
            //直接使用框架中已经封装的加密算法
            var hash = new HMACSHA256(keyBytes);
            var temp = hash.ComputeHash(inputBytes);
            // BitConverter.ToString yields pairs such as "0A-1B". Removing the dashes leaves a
            // 64-character upper-case hex string.
            return BitConverter.ToString(temp).Replace("-", string.Empty);
        }

        public static String hmacSha1(String plainText, String key)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            var inputBytes = encoding.GetBytes(plainText);
            var keyBytes = encoding.GetBytes(key);
            //直接使用框架中已经封装的加密算法
            var hash = new HMACSHA1(keyBytes);
            var temp = hash.ComputeHash(inputBytes);
            // Uses the same encoding as hmacSha256 and gives 40 hex characters for the 20-byte
            // SHA-1 digest.
            return BitConverter.ToString(temp).Replace("-", string.Empty);

        }

        public string getUsername()
        {
            return username;
        }

        public string getPassword()
        {
            return password;
        }

        public string getClientid()
        {
            return clientid;
        }

        public bool calculate(string clientidInput,string productKey,string deviceName,string deviceSecret)
        {
            // When productKey, deviceName or deviceSecret is null, this returns false and leaves
            // any earlier credentials unchanged. A null clientidInput is concatenated as an empty
            // string.
            if (productKey == null || deviceName == null || deviceSecret == null)
            {
                return false;
            }
            username = deviceName + "&" + productKey;
            // For clientidInput "c1", deviceName "d1" and productKey "p1", the signed text is
            // "clientIdc1deviceNamed1productKeyp1", keyed by deviceSecret. The username for those
            // values becomes "d1&p1".
            string ret = "clientId" + clientidInput + "deviceName" + deviceName + "productKey" + productKey;
            password = hmacSha1(ret, deviceSecret);

            // The suffix names signmethod=hmacsha1, which matches the hmacSha1 call used to make
            // the password.
            clientid = clientidInput + "|securemode=3,signmethod=hmacsha1|";
            return true;
        }

        public static string RegionConver(string regionstr)
        {
            // A null or unlisted label gives an empty string. RegionBack is the exact inverse, so
            // a round trip returns any listed value unchanged.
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
            }
            return "";
        }
        public static string RegionBack(string regionID)
        {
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
            }
            return "";
        }
    }
}
