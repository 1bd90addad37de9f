/*
 * A small progress window whose bar runs from 0 to 100 and whose label shows a caption and the
 * percentage, such as "Upgrade Progress: 42%". The ProScale setter can be called from any thread,
 * because it passes the update to the window's own dispatcher.
 */
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetup
{
    /// <summary>
    /// S00MsgWinProcess.xaml 的交互逻辑
    /// </summary>
    public partial class S00MsgWinProcess : Window
    {
        string ShowProcessNameInfo = MLanguage.Switch("完成进度","Progress");
        public S00MsgWinProcess()
        {
            InitializeComponent();
        }
        public S00MsgWinProcess(string ProcessNameInfo)
        {
            InitializeComponent();
            this.ShowProcessNameInfo = ProcessNameInfo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.pgsbarshow.Maximum = 100;
            this.pgsbarshow.Value = 0;
        }

        public double ProScale
        {
            set
            {
                ShowProgress(value);
            }
            get 
            {
                return this.pgsbarshow.Value;
            }
        }

        /// <summary>
        /// The first Invoke sets the bar and the label. The second is synchronous at Background
        /// priority, so it returns only after higher-priority queued work such as layout and
        /// rendering, and the new value is drawn before the caller continues.
        /// </summary>
        private void ShowProgress(double scale)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.pgsbarshow.Value = scale;
                this.lbScale.Content = this.ShowProcessNameInfo + ": " + scale.ToString() + "%";
            }));
            this.Dispatcher.Invoke(new Action<DependencyProperty, object>(this.pgsbarshow.SetValue),
            System.Windows.Threading.DispatcherPriority.Background,
            new object[] { ProgressBar.ValueProperty, scale });
        }
    }
}
