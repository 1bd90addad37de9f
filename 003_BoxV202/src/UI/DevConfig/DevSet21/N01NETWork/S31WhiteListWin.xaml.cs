/*
 * Modal editor for the LAN whitelist of a NetWork object. WhiteListIP is a colon-separated string:
 * it is parsed into WhiteIpList, which is shown in the list box. Add and delete change only that
 * list and then rebind the box. Nothing reaches NetParamObj until Save, which joins the list back
 * with ':' and stores the switch state in IsWhiteList. Cancel or the close square therefore drop
 * all edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// S31WhiteListWin.xaml 的交互逻辑
    /// </summary>
    public partial class S31WhiteListWin : Window
    {
        /// <summary>
        /// Same instance the caller holds, so Save's changes are visible to the page that opened
        /// this window.
        /// </summary>
        private NetWork NetParamObj;   
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) { return; }
            this.lbTitle.Content = "LAN whitelist configuration";//局域网白名单配置
            this.lbhint1.Content = "Whitelist list:";//白名单列表：            
            this.btnDelete.Content = "Delete selection";//删除所选
            this.btnAdd.Content = "Add";//添加
            this.btnCancel.Content = "Cancel";//取消
            this.btnSave.Content = "Save";//保存
            this.SwbtnEnable.TextLeft = "Enable whitelist";//启用白名单
            this.SwbtnEnable.TextRight = "Disable whitelist";//关闭白名单
            this.tbxhint.Text = "Tip: After disabling the whitelist, all devices are allowed to connect to the Internet." +
                " After enabling the whitelist, only the devices in the whitelist are allowed to connect to the Internet.";//提示：禁用白名单后，允许所有设备连接上网。
                                                                                                                          //启用白名单后，仅允许白名单中的设备连接上网。                      
        }

        /// <summary>
        /// Working copy of the whitelist; it holds only entries that pass StringFormat.IsIPV4.
        /// </summary>
        private List<string> WhiteIpList = new List<string>(); //白名单列表
        public S31WhiteListWin(NetWork netparam)
        {
            InitializeComponent();
            NetParamObj = netparam;
            LanguangeHint();
            LoadConfigInfo();
        }

        private void LoadConfigInfo()
        {
            // The add box starts with the LAN IP as an editable starting value.
            ipxNewIp.IPAddress = NetParamObj.IPLan;
            string[] ips = NetParamObj.WhiteListIP.Split(':');
            foreach (string whitem in ips)
            {
                if (StringFormat.IsIPV4(whitem.Trim()))
                    WhiteIpList.Add(whitem.Trim());
            }
            lbxWhiteList.ItemsSource = WhiteIpList;
            // With the whitelist off, the edit grid is locked, yet Save still writes the current
            // list back.
            if (!NetParamObj.IsWhiteList)
            {
                SwbtnEnable.Status = 2;
                gridEdit.IsEnabled = false;
            }
        }
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed; the empty catch swallows
                // that.
                DragMove();
            }
            catch { }
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// Keeps the edit grid enabled only while the switch reports ShowStatue true.
        /// </summary>
        private void SwbtnEnable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SwbtnEnable.ShowStatue)
                gridEdit.IsEnabled = true;
            else
                gridEdit.IsEnabled = false;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty selection throws, and the catch below shows the hint message.
                if (lbxWhiteList.SelectedItems.Count < 1)
                    throw new Exception("请先在左侧列表中选择要删除的IP地址");
                foreach(Object selitem in lbxWhiteList.SelectedItems)
                {
                    // Remove drops the first matching string; btnAdd_Click rejects duplicates, so
                    // one match is all there is.
                    WhiteIpList.Remove(selitem.ToString());
                }
                // List<string> raises no change notifications, so the ItemsSource is cleared and
                // set again to make the ListBox re-read the list.
                lbxWhiteList.ItemsSource = null;
                lbxWhiteList.ItemsSource = WhiteIpList;
                MsgHint.Show("删除成功！");
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
           
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!StringFormat.IsIPV4(ipxNewIp.IPAddress))
                    throw new Exception("IP地址不符合规范！");
                // An exact string match, so the same address is never stored twice.
                if (WhiteIpList.Contains(ipxNewIp.IPAddress))
                    throw new Exception("该IP地址已在白名单列表中！");
                WhiteIpList.Add(ipxNewIp.IPAddress);
                lbxWhiteList.ItemsSource = null;
                lbxWhiteList.ItemsSource = WhiteIpList;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ips = "";
                foreach(string item in WhiteIpList)
                {
                    ips += item.ToString() + ":";
                }
                if ((ips.Length >= 1) && (ips[ips.Length - 1] == ':'))
                    ips =ips.Remove(ips.Length - 1,1);
                NetParamObj.WhiteListIP = ips;
                // The enable flag follows the switch's current ShowStatue when Save is pressed.
                if (SwbtnEnable.ShowStatue)
                    NetParamObj.IsWhiteList = true;
                else
                    NetParamObj.IsWhiteList = false;

                MsgHint.Show(MLanguage.Switch("保存成功！", "Save Succed！"));
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
