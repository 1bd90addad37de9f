using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Xml;
using BoxV2_02.Business;
using Microsoft.Win32;
using System;

namespace BoxV2_02.UI.MsgWin
{
	public class Suggestion : Window, IComponentConnector
	{
		private byte[] FileBytes;

		internal Grid titlegrid;

		internal Label lbTitle;

		internal Rectangle recCloseWin;

		internal Label lbProblem;

		internal Label lbExpression;

		internal TextBox tbxProblem;

		internal TextBox tbxExpression;

		internal Label lbAppendix;

		internal TextBox tbxFilePath;

		internal Button btnUpload;

		internal Label lbXuantian;

		internal Label lbName;

		internal TextBox tbxName;

		internal Label lbCompany;

		internal TextBox tbxCompany;

		internal Label lbContact;

		internal Label lbTelHint;

		internal TextBox tbxContact;

		internal Button btnCancel;

		internal Button btnEnter;

		private bool _contentLoaded;

		private void LanguangeHint()
		{
			if (MLanguage.IsChinese)
			{
				lbProblem.Content = "问题：";
				lbExpression.Content = "具体描述：";
				lbAppendix.Content = "附件：";
				lbXuantian.Content = "选填信息 *";
				lbName.Content = "称呼：";
				lbCompany.Content = "公司：";
				lbContact.Content = "联系方式：";
				lbTelHint.Content = "可以输入手机号码或电子邮箱等信息";
			}
			else
			{
				lbTitle.Content = "Suggestion";
				lbProblem.Content = "Problem：";
				lbExpression.Content = "Description：";
				lbAppendix.Content = "Attachment：";
				lbXuantian.Content = "Optional Information *";
				lbName.Content = "Name：";
				lbCompany.Content = "Company：";
				lbContact.Content = "Contact：";
				lbTelHint.Content = "You can enter information such as Telphone or Email";
			}
		}

		public Suggestion()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			LanguangeHint();
		}

		private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DragMove();
			}
			catch
			{
			}
		}

		private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Rectangle rectangle = sender as Rectangle;
			switch (rectangle.Name)
			{
			case "recMinWin":
				WindowState = WindowState.Minimized;
				break;
			case "recMaxWin":
				if (WindowState == WindowState.Maximized)
				{
					WindowState = WindowState.Normal;
				}
				else
				{
					WindowState = WindowState.Maximized;
				}
				break;
			case "recCloseWin":
				Close();
				break;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnEnter_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				byte[] sendBytes = GetSendBytes();
				SuggesReport.ReportBytes(sendBytes);
				MsgHint.Show(MLanguage.Switch("感谢您提供的宝贵建议，您的意见已经反馈成功！", "Thank you for your valuable suggestions. Your opinions have been feedback successfully!"));
				Close();
			}
			catch (Exception ex)
			{
				MsgHint.Show(ex.Message);
			}
		}

		private void tbxContact_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (tbxContact.Text.Length > 0)
			{
				lbTelHint.Visibility = Visibility.Hidden;
			}
			else
			{
				lbTelHint.Visibility = Visibility.Visible;
			}
		}

		private void btnUpload_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (tbxFilePath.Text.Length > 0 && !MsgHint.Show("单次只能上传一个附件，是否用新文件替换之前附件", "提示", MessageBoxButton.OKCancel))
				{
					return;
				}
				OpenFileDialog openFileDialog = new OpenFileDialog();
				bool? dialogResult = openFileDialog.ShowDialog();
				if (dialogResult.GetValueOrDefault() == true && dialogResult.HasValue)
				{
					FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
					if (fileInfo.Length > 10485760)
					{
						MsgHint.Show("单个文件大小不能超过10M！");
						return;
					}
					FileBytes = File.ReadAllBytes(fileInfo.FullName);
					tbxFilePath.Text = fileInfo.Name;
				}
			}
			catch (Exception ex)
			{
				MsgHint.Show(ex.Message);
			}
		}

		private byte[] GetSendBytes()
		{
			if (string.IsNullOrWhiteSpace(tbxProblem.Text))
			{
				throw new Exception("问题描述不能为空");
			}
			XmlDocument xmlDocument = new XmlDocument();
			XmlDeclaration newChild = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", "yes");
			xmlDocument.AppendChild(newChild);
			XmlElement suggestionElement = xmlDocument.CreateElement("Suggestion");
			xmlDocument.AppendChild(suggestionElement);
			XmlElement userInfoElement = xmlDocument.CreateElement("UserInfo");
			XmlElement timeFlagElement = xmlDocument.CreateElement("TimeFlag");
			XmlElement companyElement = xmlDocument.CreateElement("Company");
			XmlElement nameElement = xmlDocument.CreateElement("Name");
			XmlElement contactElement = xmlDocument.CreateElement("Contact");
			XmlElement problemElement = xmlDocument.CreateElement("Problem");
			XmlElement topicElement = xmlDocument.CreateElement("Topic");
			XmlElement expressionElement = xmlDocument.CreateElement("Expression");
			XmlElement appendixElement = xmlDocument.CreateElement("Appendix");
			XmlElement isAppendElement = xmlDocument.CreateElement("IsAppend");
			XmlElement fileNameElement = xmlDocument.CreateElement("FileName");
			XmlElement fileSizeElement = xmlDocument.CreateElement("FileSize");
			suggestionElement.AppendChild(userInfoElement);
			suggestionElement.AppendChild(problemElement);
			userInfoElement.AppendChild(timeFlagElement);
			userInfoElement.AppendChild(companyElement);
			userInfoElement.AppendChild(nameElement);
			userInfoElement.AppendChild(contactElement);
			problemElement.AppendChild(topicElement);
			problemElement.AppendChild(expressionElement);
			problemElement.AppendChild(appendixElement);
			appendixElement.AppendChild(isAppendElement);
			appendixElement.AppendChild(fileNameElement);
			appendixElement.AppendChild(fileSizeElement);
			
			timeFlagElement.InnerXml = DateTime.Now.ToString();
			companyElement.InnerText = tbxCompany.Text;
			nameElement.InnerText = tbxName.Text;
			contactElement.InnerText = tbxContact.Text;
			if (FileBytes == null)
			{
                FileBytes = new byte[0];
			}
			fileNameElement.InnerText = tbxFilePath.Text;
			fileSizeElement.InnerXml = FileBytes.Length.ToString();
			if (FileBytes.Length != 0)
			{
				isAppendElement.InnerText = "True";
			}
			else
			{
                isAppendElement.InnerText = "False";
			}
			topicElement.InnerText = tbxProblem.Text;
			expressionElement.InnerText = tbxExpression.Text;
			byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlDocument.InnerXml);
			int xmlLength = xmlBytes.Length;
			int fileLength = FileBytes.Length;
			byte[] xmlLengthBytes = BitConverter.GetBytes(xmlLength);
			byte[] fileLengthBytes = BitConverter.GetBytes(fileLength);
			byte[] packet = new byte[xmlLength + fileLength + 8];
			Array.Copy(xmlLengthBytes, packet, 4);
			Array.Copy(xmlBytes, 0, packet, 4, xmlBytes.Length);
			Array.Copy(fileLengthBytes, 0, packet, 4 + xmlBytes.Length, 4);
			Array.Copy(FileBytes, 0, packet, 8 + xmlBytes.Length, FileBytes.Length);
			return packet;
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
			Uri resourceLocator = new Uri("/BoxV2_02;component/ui/msgwin/suggestion.xaml", UriKind.Relative);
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
				((Suggestion)target).Loaded += Window_Loaded;
				break;
			case 2:
				titlegrid = (Grid)target;
				titlegrid.MouseLeftButtonDown += Titlegrid_MouseLeftButtonDown;
				break;
			case 3:
				lbTitle = (Label)target;
				break;
			case 4:
				recCloseWin = (Rectangle)target;
				recCloseWin.MouseLeftButtonDown += RecWinIco_MouseLeftButtonDown;
				break;
			case 5:
				lbProblem = (Label)target;
				break;
			case 6:
				lbExpression = (Label)target;
				break;
			case 7:
				tbxProblem = (TextBox)target;
				break;
			case 8:
				tbxExpression = (TextBox)target;
				break;
			case 9:
				lbAppendix = (Label)target;
				break;
			case 10:
				tbxFilePath = (TextBox)target;
				break;
			case 11:
				btnUpload = (Button)target;
				btnUpload.Click += btnUpload_Click;
				break;
			case 12:
				lbXuantian = (Label)target;
				break;
			case 13:
				lbName = (Label)target;
				break;
			case 14:
				tbxName = (TextBox)target;
				break;
			case 15:
				lbCompany = (Label)target;
				break;
			case 16:
				tbxCompany = (TextBox)target;
				break;
			case 17:
				lbContact = (Label)target;
				break;
			case 18:
				lbTelHint = (Label)target;
				break;
			case 19:
				tbxContact = (TextBox)target;
				tbxContact.TextChanged += tbxContact_TextChanged;
				break;
			case 20:
				btnCancel = (Button)target;
				btnCancel.Click += btnCancel_Click;
				break;
			case 21:
				btnEnter = (Button)target;
				btnEnter.Click += btnEnter_Click;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
