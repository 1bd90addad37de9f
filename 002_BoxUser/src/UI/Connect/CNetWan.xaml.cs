/*
 * Lets the user connect to a remote device by ID and password, using a device history kept as XML
 * in the shared user config. On load the history fills a drop-down, and choosing an entry copies
 * its ID and password into the inputs. The delete label removes the entry for the current ID and
 * saves the config. The connect button checks the ID length, the online state and the password
 * through ConnectBefore, then connects and records the pair in the config and history. After that
 * it closes the hosting window. ReadSysRegByXnet rebuilds the XNet link and reads version
 * registers into shared globals.
 */
using static BoxUser.UI.SingleMode;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using BoxUser.UI;
using XNetClient;

namespace BoxUser.UI.Connect
{
    /// <summary>
    /// CNetWan.xaml 的交互逻辑
    /// </summary>
    public partial class CNetWan : Page
    {
        public CNetWan()
        {
            this.InitializeComponent();

            // Captions are set in code, with Chinese or English text picked once at construction.
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while reading the history, such as a Device node without a DevID
            // attribute, is shown to the user and does not stop the page from loading.
            try
            {
                refreshHDevList();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void refreshHDevList()
        {
            // Clearing first makes repeated calls rebuild the list instead of adding duplicates.
            // Only child nodes named Device with a non-empty DevID are listed, in document order.
            cmbxDevIDList.Items.Clear();
            if (BasePublicLib.Data.ParamLoad.Init.DeviceHistory != null)
            {
                foreach (XmlNode xml in BasePublicLib.Data.ParamLoad.Init.DeviceHistory.ChildNodes)
                {
                    if (xml.Name == "Device")
                    {
                        string DevID = xml.Attributes["DevID"].Value;
                        if (DevID != "")
                            cmbxDevIDList.Items.Add(DevID);
                    }
                }
            }
        }

        private void CmbxDevIDList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception, for example an empty selection after the list is cleared, is
            // swallowed and leaves the inputs unchanged.
            try
            {
                if (BasePublicLib.Data.ParamLoad.Init.DeviceHistory != null)
                {
                    // Copies the ID and stored password of the first history node whose DevID
                    // equals the chosen entry. Unlike the list fill, this loop does not filter on
                    // the node name.
                    foreach (XmlNode xml in BasePublicLib.Data.ParamLoad.Init.DeviceHistory.ChildNodes)
                    {
                        {
                            string DevID = xml.Attributes["DevID"].Value;
                            if (DevID == cmbxDevIDList.SelectedValue.ToString())
                            {
                                boxDevID.DeviceID = xml.Attributes["DevID"].Value;
                                tbxDevPwd.Text = xml.Attributes["DevPwd"].Value;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private void lbDelHDev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens unless the user confirms with OK.
                if (MsgHint.Show(MLanguage.Switch("是否确认删除该设备信息", "Confirm whether to delete the device history"), MLanguage.Switch("删除提示", "Delete"), MessageBoxButton.OKCancel))
                {
                    if (BasePublicLib.Data.ParamLoad.Init.DeviceHistory != null)
                    {
                        foreach (XmlNode xml in BasePublicLib.Data.ParamLoad.Init.DeviceHistory.ChildNodes)
                        {
                            {
                                string DevID = xml.Attributes["DevID"].Value;
                                if (DevID == boxDevID.DeviceID)
                                {
                                    // Only the first node with a matching DevID is removed. The
                                    // break right after removal stops the loop over the node list
                                    // that has just changed.
                                    BasePublicLib.Data.ParamLoad.Init.DeviceHistory.RemoveChild(xml);
                                    refreshHDevList();
                                    break;
                                }
                            }
                        }

                        // After deletion the inputs show the first remaining history entry, or are
                        // emptied when none is left. That pair then becomes the saved WAN ID and
                        // password in the user config.
                        if (BasePublicLib.Data.ParamLoad.Init.DeviceHistory.ChildNodes.Count > 0)
                        {
                            XmlNode xmlChild = BasePublicLib.Data.ParamLoad.Init.DeviceHistory.FirstChild;
                            boxDevID.DeviceID = xmlChild.Attributes["DevID"].Value;
                            tbxDevPwd.Text = xmlChild.Attributes["DevPwd"].Value;
                        }
                        else
                        {
                            boxDevID.DeviceID = "";
                            tbxDevPwd.Text = "";
                        }
                        BasePublicLib.Data.ParamLoad.Init.WanDeviceID = boxDevID.DeviceID;
                        BasePublicLib.Data.ParamLoad.Init.DevPassWord = tbxDevPwd.Text;
                        BasePublicLib.Data.ParamLoad.Init.SaveUserConfigXmlDoc();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }

        /// <summary>
        /// 读取系统寄存器
        /// </summary>
        private void ReadSysRegByXnet()
        {
            try
            {
                // Errors from closing the old link are ignored, so a new XNet instance is created
                // even when closing fails. Only a failure to create it becomes the reinstall
                // message.
                try
                {
                    Business.XNetComm.Init.MainCom.CloseXNet();
                }
                catch
                {

                }
                Business.XNetComm.Init.MainCom = new XNet();
            }
            catch
            {
                throw new Exception(MLanguage.Switch("Xnet服务启动异常，\r\n请重新安装XinjeConfigTool"
                    , "Xnet service start exception, \r\n please reinstall PeltaroConfigTool"));
            }

            try
            {
                // Linking, port selection and device search run in this order on the new instance.
                // Any failure is rethrown with a localized connect-failed prefix ahead of the
                // original message.
                Business.XNetComm.Init.MainCom.ButldRemoteLink(boxDevID.DeviceID, tbxDevPwd.Text, 1500);
                Business.XNetComm.Init.MainCom.SetComPort(0xf0);
                Business.XNetComm.Init.MainCom.FindDevice(0xf0, boxDevID.DeviceID);
             
            }
            catch (Exception ecp)
            {
                throw new Exception(MLanguage.Switch("连接设备失败 \r\n", "Connected device fail: \r\n") + ecp.Message);
            }
            ////-------------读取系统寄存器-----
            try
            {
                ushort[] SysRegs = new ushort[4];
                ushort[] TypeRegs = new ushort[1];
                // The two remote reads put four words into SysRegs and one into TypeRegs.
                // TypeRegs[0] becomes DevType, and SysRegs 0 to 3 become the hardware version and
                // the three software version parts, in that order.
                Business.XNetComm.Init.MainCom.ReadRegs_Remote(boxDevID.DeviceID, (XNetRegs)131, 105, SysRegs);
                Business.XNetComm.Init.MainCom.ReadRegs_Remote(boxDevID.DeviceID, (XNetRegs)131, 10, TypeRegs);
                Business.GlbObj.Init.DevType = TypeRegs[0];
                Business.GlbObj.Init.HardVersion = SysRegs[0];
                Business.GlbObj.Init.SoftVersion1 = SysRegs[1];
                Business.GlbObj.Init.SoftVersion2 = SysRegs[2];
                Business.GlbObj.Init.SoftVersion3 = SysRegs[3];
            }
            catch (Exception ecp)
            {
                throw new Exception(MLanguage.Switch("读取版本信息失败 \r\n", "Failed to read version information\r\n") + ecp.Message);
            }
        }

        /// <summary>
        /// Checks the typed credentials before any connection is made and returns the online record
        /// to connect with. Each failed check throws with a message for the user.
        /// </summary>
        private OnlineCheckClient.DeviceInfo ConnectBefore()
        {
            // Device IDs must be exactly 17 characters, so any other length is rejected before the
            // online query.
            if (boxDevID.DeviceID.Length != 17)
                throw new Exception("设备ID长度不正确，请填写正确的设备ID");

            List<string> devlist = new List<string>();
            devlist.Add(boxDevID.DeviceID);
            OnlineCheckClient.OnlineResult result = Business.GlbObj.Init.OnlineCheckObj.QueryOnlineInfo(devlist);
            if (!result.IsSuccess)
                throw new Exception("设备在线状态异常：" + result.Message);

            OnlineCheckClient.DeviceInfo onlineinfo;
            // TryGetValue leaves onlineinfo null when the reply lacks this ID, and the next check
            // treats that the same as offline. Only State 1 counts as online.
            result.Content.TryGetValue(boxDevID.DeviceID, out onlineinfo);

            //设备离线
            if (onlineinfo == null || onlineinfo.State != 1)
                throw new Exception("设备不在线，请检查设备网络状态！");

            // For type 0 the typed password is written into the returned record and used to
            // connect. For any other type the record's password must equal the typed text exactly.
            if (onlineinfo.Type == 0) //设备类型为 ABox
            {
                onlineinfo.Password = tbxDevPwd.Text;
            }
            else
            {
                if (onlineinfo.Password != tbxDevPwd.Text)
                    throw new Exception(MLanguage.Switch("设备密码错误！", "Device password error"));
            }
            return onlineinfo;
        }

        private void BtnCNetDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsRemote is set before the checks, so it stays true even when a check below
                // throws.
                Business.GlbObj.Init.IsRemote = true;

                //验证
                OnlineCheckClient.DeviceInfo onlineinfo = ConnectBefore();

                // The ID and password are saved to the config and history only after this call
                // returns without an exception.
                Business.ConnectDevice.ConnectDeviceRemote(null, onlineinfo, true);

                BasePublicLib.Data.ParamLoad.Init.WanDeviceID = onlineinfo.ID;
                BasePublicLib.Data.ParamLoad.Init.DevPassWord = onlineinfo.Password;
                BasePublicLib.Data.ParamLoad.Init.RefrushDevHisList(onlineinfo.ID, onlineinfo.Password);
                BasePublicLib.Data.ParamLoad.Init.SaveUserConfigXmlDoc();

                WinSelf.IsReallyExit = false;
                WinSelf.Close();
            }
            catch (Exception ecp)
            {
                // Every failure, whether from the checks or the connection, ends here as a message
                // box and leaves the page open with the inputs unchanged.
                MsgHint.Show(ecp.Message);
            }
        }
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbDevID.Content = "设备ID：";
                this.lbDevPwd.Content = "密码：";
                this.btnCNetDev.Content = "连接设备";
                this.lbDelHDev.Content = "删除此设备历史记录";
            }
            else
            {
                this.lbDevID.Content = "Device ID：";
                this.lbDevPwd.Content = "Password：";
                this.btnCNetDev.Content = "Connected Device";
                this.lbDelHDev.Content = "Delete this device history";
            }
        }
    }
}
