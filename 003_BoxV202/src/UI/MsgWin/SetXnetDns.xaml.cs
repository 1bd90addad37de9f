using System;
using BoxV2_02.Business;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.XPath;


namespace BoxV2_02.UI.MsgWin
{
	public class SetXnetDns : Window, IComponentConnector
	{
		private string OldServerDns = "";

		internal Rectangle recCloseWin;

		internal Label lbtitle;

		internal Label lbSerDns;

		internal TextBox tbxSerDns;

		internal Button btnCancel;

		internal Button btnEnter;

		internal Button btnDefault;

		private bool _contentLoaded;

		public SetXnetDns()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbxSerDns.Text = GlbObj.Init.GetXNetServerAddress();
			OldServerDns = tbxSerDns.Text;
			if (!MLanguage.IsChinese)
			{
				Title = "Remote service";
				lbtitle.Content = "XNet Server domain name Settings";
				lbSerDns.Content = "Server address:";
				btnDefault.Content = "Default";
				btnCancel.Content = "Cancel";
				btnEnter.Content = "Setting";
			}
		}

		private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Close();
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

		private void btnEnter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (tbxSerDns.Text != OldServerDns)
				{
					string comCfgPath = GlbObj.Init.PublicDocPath + "\\PELTARO\\XNET\\COMCfg.xml";
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(comCfgPath);
					XmlElement xmlElement = (XmlElement)xmlDocument.SelectSingleNode("Config/RemoteCfg/DispatchServerName");
					xmlElement.InnerText = tbxSerDns.Text;
					xmlDocument.Save(comCfgPath);
					if (XNetComm.Init.MainCom != null)
					{
						XNetComm.Init.MainCom.ReSetServer(true);
					}
				}
				MsgHint.Show(MLanguage.Switch("设置成功", "Configuration is saved successfully"));
				Close();
			}
			catch (Exception)
			{
				MsgHint.Show(MLanguage.Switch("Xnet服务运行异常，\r\n请重新安装XinjeConfigTool", "Xnet service runing exception, \r\n please reinstall PeltaroConfigTool"));
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				MsgHint.Show(ex.Message);
			}
		}

		private void btnDefault_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				tbxSerDns.Text = "www.remote-dispatch.example";
			}
			catch (Exception ex)
			{
				MsgHint.Show(ex.Message);
			}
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
			Uri resourceLocator = new Uri("/BoxV2_02;component/ui/msgwin/setxnetdns.xaml", UriKind.Relative);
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
				((SetXnetDns)target).Loaded += Window_Loaded;
				break;
			case 2:
				((Grid)target).MouseLeftButtonDown += Grid_MouseLeftButtonDown;
				break;
			case 3:
				recCloseWin = (Rectangle)target;
				recCloseWin.MouseDown += RecCloseWin_MouseDown;
				break;
			case 4:
				lbtitle = (Label)target;
				break;
			case 5:
				lbSerDns = (Label)target;
				break;
			case 6:
				tbxSerDns = (TextBox)target;
				break;
			case 7:
				btnCancel = (Button)target;
				btnCancel.Click += btnCancel_Click;
				break;
			case 8:
				btnEnter = (Button)target;
				btnEnter.Click += btnEnter_Click;
				break;
			case 9:
				btnDefault = (Button)target;
				btnDefault.Click += btnDefault_Click;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
