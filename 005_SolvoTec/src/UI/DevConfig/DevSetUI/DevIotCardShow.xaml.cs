/*
 * Shows the SIM card's state and data usage for the box's ICCID by querying a card service and
 * filling labels. RefreshCardInfo is the only path that loads data. After the first successful
 * query, IsRead turns later calls into no-ops. A missing ICCID or a failed query leaves IsRead
 * false, so the next call tries again.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// DevIotCardShow.xaml 的交互逻辑
    /// </summary>
    public partial class DevIotCardShow : Page
    {
        /// <summary>
        /// 读取标志位
        /// </summary>
        public bool IsRead = false;
        /// <summary>
        /// 刷新SIM卡信息
        /// </summary>
        public void RefreshCardInfo()
        {
            try
            {
                if (IsRead == false)
                {
                    // A null or empty ICCID in the config is treated as no card inserted, and the
                    // service is not contacted.
                    if (string.IsNullOrEmpty(Business.ConfigDoc.AboxInfo.Init.Basinfo.Iccid))
                    {
                        if (MLanguage.IsChinese)
                        {

                            tbxIccid.Text = "未检测到SIM卡";
                        }
                        else
                        {
                            tbxIccid.Text = "No SIM card is detected";
                        }
                        hlbMsg.Visibility = System.Windows.Visibility.Hidden;
                        gridinfo.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {

                        // The service takes a set of ICCIDs and returns a dictionary. Only the
                        // first entry is read, so an empty result throws and lands in the catch
                        // with the network message.
                        System.Collections.Generic.HashSet<string> iccids = new System.Collections.Generic.HashSet<string>();
                        iccids.Add(Business.ConfigDoc.AboxInfo.Init.Basinfo.Iccid);
                        System.Collections.Generic.Dictionary<string, Business.Iotcard> result = Business.IotCardClient.QueryCardInfo(iccids);
                        Business.Iotcard iotcard = result.ElementAt(0).Value;
                        //为值赋值，避免刷新数据
                        IsRead = true;
                        // IsRead was set just above, after the query returned, so a failure while
                        // filling the labels below does not cause a re-query.
                        tbxIccid.Text = Business.ConfigDoc.AboxInfo.Init.Basinfo.Iccid;
                        // A card flagged this way gets only the ICCID and a notice; the usage grid
                        // stays hidden.
                        if (iotcard.IsPeltaro == false)
                        {
                            hlbMsg.Visibility = System.Windows.Visibility.Visible;
                            gridinfo.Visibility = System.Windows.Visibility.Hidden;
                            if (MLanguage.IsChinese)
                            {
                                hlbMsg.Content = "非Xinje卡不支持查询业务";
                            }
                            else
                            {
                                hlbMsg.Content = "Non-PELTARO cards do not support the query service";
                            }
                        }
                        else
                        {
                            hlbMsg.Visibility = System.Windows.Visibility.Hidden;
                            gridinfo.Visibility = System.Windows.Visibility.Visible;
                            lbStatue.Content = iotcard.ShowState;
                            // The Show values are displayed as given with " M" appended; no unit
                            // conversion happens here.
                            lbIFlTotal.Content = iotcard.ShowPkgTotalFlow + " M";
                            lbFlUsed.Content = iotcard.ShowPkgUsedFlow + " M";
                            lbFlLeft.Content = iotcard.ShowPkgLeftFlow + " M";
                            lbUsage.Content = iotcard.ShowFlowUsage + " M";
                        }
                    }

                }

            }
            catch (Exception)
            {
                // Reached for any exception, including an empty result. The ICCID is still shown,
                // and IsRead stays false only if the query itself threw.
                tbxIccid.Text = Business.ConfigDoc.AboxInfo.Init.Basinfo.Iccid;
                hlbMsg.Visibility = System.Windows.Visibility.Visible;
                if (MLanguage.IsChinese)
                {
                    hlbMsg.Content = "访问服务器失败，请检查网络状态！";

                }
                else
                {
                    hlbMsg.Content = "Failed to access the server, please check the network status!";
                }
                gridinfo.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// 界面函数设置
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbSiminfo.Content = "SIM卡信息";
            }
            else
            {
                lbSiminfo.Content = "SIM Info";
            }
        }




        /// <summary>
        /// Only sets captions; card data loads only when RefreshCardInfo is called.
        /// </summary>
        public DevIotCardShow()
        {
            InitializeComponent();

            LanguangeHint();
        }
    }
}
