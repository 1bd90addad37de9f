/*
 * Collects SIM card data for the user's devices by combining live MQTT device reports with the IoT
 * card service. RefreshDevBaseInfo must run first. It rebuilds the static per-device maps from
 * UserDoc and subscribes to each device's Deviceinfo topic. It then waits three seconds while
 * MqttReciveMsg stores each reply in UserDevBase, and queries all reported ICCIDs in one request.
 * QueryCardInfoByTeam and QueryCardInfoById reuse those maps for a fresh card query on a subset.
 * Every method returns SimCardShow rows built through LoadCardInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BoxV2_02.Resource.Style.TreeViewStyle;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BasePublicLib.Data;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.Business
{
    class MqttWithIotCard
    {
        /// <summary>
        /// Only the MQTT callback takes this lock when it writes. The other methods read and write
        /// the maps without it.
        /// </summary>
        private static object UserLock = new object();
        //创建界面静态数据
        public static Dictionary<string, ABoxBase> UserDevBase = new Dictionary<string, ABoxBase>();
        /// <summary>
        /// Read with the indexer by device id, so a device id used for a lookup must have been
        /// added here by the last RefreshDevBaseInfo.
        /// </summary>
        private static Dictionary<string, string> DevIdWithName = new Dictionary<string, string>();
        private static Dictionary<string, string> DevIdWithIccid = new Dictionary<string, string>();
        private static Dictionary<string, DevListMode> DevIdWithDev = new Dictionary<string, DevListMode>();


        public static List<SimCardShow> RefreshDevBaseInfo()
        {
            // Clearing all four maps lets Add be used below. A device id listed twice across teams
            // makes Add throw.
            UserDevBase.Clear();
            DevIdWithName.Clear();
            DevIdWithIccid.Clear();
            DevIdWithDev.Clear();

            List<string> devidandpasswordall = new List<string>();

            foreach (var teams in UserDoc.Init.DefaultList)
            {

                foreach (var devs in teams.DeviceList)
                {
                    // The topic prefix is the id and password joined directly, e.g. id "A1" with
                    // password "p" gives the topic "A1p/Deviceinfo".
                    devidandpasswordall.Add(devs.DevID + devs.DevPassWord);
                    // A null placeholder until an MQTT reply replaces it. Devices that do not
                    // answer in time stay null and are listed without card data.
                    UserDevBase.Add(devs.DevID, null);
                    DevIdWithName.Add(devs.DevID, devs.DevName);
                    DevIdWithIccid.Add(devs.DevID, "");
                    DevIdWithDev.Add(devs.DevID, devs);
                }
            }

            MqttComObj minfoobj = new MqttComObj();
            minfoobj.Client = new MqttClient(ParamLoad.Init.MqttHost, ParamLoad.Init.MqttPort, false, null, null, MqttSslProtocols.None);
            minfoobj.Client.Connect("", "MQTT_USERNAME", "MQTT_PASSWORD");
            // The handler is attached before any Subscribe, so replies to the first subscription
            // are not missed.
            minfoobj.Client.MqttMsgPublishReceived += MqttReciveMsg;
            byte[] Qos = new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE };

            foreach (string devstr in devidandpasswordall)
            {
                string[] topics = new string[] { devstr + @"/Deviceinfo" };
                minfoobj.Client.Subscribe(topics, Qos);
            }
            // This fixed 3-second wait is the only window for device replies. Replies arriving
            // later are not waited for before the card query.
            System.Threading.Thread.Sleep(3000);
            minfoobj.Dispose();

            //统一刷新卡号信息
            HashSet<string> iccidlist = new HashSet<string>();
            foreach (var dev in UserDevBase)
            {
                if (dev.Value != null && !string.IsNullOrEmpty(dev.Value.Iccid))
                {
                    iccidlist.Add(dev.Value.Iccid);
                }
            }
            // One request covers all devices, and the HashSet merges devices sharing a card. With
            // no ICCIDs reported, QueryCardInfo returns empty without connecting.
            var cardtmp = IotCardClient.QueryCardInfo(iccidlist);

            foreach (var dev in UserDevBase)
            {
                if (dev.Value != null && !string.IsNullOrEmpty(dev.Value.Iccid))
                {
                    // Results are matched by ICCID against QueryCardInfo's QueryId keys. A card
                    // missing from the reply leaves IotCardObj null.
                    dev.Value.IotCardObj = cardtmp.ContainsKey(dev.Value.Iccid) ? cardtmp[dev.Value.Iccid] : null;
                    DevIdWithIccid[dev.Key] = dev.Value.Iccid;
                }
            }
            List<SimCardShow> showsource = new List<SimCardShow>();
            foreach (var dev in UserDevBase)
            {
                if (dev.Value != null && !string.IsNullOrEmpty(dev.Value.Iccid))
                {
                    var iccidtmp = dev.Value.IotCardObj;
                    SimCardShow simshowss = new SimCardShow();
                    simshowss.LoadCardInfo(iccidtmp, dev.Key, DevIdWithName[dev.Key]);
                    showsource.Add(simshowss);
                }
                else
                {
                    SimCardShow simshowss = new SimCardShow();
                    simshowss.LoadCardInfo(null, dev.Key, DevIdWithName[dev.Key]);
                    showsource.Add(simshowss);
                }
            }
            //更新显示内容
            return showsource;
        }

        /// <summary>
        /// Runs on the MQTT client's event thread. Any bad message, missing key or parse error is
        /// swallowed, so that device's entry keeps its previous value.
        /// </summary>
        private static void MqttReciveMsg(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                if (!e.Topic.Contains("Deviceinfo"))
                    return;
                string jsonstr = Encoding.UTF8.GetString(e.Message);
                JObject jobjtmp = JsonConvert.DeserializeObject<JObject>(jsonstr);

                ABoxBase boxbase = new ABoxBase();
                // Replies carry either an HmiInfo or an ABoxInfo block with the same four fields.
                // Whichever is present fills the record.
                if (jobjtmp.ContainsKey("HmiInfo"))
                {
                    boxbase.Iccid = jobjtmp["HmiInfo"]["ICCID"].ToString();
                    boxbase.DeviceType = jobjtmp["HmiInfo"]["DeviceType"].ToString();
                    boxbase.DeviceID = jobjtmp["HmiInfo"]["DeviceID"].ToString();
                    boxbase.SoftVersion = jobjtmp["HmiInfo"]["SoftVersion"].ToString();
                }
                else
                {//视觉模式等其他程序
                    boxbase.Iccid = jobjtmp["ABoxInfo"]["ICCID"].ToString();
                    boxbase.DeviceType = jobjtmp["ABoxInfo"]["DeviceType"].ToString();
                    boxbase.DeviceID = jobjtmp["ABoxInfo"]["DeviceID"].ToString();
                    boxbase.SoftVersion = jobjtmp["ABoxInfo"]["SoftVersion"].ToString();
                }

                lock (UserLock)
                {
                    // Keyed by the DeviceID inside the message, not by the topic, and replaces the
                    // null placeholder.
                    UserDevBase[boxbase.DeviceID] = boxbase;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Selects devices by team name. A device added to UserDoc since the last
        /// RefreshDevBaseInfo is not in UserDevBase, and the indexer throws KeyNotFoundException.
        /// </summary>
        public static List<SimCardShow> QueryCardInfoByTeam(List<string> teaminfo)
        {
            HashSet<string> iccidinfoout = new HashSet<string>();
            Dictionary<string, string> devidwithiccid = new Dictionary<string, string>();
            foreach (var teamitem in UserDoc.Init.DefaultList)
            {
                if (teaminfo.Contains(teamitem.TeamName))
                {
                    foreach (var devitem in teamitem.DeviceList)
                    {
                        devidwithiccid.Add(devitem.DevID, "");
                        ABoxBase boxbase = UserDevBase[devitem.DevID];
                        if (boxbase != null && !string.IsNullOrEmpty(boxbase.Iccid))
                        {
                            iccidinfoout.Add(boxbase.Iccid);
                            devidwithiccid[devitem.DevID] = boxbase.Iccid;
                        }
                    }
                }
            }
            var cardinfo = IotCardClient.QueryCardInfo(iccidinfoout);
            List<SimCardShow> showsource = new List<SimCardShow>();
            // Devices without an ICCID keep "" as their value, so they get a null card unless the
            // reply has a key equal to it.
            foreach (var iccidpair in devidwithiccid)
            {
                SimCardShow simshowss = new SimCardShow();
                Iotcard iotcard = null;

                if (cardinfo.ContainsKey(iccidpair.Value))
                    iotcard = cardinfo[iccidpair.Value];

                simshowss.LoadCardInfo(iotcard, iccidpair.Key, DevIdWithName[iccidpair.Key]);
                showsource.Add(simshowss);
            }
            return showsource;
        }

        /// <summary>
        /// Each entry is treated as a known device id, or else as an ICCID or card number. ICCIDs
        /// and card numbers go into the same query list.
        /// </summary>
        public static List<SimCardShow> QueryCardInfoById(List<string> teaminfo)
        {
            HashSet<string> iccidlist = new HashSet<string>();

            Dictionary<string, SimCardShow> iccidandshowsim = new Dictionary<string, SimCardShow>();
            foreach (var devidens in teaminfo)
            {
                SimCardShow simcardhow = new SimCardShow();
                if (UserDevBase.ContainsKey(devidens))
                {
                    simcardhow.BoxId = devidens;
                    simcardhow.BoxName = DevIdWithName[devidens];
                    ABoxBase boxbase = UserDevBase[devidens];
                    if (boxbase != null && !string.IsNullOrEmpty(boxbase.Iccid))
                    {
                        iccidlist.Add(boxbase.Iccid);
                        // Keyed by ICCID so the reply can be matched. Two devices sharing one
                        // ICCID leave only the later device in the map.
                        iccidandshowsim[boxbase.Iccid] = simcardhow;
                    }
                    else
                    {
                        //卡号是空
                        iccidandshowsim[devidens] = simcardhow;
                    }
                }
                else if (devidens.Length > 17)
                {
                    // An unknown id longer than 17 characters, such as a 20-digit ICCID, is taken
                    // as an ICCID. A shorter one, such as an 11-digit number, is taken as a card
                    // number below.
                    simcardhow.ICCID = devidens;
                    iccidlist.Add(devidens);
                    iccidandshowsim[devidens] = simcardhow;
                }
                else
                {
                    simcardhow.CardNumber = devidens;
                    iccidlist.Add(devidens);
                    iccidandshowsim[devidens] = simcardhow;
                }
            }
            List<SimCardShow> showsimout = new List<SimCardShow>();
            var cardinfo = IotCardClient.QueryCardInfo(iccidlist);
            foreach (var itemiccid in iccidandshowsim)
            {
                // Builds a fresh row rather than filling the stored one, and carries over only
                // BoxId and its name.
                SimCardShow simcardhow = new SimCardShow();

                if (cardinfo.ContainsKey(itemiccid.Key))
                {
                    simcardhow.LoadCardInfo(cardinfo[itemiccid.Key], "--", "--");
                    if (!string.IsNullOrEmpty(itemiccid.Value.BoxId))
                    {
                        simcardhow.BoxId = itemiccid.Value.BoxId;
                        simcardhow.BoxName = DevIdWithName[simcardhow.BoxId];
                    }
                }
                else
                {
                    // With no card found, the key is restored to the field it came from. A device
                    // without an ICCID gets BoxId and BoxName, and other keys get ICCID or
                    // CardNumber by the same 17-character rule.
                    simcardhow.LoadCardInfo(null, "--", "--");
                    if (UserDevBase.ContainsKey(itemiccid.Key))
                    {
                        simcardhow.BoxId = itemiccid.Key;
                        simcardhow.BoxName = DevIdWithName[itemiccid.Key];
                    }
                    else if (itemiccid.Key.Length > 17)
                        simcardhow.ICCID = itemiccid.Key;
                    else
                        simcardhow.CardNumber = itemiccid.Key;
                }
                showsimout.Add(simcardhow);

            }
            return showsimout;
        }

    }
}
