/*
 * Looks up the gateway SIM card's state and data-package figures through IotCardClient and shows
 * them on a page. RefreshCardInfo can be called repeatedly. It queries the service only until one
 * lookup succeeds, then does nothing on later calls. On every path it picks one of three outcomes:
 * the detail grid, a red message, or the message alone when no card or the service fails.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// DevIotCardShow.xaml 的交互逻辑
    /// </summary>
    public partial class DevIotCardShow : Page
    {
        /// <summary>
        /// Set only after a lookup returns a card. While false, each RefreshCardInfo call queries
        /// again, so a missing card or a failed request is retried next time.
        /// </summary>
        public bool IsRead = false;
        public DevIotCardShow()
        {
            InitializeComponent();
            LanguangeHint();
        }


        public void RefreshCardInfo()
        {
            try
            {
                if (IsRead == false)
                {
                    if (string.IsNullOrEmpty(AboxInfo.Init.Basinfo.Iccid))
                    {
                        if (MLanguage.IsChinese)
                        {
                            tbxIccid.Text = "未检测到SIM卡";
                        }
                        else
                        {
                            tbxIccid.Text = "No SIM card is detected";
                        }
                        hlbMsg.Visibility = Visibility.Collapsed;
                        gridinfo.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Sends a one-element set with this card's ICCID and reads the first entry
                        // of the returned dictionary. If the result is empty, ElementAt throws,
                        // and the catch shows the server-failure message with IsRead still false.
                        HashSet<string> rhashset = new HashSet<string>() { AboxInfo.Init.Basinfo.Iccid };
                        Dictionary<string, Iotcard> iccidinfo = IotCardClient.QueryCardInfo(rhashset);
                        Iotcard icinfo = iccidinfo.ElementAt(0).Value;
                        IsRead = true;
                        tbxIccid.Text = AboxInfo.Init.Basinfo.Iccid;
                        // When the card's IsPeltaro flag is false, only the message is shown and
                        // the figures stay hidden.
                        if (icinfo.IsPeltaro == false)
                        {
                            hlbMsg.Visibility = Visibility.Visible;
                            gridinfo.Visibility = Visibility.Collapsed;
                            if (MLanguage.IsChinese)
                            {
                                hlbMsg.Content = "非原厂卡不支持查询业务";
                            }
                            else
                            {
                                hlbMsg.Content = "Non-PELTARO cards do not support the query service";
                            }
                        }
                        else
                        {
                            hlbMsg.Visibility = Visibility.Collapsed;
                            gridinfo.Visibility = Visibility.Visible;
                            lbStatue.Content = icinfo.ShowState;
                            // The service values are shown as they come, with " M" appended.
                            lbIFlTotal.Content = (icinfo.ShowPkgTotalFlow + " M");
                            lbFlUsed.Content = (icinfo.ShowPkgUsedFlow + " M");
                            lbFlLeft.Content = (icinfo.ShowPkgLeftFlow + " M");
                            lbUsage.Content = (icinfo.ShowFlowUsage + " M");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including the service call, still shows the ICCID, hides the grid
                // and shows a network hint. IsRead stays false, so the next call queries again.
                tbxIccid.Text = AboxInfo.Init.Basinfo.Iccid;
                hlbMsg.Visibility = Visibility.Visible;
                if (MLanguage.IsChinese)
                {
                    hlbMsg.Content = "访问服务器失败，请检查网络状态！";
                }
                else
                {
                    hlbMsg.Content = "Failed to access the server, please check the network status!";
                }
                gridinfo.Visibility = Visibility.Collapsed;

            }
        }

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbSiminfo.Content = "SIM卡信息";
                hlbStatue.Content = "卡使用状态：";
                hlbFlTotal.Content = "套餐总用量：";
                hlbFlUsed.Content = "套餐已用量：";
                hlbFlLeft.Content = "套餐剩余量：";
                hlbUsage.Content = "当月使用量：";
            }
            else
            {
                lbSiminfo.Content = "SIM Info";
                hlbStatue.Content = "CardStatus：";
                hlbFlTotal.Content = "TLV：";
                hlbFlUsed.Content = "TUV：";
                hlbFlLeft.Content = "TRV：";
                hlbUsage.Content = "MUU：";
            }
        }
    }
}
