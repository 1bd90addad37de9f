/*
 * Keeps the online state of every device in UserDoc's lists up to date and reads details for the
 * selected device. StartDevRfThread runs RefushDevStatue on a background thread. About every ten
 * seconds it sends all DevIDs through a UDP online check and marks each device online or offline;
 * after three failed checks in a row it marks every device offline. On each pass it also reads the
 * selected device once that device is online and not yet read, either over XNet or by handing it
 * to MqttBaseInfo. StopDevRfThread ends the loop, replaces the singleton and disposes the MQTT
 * helper.
 */
using BoxV2_02.Resource.Style.TreeViewStyle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BoxV2_02.Business
{
    public class RfhThread
    {
        private static RfhThread _init;
        private XNetClient.XNet XNetObjAlive;
        /// <summary>
        /// Kept so StopDevRfThread can abort the thread.
        /// </summary>
        private Thread ActiveDevTh;
        /// <summary>
        /// 初始化操作缓存
        /// </summary>
        public static RfhThread Init
        {
            set
            {
                _init = value;
            }
            get
            {
                if (_init == null)
                {
                    _init = new RfhThread();
                    // An XNet constructor failure is ignored and leaves XNetObjAlive null.
                    try
                    {
                        _init.XNetObjAlive = new XNetClient.XNet();
                    }
                    catch
                    {
                    }
                }
                return _init;
            }
        }
        /// <summary>
        /// Checked by the refresh loop before each pass; once it is true the loop ends.
        /// </summary>
        private bool IsThreadExit = false;
        /// <summary>
        /// 当前的在线设备数量
        /// </summary>
        public int OnLineNum { get; set; }
        /// <summary>
        /// 重新启动搜索程序
        /// </summary>
        public bool IsReStartUDP { get; set; }
        /// <summary>
        /// 启动刷新线程
        /// </summary>
        public void StartDevRfThread()
        {
            try
            {
                ActiveDevTh = new Thread(new ThreadStart(RefushDevStatue));
                ActiveDevTh.IsBackground = true;
                ActiveDevTh.Start();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 停止线程
        /// </summary>
        public void StopDevRfThread()
        {
            // The flag is set before Abort, so the loop also ends on its own if Abort fails or
            // ActiveDevTh was never started.
            IsThreadExit = true;
            try
            {
                ActiveDevTh.Abort();
            }
            catch
            {
            }
            // The new instance has IsThreadExit false, so a later StartDevRfThread can run again;
            // this old instance keeps its flag set.
            Init = new RfhThread();
            MqttBaseInfo.Init.Dispose();
        }
        /// <summary>
        /// 暂停对设备的刷新
        /// </summary>
        public bool ShaoHouExit { get; set; }
        /// <summary>
        /// 当前选中的设备
        /// </summary>
        public DevListMode selectDevice { get; set; }
        /// <summary>
        /// 读取设备信息
        /// </summary>
        /// <param name="devobj"></param>
        public static void ReadDevInfo(DevListMode devobj)
        {
            try
            {
                if (devobj != null)
                {
                    try
                    {
                        // Up to two attempts to open the link. Types other than ABox and PLC are
                        // marked read at once, with no traffic. If the second attempt fails, the
                        // device is marked offline and no registers are read.
                        for (int i = 0; i < 2; i++)
                        {
                            try
                            {
                                if (devobj.DeviceType == "ABox" || devobj.DeviceType == "PLC")
                                {
                                    XNetComm.Init.MainCom.ButldRemoteLink(devobj.DevID, devobj.DevPassWord, 1500);
                                    devobj.DeviceInfo = XNetComm.Init.MainCom.FindDevice(0xF0, devobj.DevID);
                                    break;
                                }
                                else
                                {
                                    devobj.IsRead = true;
                                    return;
                                }
                            }
                            catch
                            {
                            }
                            if (i == 1)
                            {
                                devobj.IsLine = false;
                                return;
                            }
                        }
                        // Up to three attempts to read the model and version registers; the method
                        // returns on the first success.
                        for (int i = 0; i < 3; i++)
                        {
                            try
                            {
                                if (devobj.DeviceType == "ABox")
                                {
                                    XNetComm.Init.MainCom.ReadRegs_Remote(devobj.DevID, XNetClient.XNetRegs.D_32,7, devobj.ModelReg);
                                    XNetComm.Init.MainCom.ReadRegs_Remote(devobj.DevID, XNetClient.XNetRegs.D_32, 105, devobj.versionRegs);
                                    devobj.IsRead = true;
                                    return;
                                }
                                else if (devobj.DeviceType == "PLC")
                                {
                                    XNetComm.Init.MainCom.ReadRegs_Remote(devobj.DevID, XNetClient.XNetRegs.D_32, 24, devobj.versionRegs);
                                    devobj.IsRead = true;
                                    return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            // Reached when devobj is null or all three register reads failed. The shared XNet
            // object is closed and replaced so the next caller starts from a new connection.
            try
            {
                try
                {
                    XNetComm.Init.MainCom.CloseXNet();
                }
                catch
                {
                }
                XNetComm.Init.MainCom = new XNetClient.XNet();
            }
            catch
            { }
        }
        /// <summary>
        /// 刷新设备状态
        /// </summary>
        public void RefushDevStatue()
        {
            // Starting at today's midnight makes the first pass see more than six seconds elapsed
            // and run a check at once, unless it runs in the first seconds after midnight.
            DateTime LastUdpTime = System.DateTime.Today;
            List<string> onlinelists = new List<string>();
            // Counts failed online checks in a row; any success resets it to 0.
            int errnum = 0;
            UdpCheckOnLine UdpObj = null;
            // Read once, so a change of server address takes effect only when the thread restarts.
            string serveraddr = GlbObj.Init.GetXNetServerAddress();
            Dictionary<string, OnLineDevice> dicOnlineDevice = new Dictionary<string, OnLineDevice>();
            try
            {
            while (!IsThreadExit)
            {
                try
                {
                    if (UdpObj == null)
                    {
                        try
                        {
                            UdpObj = new UdpCheckOnLine(serveraddr, 602);
                        }
                        catch (Exception ex1)
                        {
                            // Only this host-lookup failure text marks all devices offline and
                            // waits a second; other construction errors simply retry on the next
                            // pass.
                            if (ex1.Message.Contains("不知道这样的主机"))
                            {
                                ResetAllDevice();
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    else
                    {
                        // While ShaoHouExit is true, online checks and the failure count are
                        // skipped, but the 5-second sleep and the selected-device read below still
                        // run.
                        if (!ShaoHouExit)
                        {
                            // With the 5-second sleep below, a check runs on every second pass:
                            // one at 0 s, none at about 5 s (5 is not above 6), and the next at
                            // about 10 s.
                            if ((System.DateTime.Now - LastUdpTime).TotalSeconds > 6)
                            {
                                LastUdpTime = System.DateTime.Now;
                                onlinelists.Clear();
                                // Collects the DevID of every device under every group in
                                // DefaultList.
                                for (int i = UserDoc.Init.DefaultList.Count - 1; i >= 0; i--)
                                {
                                    DevListMode mt = UserDoc.Init.DefaultList[i];
                                    for (int j = mt.DeviceList.Count - 1; j >= 0; j--)
                                    {
                                        DevListMode sdev = mt.DeviceList[j];
                                        onlinelists.Add(sdev.DevID);
                                    }
                                }
                                try
                                {
                                    ResultOnLine res = UdpObj.CheckOnLineListLarge(onlinelists);
                                    if (res.ResultCode == OnLineCode.Success)
                                    {
                                        // Rebuilt from the latest reply. A DevID reported twice
                                        // makes Add throw, which the catch counts as a failed
                                        // check.
                                        dicOnlineDevice.Clear();
                                        foreach (OnLineDevice devobj in res.OnLineList)
                                        {
                                            dicOnlineDevice.Add(devobj.DeviceID, devobj);
                                        }
                                        errnum = 0;
                                        OnLineNum = res.OnLineList.Count;
                                        for (int i = UserDoc.Init.DefaultList.Count - 1; i >= 0; i--)
                                        {
                                            DevListMode mt = UserDoc.Init.DefaultList[i];
                                            for (int j = mt.DeviceList.Count - 1; j >= 0; j--)
                                            {
                                                DevListMode sdev = mt.DeviceList[j];
                                                if (dicOnlineDevice.ContainsKey(sdev.DevID))
                                                {
                                                    // Online devices get fresh OnLineInfo, which later
                                                    // decides XNet versus MQTT, and ErrorNum is reset to
                                                    // 0 so a failed selected-device read can be tried
                                                    // again.
                                                    sdev.IsLine = true;
                                                    sdev.OnLineInfo = dicOnlineDevice[sdev.DevID];
                                                    sdev.ErrorNum = 0;
                                                }
                                                else
                                                {
                                                    sdev.IsLine = false;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        errnum++;
                                        // Only a timeout discards the UDP checker, so the next
                                        // pass creates a new one; other failure codes keep it.
                                        if (res.ResultCode == OnLineCode.TimeOut)
                                        {
                                            UdpObj.Dispose();
                                            UdpObj = null;
                                        }
                                    }
                                }
                                catch
                                {
                                    errnum++;
                                }
                            }
                            // Stays true until a check succeeds, so every pass in the meantime
                            // marks all devices offline again.
                            if (errnum >= 3)
                            {
                                ResetAllDevice();
                            }
                        }
                        Thread.Sleep(5000);
                        // The selected device is read only while it is online, unread and carries
                        // online info from a check.
                        if (selectDevice != null && selectDevice.IsLine && !selectDevice.IsRead && selectDevice.OnLineInfo != null)
                        {
                            // XNet reads stop after two failures in a row, until the next
                            // successful online check resets ErrorNum.
                            if (selectDevice.OnLineInfo.IsXnet && selectDevice.ErrorNum < 2)
                            {
                                try
                                {
                                    Thread.Sleep(100);
                                    try
                                    {
                                        // The shared XNet object is closed and replaced before
                                        // each attempt, so the link is built on a new connection.
                                        XNetComm.Init.MainCom.CloseXNet();
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        XNetComm.Init.MainCom = new XNetClient.XNet();
                                    }
                                    catch (Exception ex1)
                                    {
                                    }
                                    XNetComm.Init.MainCom.ButldRemoteLink(selectDevice.DevID, selectDevice.DevPassWord, 2500);
                                    // FindDevice runs here and again inside ReadDevInfo, which
                                    // also opens the link a second time before reading registers.
                                    selectDevice.DeviceInfo = XNetComm.Init.MainCom.FindDevice(0xF0, selectDevice.DevID);
                                    ReadDevInfo(selectDevice);
                                    selectDevice.ErrorNum = 0;
                                }
                                catch (Exception ex1)
                                {
                                    // A password error, in Chinese or English text, stops retries:
                                    // IsRead becomes true and ErrorResult is set to 1, the same
                                    // value used for the MQTT password mismatch below.
                                    if (ex1.Message.Contains("密码") || ex1.Message.ToLower().Contains("password"))
                                    {
                                        selectDevice.IsRead = true;
                                        selectDevice.ErrorResult = 1;
                                    }
                                    selectDevice.ErrorNum++;
                                }
                            }
                            //Mqtt协议
                            if (!selectDevice.OnLineInfo.IsXnet)
                            {
                                // For non-XNet devices, the stored password is compared with the
                                // one from the online check; on a mismatch the device is not
                                // queued.
                                if (selectDevice.DevPassWord != selectDevice.OnLineInfo.Password)
                                {
                                    selectDevice.IsRead = true;
                                    selectDevice.ErrorResult = 1;
                                }
                                else
                                {
                                    // For protocol "00" this only queues the device. IsRead turns
                                    // true later in the MQTT callback, and until then each pass
                                    // calls this again, which the queue ignores as a duplicate.
                                    MqttBaseInfo.Init.ReadBaseInfoByMqtt(selectDevice);//如果是V2的设备通过MQTT的方式读取
                                }
                            }
                        }

                        // Set from outside to force a new UDP checker on the next pass.
                        if (IsReStartUDP)
                        {
                            IsReStartUDP = false;
                            try
                            {
                                UdpObj.Dispose();
                            }
                            catch { }
                            UdpObj = null;
                        }
                    }
                }
                catch (Exception ex1)
                {
                }
            }
            }
            finally
            {
                // Releases the checker however the loop ends, including by thread abort.
                try
                {
                    if (UdpObj != null)
                    {
                        UdpObj.Dispose();
                    }
                }
                catch { }
                UdpObj = null;
            }
        }
        /// <summary>
        /// 重置全部设备在线状态为离线
        /// </summary>
        private void ResetAllDevice()
        {
            try
            {
                // Only the online flag is cleared; OnLineInfo and the read state are left as they
                // were.
                for (int i = UserDoc.Init.DefaultList.Count - 1; i >= 0; i--)
                {
                    DevListMode mt = UserDoc.Init.DefaultList[i];
                    for (int j = mt.DeviceList.Count - 1; j >= 0; j--)
                    {
                        DevListMode sdev = mt.DeviceList[j];
                        sdev.IsLine = false;
                    }
                }
            }
            catch { }
        }
    }
}
