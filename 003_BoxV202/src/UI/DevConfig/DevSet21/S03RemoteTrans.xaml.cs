/*
 * Shows the three remote-transfer pages (virtual serial port, VPN, USB) as tabs on one page. The
 * constructor publishes the instance through the static Winself and sets English headers when
 * needed. On load the page hides the USB tab for device types "2" and "3", then creates one page
 * per mode and places each in its tab's frame.
 */
namespace BoxV2_02.UI.DevConfig.DevSet21
{
	using BoxV2_02.Business;
	using ConfigDoc = BoxV2_02.Business.ConfigDoc;
	using BoxV2_02.UI.DevConfig.DevSet21.N03REMOTETrans;
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	///     S03RemoteTrans.xaml 的交互逻辑
	/// </summary>
	public partial class S03RemoteTrans : Page
	{
		public S03RemoteTrans()
		{
			this.InitializeComponent();
			// Every new instance overwrites Winself, so it always refers to the most recently
			// built page.
			Winself = this;
			this.LanguangeHint();
		}

		public static S03RemoteTrans Winself;

		public VirSerialCom VirSerialPage;

		public VirVpnCom VirVpnPage;

		public VirUsbCom VirUsbPage;

		/// <summary>
		///     对参数进行初始化显示
		/// </summary>
		public void InitWinShow()
		{
			try
			{
				if (ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "2" || ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "3")
				{
					this.tabUSB.Visibility = System.Windows.Visibility.Collapsed;

				}
			}
			catch (Exception err)
			{
				MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + err.Message);
			}
		}

		private void LanguangeHint()
		{
			// The Chinese headers come from the XAML, so only a non-Chinese UI overrides them; the
			// VPN header is the same in both languages.
			if (MLanguage.IsChinese) return;
			this.tabVCom.Header = "Serial port";
			this.tabUSB.Header = "USB";
		}

		/// <summary>
		///     页面加载
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.InitWinShow();
			// New child pages are created on every Loaded event, which replaces any pages and
			// input shown earlier.
			VirSerialPage = new VirSerialCom();
			VirVpnPage = new VirVpnCom();
			VirUsbPage = new VirUsbCom();
			fmVCom.Content = VirSerialPage;
			fmVUsb.Content = VirUsbPage;
			fmVPN.Content = VirVpnPage;
		}
	}
}
