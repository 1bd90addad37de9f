/*
 * Collects a feedback report with at most one attachment and hands it to SuggesReport.ReportBytes
 * as one framed byte array. btnUpload_Click reads the chosen file into FileBytes, which stays set
 * until another file replaces it, and shows only the file's name in tbxFilePath. On Enter,
 * GetSendBytes checks that a problem is given and builds an XML document from the text boxes and
 * the attachment size. It then packs the XML and the file bytes behind length prefixes.
 */
using BoxUser.Business;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

namespace BoxUser.UI.MsgWin
{
    /// <summary>
    /// Suggestion.xaml 的交互逻辑
    /// </summary>
    public partial class Suggestion : Window
    {
        /// <summary>
        /// Raw content of the current attachment. It is null until a file is chosen, and
        /// GetSendBytes turns null into an empty array so the frame always has its second length
        /// field.
        /// </summary>
        private Byte[] FileBytes;


        /// <summary>
        /// The Chinese branch rewrites the labels with their XAML defaults and leaves the title and
        /// buttons as they are. The English branch translates those as well.
        /// </summary>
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
                btnUpload.Content = "uploading";
                btnCancel.Content = "Cancel";
                btnEnter.Content = "Enter";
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

        //无边框窗口拖动
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        //窗口按钮
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;

            // Dispatches on the Name of the clicked rectangle, so a rectangle's x:Name in XAML
            // must match a case here to have any effect.
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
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
                // Any exception, including the empty-problem check, shows its message and keeps
                // the window open with the typed text intact. The window closes only after
                // ReportBytes returns.
                Byte[] send = GetSendBytes();
                SuggesReport.ReportBytes(send);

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
            // lbTelHint sits under the transparent tbxContact as a placeholder. It is hidden as
            // soon as any text is typed and shown again when the box is emptied.
            if (tbxContact.Text.Length > 0)
                lbTelHint.Visibility = Visibility.Hidden;
            else
                lbTelHint.Visibility = Visibility.Visible;
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-empty tbxFilePath means FileBytes already holds a file. Declining the
                // prompt keeps that file, and cancelling the file dialog also leaves it unchanged.
                if (tbxFilePath.Text.Length > 0)
                {
                    if (!MsgHint.Show(MLanguage.Switch("单次只能上传一个附件，是否用新文件替换之前附件", "Only one attachment can be uploaded at a time. Do you want to replace the previous attachment with a new file"), MLanguage.Switch("提示", "Hint"), MessageBoxButton.OKCancel))
                        return;
                }

                Microsoft.Win32.OpenFileDialog of = new Microsoft.Win32.OpenFileDialog();

                if (of.ShowDialog() == true)
                {
                    FileInfo fi = new FileInfo(of.FileName);

                    // The limit is 10 * 1024 * 1024 = 10485760 bytes; a file of exactly that size
                    // is still accepted.
                    if (fi.Length > 10 * 1024 * 1024)
                    {
                        MsgHint.Show(MLanguage.Switch("单个文件大小不能超过10M！", "The size of a single file cannot exceed 10 MB!"));
                        return;
                    }

                    // The whole file is read into memory here, so later changes to it on disk do
                    // not reach the report.
                    FileBytes = File.ReadAllBytes(fi.FullName);
                    tbxFilePath.Text = fi.Name;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        //包：4个字节标识报文内容的大小，接着后面是报文内容
        private Byte[] GetSendBytes()
        {
            // Whitespace-only input also counts as empty.
            if (String.IsNullOrWhiteSpace(tbxProblem.Text))
                throw new Exception("问题描述不能为空");

            XmlDocument xmlDoc = new XmlDocument();

            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("Suggestion");
            xmlDoc.AppendChild(root);
            XmlElement UserInfo = xmlDoc.CreateElement("UserInfo");
            XmlElement TimeFlag = xmlDoc.CreateElement("TimeFlag");
            XmlElement Company = xmlDoc.CreateElement("Company");
            XmlElement Name = xmlDoc.CreateElement("Name");
            XmlElement Contact = xmlDoc.CreateElement("Contact");
            XmlElement Problem = xmlDoc.CreateElement("Problem");
            XmlElement Topic = xmlDoc.CreateElement("Topic");
            XmlElement Expression = xmlDoc.CreateElement("Expression");
            XmlElement Appendix = xmlDoc.CreateElement("Appendix");
            XmlElement IsAppend = xmlDoc.CreateElement("IsAppend");
            XmlElement FileName = xmlDoc.CreateElement("FileName");
            XmlElement FileSize = xmlDoc.CreateElement("FileSize");
            root.AppendChild(UserInfo);
            root.AppendChild(Problem);
            UserInfo.AppendChild(TimeFlag);
            UserInfo.AppendChild(Company);
            UserInfo.AppendChild(Name);
            UserInfo.AppendChild(Contact);
            Problem.AppendChild(Topic);
            Problem.AppendChild(Expression);
            Problem.AppendChild(Appendix);
            Appendix.AppendChild(IsAppend);
            Appendix.AppendChild(FileName);
            Appendix.AppendChild(FileSize);
            // DateTime.Now.ToString uses the current culture, so the TimeFlag format follows the
            // user's regional settings.
            TimeFlag.InnerText = DateTime.Now.ToString();
            Company.InnerText = tbxCompany.Text;
            Name.InnerText = tbxName.Text;
            Contact.InnerText = tbxContact.Text;
            if (FileBytes == null)
                FileBytes = new Byte[0];
            FileName.InnerText = tbxFilePath.Text;
            FileSize.InnerText = FileBytes.Length.ToString();
            // IsAppend comes from the byte count, not the file name, so an empty chosen file
            // reports False while FileName still carries its name.
            if (FileBytes.Length > 0)
                IsAppend.InnerText = "True";
            else
                IsAppend.InnerText = "False";
            Topic.InnerText = tbxProblem.Text;
            Expression.InnerText = tbxExpression.Text;

            // xmlLength counts UTF-8 bytes, not characters; common Chinese characters take three
            // bytes each.
            Byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlDoc.InnerXml);
            int xmlLength = xmlBytes.Length;
            int fileLength = FileBytes.Length;
            // BitConverter writes each int in the byte order of the running machine, which is
            // little-endian on typical x86 PCs.
            Byte[] iSize1 = BitConverter.GetBytes(xmlLength);
            Byte[] iSize2 = BitConverter.GetBytes(fileLength);


            // The layout is [XML length][XML][file length][file]. With 300 bytes of XML and a
            // 1000-byte file, the array is 1308 bytes, the second length sits at offset 304 and
            // the file starts at 308. Without a file, the array is 308 bytes and ends in four zero
            // bytes.
            Byte[] sendBytes = new Byte[xmlLength + fileLength + 8];//4个字节标识报文内容的大小，接着后面是报文内容
            Array.Copy(iSize1, sendBytes, 4);
            Array.Copy(xmlBytes, 0, sendBytes, 4, xmlBytes.Length);
            Array.Copy(iSize2, 0, sendBytes, 4 + xmlBytes.Length, 4);
            Array.Copy(FileBytes, 0, sendBytes, 4 + xmlBytes.Length + 4, FileBytes.Length);

            return sendBytes;
        }
    }
}
