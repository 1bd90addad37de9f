using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System;

namespace BoxV2_02.UI.MsgWin
{
	public class MsgVersion : Window, IComponentConnector
	{
		internal Rectangle recCloseWin;

		internal Label lbversion;

		internal Label label_Copy;

		internal Label lbtime;

		internal Label lbCreatTime;

		internal Label lbweb;

		internal Hyperlink linkHelp;

		private bool _contentLoaded;

		private void LanguangeHint()
		{
			if (MLanguage.IsChinese)
			{
				lbversion.Content = "版本信息：";
				lbtime.Content = "生成时间：";
				lbweb.Content = "公司网站：";
			}
			else
			{
				lbversion.Content = "Version Info：";
				lbtime.Content = "Build Time：";
				lbweb.Content = "Company Website：";
			}
		}

		public MsgVersion()
		{
			DateTime appCreateTime = BoxV2_02.Business.GlbObj.Init.GetAppCreateTime();
			InitializeComponent();
			lbCreatTime.Content = appCreateTime.ToString("yyyy-MM-dd");
			lbCreatTime.ToolTip = appCreateTime.ToString("yyyy-MM-dd HH:mm:ss");
			LanguangeHint();
		}

		private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		private void linkDmsite_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DragMove();
			}
			catch
			{
			}
		}

		public static string GetCreatTime()
		{
			string apptime = "";
			try
			{
				Application.Current.Dispatcher.Invoke(delegate {
					MsgVersion msgVersion = new MsgVersion();
					apptime = msgVersion.lbCreatTime.Content.ToString();
					msgVersion.Close();
				});
			}
			catch
			{
			}
			return apptime;
		}

		
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/BoxV2_02;component/ui/msgwin/msgversion.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((Grid)target).MouseLeftButtonDown += Grid_MouseLeftButtonDown;
				break;
			case 2:
				recCloseWin = (Rectangle)target;
				recCloseWin.MouseDown += RecCloseWin_MouseDown;
				break;
			case 3:
				lbversion = (Label)target;
				break;
			case 4:
				label_Copy = (Label)target;
				break;
			case 5:
				lbtime = (Label)target;
				break;
			case 6:
				lbCreatTime = (Label)target;
				break;
			case 7:
				lbweb = (Label)target;
				break;
			case 8:
				linkHelp = (Hyperlink)target;
				linkHelp.Click += linkDmsite_Click;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
