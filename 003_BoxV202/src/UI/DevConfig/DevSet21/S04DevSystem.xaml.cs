/*
 * Runs the box maintenance actions: restart and initialize commands, firmware upload, renaming and
 * SIM card display, all for the box described by ConfigDoc.AboxInfo21.Init and reached through
 * DevComm21.Init. An upload starts in BtnUpdata_Click on the UI thread. It picks the file, checks
 * .abinm packages with UpdateZipCheck, optionally starts Frp, launches ABoxUpdataThread, and then
 * blocks in the modal progress window. The worker streams the file over TCP, updates and closes
 * that window through its Dispatcher, and leaves the outcome in UpdataIsSucess for the UI thread
 * to read. Restart and initialize end the session through ExitDeviceConfiig.
 */
namespace BoxV2_02.UI.DevConfig.DevSet21
{
	using BoxV2_02.Business;
	using BoxV2_02.Business.ConfigDoc;
	using ConfigDoc = BoxV2_02.Business.ConfigDoc;
	using BoxV2_02.Business.VirtualTrans;
	using BoxV2_02.UI.MsgWin;
	using ICSharpCode.SharpZipLib.Zip;
	using Microsoft.Win32;
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Xml;

	/// <summary>
	///     S04DevSystem.xaml 的交互逻辑
	/// </summary>
	public partial class S04DevSystem : Page
	{
		/// <summary>
		/// Created the first time the SIM tab becomes visible and reused after that.
		/// </summary>
		private DevIotCardShow cardShow;

		private FileStream _File;

		public S04DevSystem()
		{
			this.InitializeComponent();
			this.LanguangeHint();
			// One particular customer ID hides the customer rows. The values shown below come from
			// the already loaded box info, so that info must be filled before this page is built.
			if (ConfigDoc.AboxInfo21.Init.Basinfo.CustomerID == "PELTARO")
				this.gridCustom.Visibility = Visibility.Collapsed;
			this.lbversions.Content = ConfigDoc.AboxInfo21.Init.Basinfo.VersionInfo;
			this.lbCustomId.Content = ConfigDoc.AboxInfo21.Init.Basinfo.CustomerID;
			this.lbCustomVersion.Content = ConfigDoc.AboxInfo21.Init.Basinfo.CustomerVersion;
			tbxDevName.Text = ConfigDoc.AboxInfo21.Init.LocalName;
			// Starts the name box in read-only view mode; the setter also sets the button text.
			this.IsModify = false;
		}

		private void LanguangeHint()
		{
			if (MLanguage.IsChinese) return;
			this.tbRestart.Header = "Restart";
			this.lbRestart.Content = "Box restart";
			this.btnRestDev.Content = "Restart";

			this.tbInit.Header = "Iinitialize";
			this.lbInit.Content = "Box Iinitialize";
			this.btnInitDev.Content = "Iinitialize";

			this.tbIotCard.Header = "SIM Info";
			this.lbDevName.Content = "Device Name：";

			this.tbUpdate.Header = "Update";
			this.lbUpdata.Content = "Box firmware update";
			this.lbDevVersion.Content = "Box Version：";
			this.lbCustomIdHint.Content = "CustomerID：";
			this.lbCustomVerHint.Content = "CustomerVersion：";
			this.btnUpdata.Content = "Update";


		}

		/// <summary>
		/// Replaced by a new client at the start of each upload.
		/// </summary>
		private TcpClient aboxClient = new TcpClient();

		/// <summary>
		/// Starts with an empty server and token; a real instance is built only in remote mode.
		/// </summary>
		private Frp FrpServer = new Frp("", "");

		/// <summary>
		/// The path, the IP and isbin are written on the UI thread before the upload thread starts,
		/// and the thread only reads them.
		/// </summary>
		private string updataFilePath;

		private string updataIP;

		/// <summary>
		/// Set in the same UI-thread call that closes the progress window, so it already holds the
		/// result when ShowDialog returns.
		/// </summary>
		public bool UpdataIsSucess = false;

		/// <summary>
		/// Modal progress window; the upload thread sets ProScale and closes it, which ends the
		/// wait in BtnUpdata_Click.
		/// </summary>
		private MsgWinProcess winProcess;

		/// <summary>
		///     重启设备
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnRestDev_Click(object sender, RoutedEventArgs e)
		{
			if (MsgHint.Show(MLanguage.Switch("重启后设备配置信息会生效，\r\n请确认是否重启设备", "Device configuration information will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
			{
				try
				{
					// On a successful send the configuration session ends at once; if the send
					// throws, the session stays open so the user can retry.
					DevComm21.Init.SendCommand(ABoxCmdName.ConfigEnable);
					MsgHint.Show(MLanguage.Switch("Box重启命令发送成功！", "Box restart command sent successfully!"));
					ExitDeviceConfiig();
				}
				catch (Exception err)
				{
					MsgHint.Show(MLanguage.Switch("Box重启命令发送失败：\r\n", "Box restart command sending failed: \r\n") + err.Message);
				}
			}
		}

		/// <summary>
		///     初始化设备
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnInitDev_Click(object sender, RoutedEventArgs e)
		{
			if (MsgHint.Show(MLanguage.Switch("初始化后会清空所有配置信息，请确认是否执行初始化操作。", "All configuration information will be cleared after initialization. Please confirm if the initialization is performed."), "", MessageBoxButton.YesNo))
			{
				try
				{
					// Same flow as restart, but with ABoxInitial.
					DevComm21.Init.SendCommand(ABoxCmdName.ABoxInitial);
					MsgHint.Show(MLanguage.Switch("Box初始化命令发送成功！", "Box initialization command sent successfully!"));
					ExitDeviceConfiig();
				}
				catch (Exception err)
				{
					MsgHint.Show(MLanguage.Switch("Box初始化命令发送失败：\r\n", "Box initialization command sending failed: \r\n") + err.Message);
				}
			}
		}

		private void ExitDeviceConfiig()
		{
			// Swaps the shared box info for a new instance before disposing the connection and
			// closing the config window.
			ConfigDoc.AboxInfo21.Init = new AboxInfo21();
			DevComm21.Init.Dispose();
			ConfigView21.Winself.Close();
		}

		/// <summary>
		/// Background upload worker; all UI access goes through winProcess.Dispatcher. It waits 5 s
		/// before connecting to port 1201.
		/// </summary>
		private void ABoxUpdataThread()
		{
			try
			{
				Thread.Sleep(5000);
				this.aboxClient = new TcpClient();
				if (updataFilePath != null)
				{
					this.aboxClient.Connect(updataIP, 1201);
					_File = new FileStream(updataFilePath, FileMode.Open);
					// Packet count is rounded up to whole 10000-byte chunks. A 25000-byte file
					// gives 2 + 1 = 3 packets; a 20000-byte file gives exactly 2.
					long totalPackages = _File.Length / 10000 + (_File.Length % 10000 == 0 ? 0 : 1);

					long finishPackages = 0;
					var filename = "";
					string[] arry = updataFilePath.Split('\\');
					filename = arry[arry.Length - 1].Split('.')[0];
					// The name sent to the box depends only on the file kind, not on the chosen
					// file's name.
					if (isbin) filename = "aboxsys.bin";
					else filename = "updatefile.zip";
					// Every frame is a fixed 10024 bytes and zero-filled: a tag at offset 0, a
					// length at offsets 4 to 7, and up to 10000 payload bytes from offset 24.
					byte[] sendbytes = new byte[10024];
					byte[] readbytes = new byte[10024];
					Array.Clear(sendbytes, 0, sendbytes.Length);
					// The first frame carries only the kind tag: B2 for a .bin image, U2 for a
					// package.
					if (isbin) Array.Copy(Encoding.Default.GetBytes("B2"), sendbytes, Encoding.Default.GetBytes("B2").Length);
					else Array.Copy(Encoding.Default.GetBytes("U2"), sendbytes, Encoding.Default.GetBytes("U2").Length);
					aboxClient.Client.Send(sendbytes, sendbytes.Length, SocketFlags.None);
					Array.Clear(sendbytes, 0, sendbytes.Length);
					// The second frame holds the NME tag, then the target file name starting at
					// offset 4.
					Array.Copy(Encoding.Default.GetBytes("NME"), sendbytes, Encoding.Default.GetBytes("NME").Length);
					Array.Copy(Encoding.Default.GetBytes(filename), 0, sendbytes, 4, Encoding.Default.GetBytes(filename).Length);
					aboxClient.Client.Send(sendbytes, sendbytes.Length, SocketFlags.None);

					int readlen = 0;
					// Each reply is exactly 4 bytes and is read until complete. If any
					// Receive returns 0, the box has closed the connection.
					do
					{
						int got = aboxClient.Client.Receive(readbytes, readlen, 4 - readlen, SocketFlags.None);
						readlen += got;
						if (got == 0)
						{
							aboxClient.Close();
							throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
						}
					} while (readlen < 4);
					// The whole buffer is decoded and trailing NULs are trimmed, so the 4 bytes
					// must be OK_ followed by a NUL.
					string str = Encoding.UTF8.GetString(readbytes).TrimEnd('\0');
					if (str != "OK_")
					{
						aboxClient.Close();
						throw new Exception("Recver:MD5 fail");
					}

					_File.Seek(0, SeekOrigin.Begin);

					long sendlen = 0;
					do
					{
						long readlength = 0;
						Array.Clear(sendbytes, 0, sendbytes.Length);
						// Payload goes at offset 24; the rest of the frame stays zero because the
						// buffer is cleared on each pass.
						readlength = _File.Read(sendbytes, 24, 10000);
						sendlen += readlength;

						// The frame that holds the file's last byte gets the END tag, and earlier
						// data frames keep a zero tag. With 25000 bytes, the third frame is tagged
						// END.
						if (sendlen == _File.Length)
						{
							Array.Copy(Encoding.Default.GetBytes("END"), sendbytes, Encoding.Default.GetBytes("END").Length);
						}

						// Big-endian payload length: a 5000-byte last chunk gives 00 00 13 88.
						sendbytes[4] = (byte)(readlength >> 24);
						sendbytes[5] = (byte)(readlength >> 16);
						sendbytes[6] = (byte)(readlength >> 8);
						sendbytes[7] = (byte)(readlength);
						aboxClient.Client.Send(sendbytes, sendbytes.Length, SocketFlags.None);
						// Each data frame must be acknowledged with OK_ before the next chunk is
						// read from the file.
						readlen = 0;
						do
						{
							int got = aboxClient.Client.Receive(readbytes, readlen, 4 - readlen, SocketFlags.None);
							readlen += got;
							if (got == 0)
							{
								aboxClient.Close();
								throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
							}
						} while (readlen < 4);
						str = Encoding.UTF8.GetString(readbytes).TrimEnd('\0');
						if (str != "OK_")
						{
							aboxClient.Close();
							throw new Exception("Recver:data fail");
						}
						finishPackages++;
						// Progress percentage from acknowledged packets, truncated: after 1 of 3
						// it shows 33.
						this.winProcess.Dispatcher.Invoke(new Action(() => { this.winProcess.ProScale = (int)((double)finishPackages / totalPackages * 100); }));

					} while (sendlen < _File.Length);
					readlen = 0;
					// After the last acknowledgement, one more full 10024-byte frame is read
					// completely before the socket closes.
					do
					{
						int got = aboxClient.Client.Receive(readbytes, readlen, 10024 - readlen, SocketFlags.None);
						readlen += got;
						if (got == 0)
						{
							throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
						}
					} while (readlen < 10024);
					str = Encoding.UTF8.GetString(readbytes).TrimEnd('\0');
					aboxClient.Close();
				}
				// Closing the window and recording success in one UI-thread call releases the
				// blocked ShowDialog with the flag already set.
				winProcess.Dispatcher.Invoke(new Action(() => {
					winProcess.Close();
					this.UpdataIsSucess = true;
				}));
				
				_File.Close();
			}
			catch (Exception err)
			{
				// On any failure the file is closed and the window is closed with the flag false.
				// The message is then shown from this thread.
				if (_File != null) _File.Close();
				if (aboxClient != null) aboxClient.Close();
				winProcess.Dispatcher.Invoke(new Action(() => {
					winProcess.Close();
					this.UpdataIsSucess = false;
				}));
				MsgHint.Show(MLanguage.Switch("升级出错：\r\n", "Update error: \r\n") + err.Message);
			}
		}
		/// <summary>
		/// Recursively deletes a folder and everything below it. Every exception, including a
		/// missing folder, is swallowed, so callers can use it unconditionally to reset the temp
		/// area.
		/// </summary>
		public static void DeleteDir(string file)
		{
			try
			{
				//去除文件夹和子文件的只读属性
				//去除文件夹的只读属性
				DirectoryInfo fileInfo = new DirectoryInfo(file);
				fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;

				//去除文件的只读属性
				System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);

				//判断文件夹是否还存在
				if (Directory.Exists(file))
				{
					// File entries are deleted; anything else is treated as a subfolder and
					// recursed into before this folder is removed.
					foreach (string f in Directory.GetFileSystemEntries(file))
					{
						if (File.Exists(f))
						{
							//如果有子文件删除文件
							File.Delete(f);
							Console.WriteLine(f);
						}
						else
						{
							//循环递归删除子文件夹
							DeleteDir(f);
						}
					}

					//删除空文件夹
					Directory.Delete(file);
				}
			}
			catch (Exception ex)
			{
			}
		}
		/// <summary>
		/// Validates an .abinm package before anything is sent. It extracts the package into a
		/// temporary Update folder, checks the device type in UpdateInfo.xml and the MD5 of
		/// XnetNew, and deletes the folder on every path. It returns normally only when both checks
		/// pass.
		/// </summary>
		private void UpdateZipCheck(string filepath)
		{
			try
			{
				// Cleared first so that files left from an earlier package cannot satisfy the
				// checks.
				DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
				if (Directory.Exists(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update"))
					throw new Exception(MLanguage.Switch("无法清除旧的升级文件", "Old update files could not be removed"));
				var fastZip = new FastZip();
				fastZip.ExtractZip(filepath, GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update", "");
				var xmlDoc = new XmlDataDocument();
				// With no resolver, external references in the XML are not fetched.
				xmlDoc.XmlResolver = null;
				//读取整个文档
				xmlDoc.Load(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\UpdateInfo.xml");
				string updatever = xmlDoc.SelectSingleNode("/UpdateInfo/Device/Version").InnerXml;
				string devtype = xmlDoc.SelectSingleNode("/UpdateInfo/Device/Type").InnerXml;
				bool updateavailable = false;
				// Box type codes map one to one: 1 to ABox, 2 to ABox-4G, 3 to ABox-Wifi. Any
				// other pairing counts as a model mismatch.
				if (ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "1" && devtype == "ABox")
					updateavailable = true;
				if (ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "2" && devtype == "ABox-4G")
					updateavailable = true;
				if (ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "3" && devtype == "ABox-Wifi")
					updateavailable = true;
				if (updateavailable)
				{
					FileStream updatefile = null;
					try
					{
						var path = GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\XnetNew";
						updatefile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
						var md5 = new MD5CryptoServiceProvider();
						byte[] hashBytes = md5.ComputeHash(updatefile);
						// The hash is written as lowercase hex without dashes so it can be
						// compared with the trimmed text of XnetNew.md5.
						var fileMd5Code = BitConverter.ToString(hashBytes);
						fileMd5Code = fileMd5Code.Replace("-", "").ToLower();
						string md5code = System.IO.File.ReadAllText(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\XnetNew.md5").Trim();
						updatefile.Close();
						if (fileMd5Code == md5code)
						{
							DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
							return;
						}
						else
						{
							throw new Exception(MLanguage.Switch("升级文件损坏", "Update file corruption"));
						}
					}
					catch (Exception err)
					{
						DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
						if (updatefile != null) updatefile.Close();
						throw err;
					}
				}
				DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
				throw new Exception(MLanguage.Switch("设备型号不匹配", "Device model does not match"));
			}
			catch (Exception err)
			{
				// Every error, including the mismatch and corruption errors thrown above, is
				// rewrapped as a parsing error with the original message appended. A missing path
				// is the exception and gets the short message alone.
				DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
				if (err.Message.Contains(MLanguage.Switch("未能找到路径", "Unable to find path")))
				{
					throw new Exception(MLanguage.Switch("升级包解析出错", "Update package parsing error"));
				}
				throw new Exception(MLanguage.Switch("升级包解析出错:\r\n", "Update package parsing error:\r\n") + err.Message);
			}
		}

		/// <summary>
		/// True when the chosen file ends in .bin. This selects B2 and aboxsys.bin instead of U2
		/// and updatefile.zip, and skips the package check.
		/// </summary>
		private bool isbin = false;
		/// <summary>
		///     升级
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnUpdata_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var openfile = new OpenFileDialog();
				openfile.Filter = "Box升级文件|*.abinm;*.bin";
				if (openfile.ShowDialog() == true)
				{
					this.updataFilePath = openfile.FileName;
					if (openfile.FileName.EndsWith(".bin")) isbin = true;
					else isbin = false;
					// The progress window is created before the confirmation but shown only after
					// the upload thread starts.
					winProcess = new MsgWinProcess();
					this.winProcess.ProScale = 0;
					try
					{
						if (MsgHint.Show(MLanguage.Switch("Box升级过程中请确保网络通信正常，过程中请不要从此电脑或其他电脑对其配置。", "Make sure your network is communicating properly during the Box upgrade and do not configure it from this computer or any other computer during the upgrade."), "Box Update", MessageBoxButton.OKCancel))
						{
							if (!isbin)
							{
								// A failed check throws into the catch below before any command is
								// sent or connection opened.
								this.UpdateZipCheck(this.updataFilePath);
							}
							this.updataIP = ConfigDoc.AboxInfo21.Init.Basinfo.DeviceIP;
							// In remote mode the upload goes to the loopback address. The box is
							// told to open its tunnel, any running Frp is stopped, a fresh
							// rscc.ini is downloaded for this device, and Frp is started with it.
							if (GlbObj.Init.IsRemote == true)
							{
								DevComm21.Init.SendCommand(ABoxCmdName.OpenFrp);
								this.updataIP = "127.0.0.1";
								FrpServer = new Frp(ConfigDoc.AboxInfo21.Init.Logininfo.FrpServer, ConfigDoc.AboxInfo21.Init.Logininfo.FrpToken);
								Frp.FrpClose();
								FrpServer.FrpConfigDownLoad(ConfigDoc.AboxInfo21.Init.DeviceID, ConfigDoc.AboxInfo21.Init.DevPassWord, "rscc.ini");
								Frp.FrpStart("rscc.ini");
							}
							var updatathread = new Thread(this.ABoxUpdataThread);
							updatathread.IsBackground = true;
							updatathread.Start();
							// Blocks here until the upload thread closes the window.
							winProcess.ShowDialog();
							// Sent whatever the outcome, once the upload has finished or failed.
							DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
							if (this.UpdataIsSucess)
								MsgHint.Show(MLanguage.Switch("升级成功，请重启BOX", "Successful upgrade, please restart BOX"));
						}
						else
						{
							return;
						}
					}
					catch (Exception err)
					{
						MsgHint.Show(err.Message);
					}
					// Reached after both success and failure, but not after a cancelled
					// confirmation, which returns early.
					Frp.FrpClose();
				}
			}
			catch (Exception err)
			{
				MsgHint.Show(err.Message);
			}
		}

		private bool _ismodify;

		/// <summary>
		/// Switches the name box between view mode (read-only, no border, transparent so it looks
		/// like a label) and edit mode (editable, bordered, white), with the button text following.
		/// </summary>
		public bool IsModify
		{
			get { return _ismodify; }
			set
			{
				if (value)
				{
					btnDevName.Content = MLanguage.Switch("确定", "Yes");
					tbxDevName.IsReadOnly = false;
					tbxDevName.BorderThickness = new Thickness(1.0);
				   tbxDevName.Background =new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
				}
				else
				{
					btnDevName.Content = MLanguage.Switch("修改"," Modify");
					tbxDevName.IsReadOnly = true;
					tbxDevName.BorderThickness = new Thickness(0.0);
					tbxDevName.Background =new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00FFFFFF"));
				}
				_ismodify = value;
			}
		}

		private void btnDevName_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Two-click flow: the first click enters edit mode, and the second saves and
				// leaves it.
				if (IsModify)
				{
					// An unchanged name just leaves edit mode without writing to the box.
					if (tbxDevName.Text != ConfigDoc.AboxInfo21.Init.LocalName)
					{
						// A rejected name throws before IsModify is reset, so the box stays
						// editable for correction.
						if(!StringFormat.IsChineseName02(tbxDevName.Text)) throw new Exception(MLanguage.Switch("设备名只允许为数字和英文字母以及中文", "The device name can contain only letters, digits, and Chinese characters"));
						// The shared info is updated first because WriteConfig is given that whole
						// object.
						var oldName = ConfigDoc.AboxInfo21.Init.LocalName;
						ConfigDoc.AboxInfo21.Init.LocalName = tbxDevName.Text;
						try
						{
							DevComm21.Init.WriteConfig(ConfigType.LocalName, ConfigDoc.AboxInfo21.Init);
						}
						catch
						{
							ConfigDoc.AboxInfo21.Init.LocalName = oldName;
							throw;
						}
					}
					IsModify = false;
				}
				else
				{
					IsModify = true;
				}
			}
			catch (Exception err)
			{
				MsgHint.Show(err.Message);
			}
		}

		private void gdIotCard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				Grid gd = sender as Grid;
				if (gd.IsVisible == true)
				{
					// The SIM page is built on first show and reused, while its data is refreshed
					// every time the tab becomes visible.
					if (this.cardShow == null)
					{
						this.cardShow = new DevIotCardShow();
						this.fmIotCard.Content = this.cardShow;
					}
					this.cardShow.RefreshCardInfo();
				}
			}
			catch (Exception err)
			{
				MsgHint.Show(err.Message);
			}
		}
	}
}
