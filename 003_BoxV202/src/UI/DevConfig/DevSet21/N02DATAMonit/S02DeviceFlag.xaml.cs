/*
 * Lists the device's connection flags, one register each, and refreshes their values over UDP each
 * time the page becomes visible. The constructor fills SysDevFlagData.Init.DevFlagList and binds
 * it. Page_IsVisibleChanged sets IsMonitor and starts a background thread that reads each flag's
 * register at its LinkIndex and stores the result in FlagRegValue, which the value column binds.
 */
using BasePublicLib.Comm;
using BoxV2_02.Business;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S05SystemInfo;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// S02DeviceFlag.xaml 的交互逻辑
    /// </summary>
    public partial class S02DeviceFlag : Page
    {
        /// <summary>
        /// Holds the most recently constructed page for other code to reach.
        /// </summary>
        public static S02DeviceFlag WinSelf;
        private bool IsMonitor;

        public S02DeviceFlag()
        {
            try
            {
                // Any error here, including one from building the flag list, is shown in a hint;
                // the page is still created.
                InitializeComponent();
                WinSelf = this;
                SysDevFlagData.Init.RefushFlagList();    //初始化设备标识符寄存器
                this.datagrid.ItemsSource = SysDevFlagData.Init.DevFlagList;
                LanguangeHint();
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        /// <summary>
        /// 读取参数值
        /// </summary>
        private void ReadRegValue()
        {
            try
            {
                // After a half-second wait the list is read once, one register per flag; an empty
                // list, or a page hidden during the wait, means no request is sent.
                Thread.Sleep(500);
                if (IsMonitor && SysDevFlagData.Init.DevFlagList.Count > 0)
                {
                    for (int i=0;i<SysDevFlagData.Init.DevFlagList.Count;i++)
                    {
                        SysDevFlagObject obj = SysDevFlagData.Init.DevFlagList[i];
                        ushort[] Regs = new ushort[1];
                        // IsMonitor is checked again before each request, so hiding the page ends
                        // the pass at the next flag. Earlier rows keep their fresh values and
                        // later rows keep their previous ones.
                        if (IsMonitor)
                        {
                            Thread.Sleep(10);
                            // LinkIndex is used directly as the register address, and the raw
                            // value is shown as decimal text. Any exception silently ends the pass
                            // and leaves the remaining rows unchanged.
                            DevComm21.Init.ReadRegs(XNetType.UDP, obj.LinkIndex, Regs);  //读取设备标识
                            obj.FlagRegValue = Regs[0].ToString();
                        }
                        else
                        {
                            return;
                        }
                    }
                }

            }catch { }
        }

        /// <summary>
        /// 多语言切换
        /// </summary>
        private void LanguangeHint()
        {
            // With Chinese the XAML headers stay; otherwise the three columns get English headers.
            if (MLanguage.IsChinese == true)
            {
                return;
            }
            else
            {
                dgridName.Header = "Device Name";
                //设备类型
                dgridRegist.Header = "Connection Flag";
                //链接标识
                dgridRegValue.Header = "Value";
                //值
            }
        }

        /// <summary>
        /// 当页面状态切换改变变量
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the page becomes visible, a new background thread runs one pass of
            // ReadRegValue; hiding clears IsMonitor so an unfinished pass stops early.
            if (this.IsVisible == true)
            {
                IsMonitor = true;
                Thread refreshTh = new Thread(ReadRegValue);
                refreshTh.IsBackground = true;
                refreshTh.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }
    }
}
