/*
 * Holds four flat VPN values, gateway, mask and a start and end IP, as unchecked strings read from
 * and written to top-level keys of one JSON section. SaveConfigInfo empties the old section object
 * and puts the object built by CreatConfigJson in its place under the same parent property.
 */
using Newtonsoft.Json.Linq;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    public class VpnInfo
    {
        private string _vpngate;
        public string VPNGate
        {
            get{return _vpngate;}
            set{_vpngate = value;}
        }

        private string _vpnmask;
        public string VPNMask
        {
            get { return _vpnmask; }
            set { _vpnmask = value; }
        }

        private string _startip;
        public string StartIp
        {
            get { return _startip; }
            set { _startip = value; }
        }

        private string _endip;
        public string EndIp
        {
            get { return _endip; }
            set { _endip = value; }
        }

        /// <summary>
        /// All four keys must be present, or the ToString call on the missing token throws
        /// NullReferenceException.
        /// </summary>
        public void LoadJsonInfo(JObject jsobj)
        {
            VPNGate = jsobj["VPNGate"].ToString();
            VPNMask = jsobj["VPNMask"].ToString();
            StartIp = jsobj["StartIp"].ToString();
            EndIp = jsobj["EndIp"].ToString();
        }

        /// <summary>
        /// jsobj must be a property's value inside the document; afterwards it is empty and
        /// detached, and the new section sits under that parent property.
        /// </summary>
        public void SaveConfigInfo(JObject jsobj)
        {
            //修改Json文档  先删除原有配置，再写入新的配置
            JProperty jp = jsobj.Parent as JProperty;
            (jp.Value as JObject).RemoveAll();
            jp.Value = CreatConfigJson();
        }

        /// <summary>
        /// Writes the keys in the fixed order VPNGate, VPNMask, StartIp, EndIp, and any other keys
        /// the old section held are lost.
        /// </summary>
        private JObject CreatConfigJson()
        {
            JProperty vVPNGate = new JProperty("VPNGate", VPNGate);
            JProperty vVPNMask = new JProperty("VPNMask", VPNMask);
            JProperty vStartIp = new JProperty("StartIp", StartIp);
            JProperty vEndIp = new JProperty("EndIp", EndIp);
            JObject vJsonObj = new JObject();
            vJsonObj.Add(vVPNGate);
            vJsonObj.Add(vVPNMask);
            vJsonObj.Add(vStartIp);
            vJsonObj.Add(vEndIp);
            return vJsonObj;
        }
    }
}
