/*
 * Shows a borderless progress window whose bar runs from 0 to 100 and whose label repeats the
 * percentage. ProScale is the entry point, and its setter can be called from any thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SolvoTec.UI.MsgWin
{
    /// <summary>
    /// MsgWinProcess.xaml 的交互逻辑
    /// </summary>
    public partial class MsgWinProcess : Window
	{
		public MsgWinProcess()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.pgsbarshow.Maximum = 100D;
			this.pgsbarshow.Value = 0.0;
		}

		public double ProScale
		{
			get
			{
				// The getter reads the bar directly, so it must run on the UI thread.
				return this.pgsbarshow.Value;
			}
			set
			{
				this.ShowProgress(value);
			}
		}

		private void ShowProgress(double scale)
		{
			// Invoke is synchronous, so the caller waits. For example, 42.5 shows "Progress:42.5%"
			// in English. Values outside 0 to 100 are clamped by the bar but appear raw in the
			// label.
			base.Dispatcher.Invoke(delegate
			{
				this.pgsbarshow.Value = scale;
				this.lbScale.Content = MLanguage.Switch("完成进度: ", "Progress:") + scale + "%";
			});
			// Sets the same value again at Background priority. Invoke waits, and Background is
			// below Render, so the call returns only after pending layout and rendering have run;
			// this lets progress appear while the caller is busy.
			base.Dispatcher.Invoke(new Action<DependencyProperty, object>(this.pgsbarshow.SetValue), DispatcherPriority.Background, new object[]
			{
				System.Windows.Controls.Primitives.RangeBase.ValueProperty,
				scale
			});
		}
	}
}
