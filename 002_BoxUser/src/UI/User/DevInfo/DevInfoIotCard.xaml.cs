/*
 * Shows a device's SIM card details. StartReadIotcardInfo stores the device and starts a
 * background thread; the thread may ask for the device's base info over MQTT, waits up to about
 * five seconds for it, then queries the card service with the ICCID. The result goes to
 * LoadCardInfo on the UI thread, which makes the page visible and picks one of three displays: no
 * SIM, a card the service does not report on, or the full status and flow figures. IsShow follows
 * the page's visibility and lets the waiting thread give up once the page is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;

namespace BoxUser.UI.User.DevInfo
{
    /// <summary>
    /// DevInfoIotCard.xaml 的交互逻辑
    /// </summary>
    public partial class DevInfoIotCard : Page
    {
        /// <summary>
        /// Set by StartReadIotcardInfo and read by the background thread; a second call replaces it
        /// for any thread still running.
        /// </summary>
        DevListMode SelectDev = null;

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.hlbStatue.Content = "卡使用状态：";
                this.hlbFlTotal.Content = "套餐总用量：";
                this.hlbFlUsed.Content = "套餐已用量：";
                this.hlbFlLeft.Content = "套餐剩余量：";
                this.hlbUsage.Content = "当月使用量：";
            }
            else
            {
                this.hlbStatue.Content = "CardStatus：";
                this.hlbFlTotal.Content = "TLV：";
                this.hlbFlUsed.Content = "TUV：";
                this.hlbFlLeft.Content = "TRV：";
                this.hlbUsage.Content = "MUU：";
            }
        }

        public DevInfoIotCard()
        {
            InitializeComponent();
            // The whole page stays hidden until LoadCardInfo runs, so a read that times out or
            // fails leaves it blank.
            gridroot.Visibility = Visibility.Hidden;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LanguangeHint();
        }

        /// <summary>
        /// Written on the UI thread and read by the polling loop in RefreshIotcardInfoBackground.
        /// </summary>
        Boolean IsShow = true;
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
                IsShow = true;
            else
                IsShow = false;
        }

        public void StartReadIotcardInfo(DevListMode selectdev) 
        {
            SelectDev = selectdev;
            // A background thread does not keep the process alive at exit, and the wait and the
            // card query stay off the UI thread.
            Thread thread = new Thread(RefreshIotcardInfoBackground);
            thread.IsBackground = true;
            thread.Start();
        }

        private void RefreshIotcardInfoBackground() 
        {
            try
            {
               
                // Starts an MQTT read only when the base info has not been read yet and online
                // info exists; otherwise the loop just waits for an earlier read.
                if (!SelectDev.IsRead && SelectDev.OnLineInfo != null)
                    MqttBaseInfo.Init.ReadBaseInfoByMqtt(SelectDev);
                // Polls every 500 ms up to 10 times (about 5 s in all) and stops early once
                // IsReadBefore is set. If the page is hidden during the wait, the thread ends
                // without showing anything.
                for (int i = 0; i < 10; i++)
                {//10超时机制
                    Thread.Sleep(500);
                    if (!IsShow)
                        return;
                    if (SelectDev.IsReadBefore)
                        break;
                }
                // Without base info after the wait, nothing is displayed and the page stays
                // hidden.
                if (!SelectDev.IsReadBefore || SelectDev.BaseInfo == null)
                    return;

                String iccid = SelectDev.BaseInfo.Iccid;
                Iotcard card = new Iotcard();
                if (String.IsNullOrEmpty(iccid))
                {
                    card.ICCID = "";
                }
                else
                {
                    // The query takes a set of ICCIDs; with one ICCID, the first entry of the
                    // result is taken as this card, and its ICCID is set from the value read from
                    // the device.
                    HashSet<String> iccids = new HashSet<String>();
                    iccids.Add(iccid);
                    var cardlist = IotCardClient.QueryCardInfo(iccids);
                    card = cardlist.ElementAt(0).Value;
                    card.ICCID = iccid;
                }
                // Invoke blocks until LoadCardInfo has run on the UI thread, which owns the page's
                // controls.
                Application.Current.Dispatcher.Invoke(() => { LoadCardInfo(card); });
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// An empty ICCID shows the no-SIM text; a card whose IsPeltaro is false shows only
        /// hlbMsg; otherwise the status and the four flow values are shown, each with " M"
        /// appended.
        /// </summary>
        private void LoadCardInfo(Iotcard iotcard) 
        {
            try
            {
                gridroot.Visibility = Visibility.Visible;
                if (String.IsNullOrEmpty(iotcard.ICCID))
                {
                    if (MLanguage.IsChinese)
                        this.tbxIccid.Text = "未检测到SIM卡";
                    else
                        this.tbxIccid.Text = "No SIM card is detected";
                    this.hlbMsg.Visibility = Visibility.Hidden;
                    gridinfo.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbxIccid.Text = iotcard.ICCID;
                    if (!iotcard.IsPeltaro)
                    {
                        this.hlbMsg.Visibility = Visibility.Visible;
                        gridinfo.Visibility = Visibility.Hidden;
                        if (MLanguage.IsChinese)
                            this.hlbMsg.Content = "非信捷卡不支持查询业务";
                        else
                            this.hlbMsg.Content = "Non-PELTARO cards do not support \r\nthe query service";
                    }
                    else
                    {
                        this.hlbMsg.Visibility = Visibility.Hidden;
                        gridinfo.Visibility = Visibility.Visible;
                        lbStatue.Content = iotcard.ShowState;
                        lbIFlTotal.Content = iotcard.ShowPkgTotalFlow + " M";
                        lbFlUsed.Content = iotcard.ShowPkgUsedFlow + " M";
                        lbFlLeft.Content = iotcard.ShowPkgLeftFlow + " M";
                        lbUsage.Content = iotcard.ShowFlowUsage + " M";
                    }
                }
            }
            catch (Exception) { }
        }


    }
}
