/*
 * Shows the connection flag of each configured device. Each flag's value is read from one input
 * register at its LinkIndex. Each time the page becomes visible, a background thread waits one
 * second and then reads the flags one by one, locally or remotely, and stores each result as text
 * on its DevFlagInfo row. IsMonitor is checked before every read, so hiding the page stops the
 * pass at the next row. Any exception ends the pass without a message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using BoxV2_02.Business;
using XNetClient;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S05z2SysDevFlag.xaml 的交互逻辑
    /// </summary>
    public partial class S05z2SysDevFlag : Page
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new page overwrites it.
        /// </summary>
        public static S05z2SysDevFlag WinSelf;
        /// <summary>
        /// Set by the visibility handler and read by the background thread between register reads.
        /// </summary>
        private bool IsMonitor;

        private void ReadRegValue()
        {
            try
            {
                Thread.Sleep(1000);
                if (IsMonitor)
                {
                    // An empty flag list skips the pass entirely.
                    if (DGridDevFlagInfo.FlagInit.DevFlagList.Count > 0)
                    {
                        if (GlbObj.Init.IsRemote)
                        {
                            for (int i = 0; i < DGridDevFlagInfo.FlagInit.DevFlagList.Count; i++)
                            {
                                DevFlagInfo flag = DGridDevFlagInfo.FlagInit.DevFlagList[i];
                                ushort[] reg = new ushort[1];
                                // This check is repeated for every row, so a pass stops within one
                                // read after the page is hidden. Rows already read keep their new
                                // values.
                                if (IsMonitor)
                                {
                                    Thread.Sleep(10);
                                    // Each flag reads a single register at its LinkIndex, with a
                                    // 10 ms pause before each read.
                                    XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetRegs.InputRegs, flag.LinkIndex, reg);
                                    flag.FlagRegValue = reg[0].ToString();
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < DGridDevFlagInfo.FlagInit.DevFlagList.Count; i++)
                            {
                                DevFlagInfo flag = DGridDevFlagInfo.FlagInit.DevFlagList[i];
                                ushort[] reg = new ushort[1];
                                if (IsMonitor)
                                {
                                    Thread.Sleep(10);
                                    XNetComm.Init.MainCom.ReadRegs(XNetRegs.InputRegs, flag.LinkIndex, reg);
                                    flag.FlagRegValue = reg[0].ToString();
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }

                    }
                }
            }
            catch { }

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
        /// <summary>
        /// The flag list is refreshed before it is bound. Any failure here, including in
        /// InitializeComponent, is shown as a message instead of being thrown to the caller.
        /// </summary>
        public S05z2SysDevFlag()
        {
            try
            {
                InitializeComponent();
                WinSelf = this;
                DGridDevFlagInfo.FlagInit.RefushFlagList();
                datagrid.ItemsSource = DGridDevFlagInfo.FlagInit.DevFlagList;
                LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each change to visible starts a new one-pass read thread. Hiding the page clears the
        /// flag, and the thread checks it before each row.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                IsMonitor = true;
                ThreadStart stStart = new ThreadStart(ReadRegValue);
                Thread th = new Thread(stStart);
                th.IsBackground = true;
                th.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }
    }
}
