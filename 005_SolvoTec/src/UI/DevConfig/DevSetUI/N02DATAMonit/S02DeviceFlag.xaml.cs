/*
 * Lists device connection flags from SysDevFlagData.Init.DevFlagList; each row's LinkIndex and
 * FlagRegValue are bound to the grid. Whenever the page becomes visible, a background thread reads
 * one register per flag at that flag's LinkIndex over TCP and stores the value as text in the row.
 * Hiding the page clears IsMonitor, which ends that pass before its next read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using SolvoTec.Business.ConfigDoc;
using BasePublicLib.Comm;
using SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S05SystemInfo;
using SolvoTec.Business;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S02DeviceFlag.xaml 的交互逻辑
    /// </summary>
    public partial class S02DeviceFlag : System.Windows.Controls.Page
    {
        public static S02DeviceFlag WinSelf;
        bool IsMonitor;
        public S02DeviceFlag()
        {
            try
            {
                InitializeComponent();
                WinSelf = this;
                SysDevFlagData.Init.RefushFlagList();
                // Clearing ItemsSource first makes the grid take the refreshed list even when it
                // is the same instance.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = SysDevFlagData.Init.DevFlagList;
                LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void ReadRegValue()
        {
            try
            {
                // One pass over the list per visibility change. IsMonitor is checked again before
                // every read, and the pass returns as soon as the page is hidden. A failed read
                // ends the pass silently, and the remaining rows keep their old values.
                Thread.Sleep(500);
                if (IsMonitor && SysDevFlagData.Init.DevFlagList.Count > 0)
                {
                    for (int i = 0; i < SysDevFlagData.Init.DevFlagList.Count; i++)
                    {
                        SysDevFlagObject flagObj = SysDevFlagData.Init.DevFlagList[i];
                        // A one-element buffer, so each call asks for the single register at
                        // LinkIndex.
                        UInt16[] RdBuf = new UInt16[1];
                        if (IsMonitor)
                        {
                            Thread.Sleep(10);
                            DevComm.Init.ReadRegs(XNetType.TCP, flagObj.LinkIndex, RdBuf);
                            flagObj.FlagRegValue = RdBuf[0].ToString();
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void LanguangeHint()
        {
            if (!MLanguage.IsChinese)
            {
                dgridName.Header = "Device Name";
                dgridRegist.Header = "Connection Flag";
                dgridRegValue.Header = "Value";
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                IsMonitor = true;
                Thread theadReadValue = new Thread(ReadRegValue);
                theadReadValue.IsBackground = true;
                theadReadValue.Start();
            }
            else IsMonitor = false;
        }
    }
}
