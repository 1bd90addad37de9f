using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System;

namespace BoxV2_02_Aiot.UI.MsgWin
{
	public partial class MsgWinProcess : Window
	{
		public MsgWinProcess()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			pgsbarshow.Maximum = 100.0;
			pgsbarshow.Value = 0.0;
		}

		public double ProScale
		{
			get
			{
				return pgsbarshow.Value;
			}
			set
			{
				ShowProgress(value);
			}
		}

		private void ShowProgress(double scale)
		{
			base.Dispatcher.Invoke(delegate {
				pgsbarshow.Value = scale;
				lbScale.Content = MLanguage.Switch("完成进度: ", "Progress:") + scale + "%";
			});
			base.Dispatcher.Invoke(new Action<DependencyProperty, object>(pgsbarshow.SetValue), DispatcherPriority.Background
				, RangeBase.ValueProperty, scale);
		}
	}
}
