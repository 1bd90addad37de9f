/*
 * Lets the user write one monitored register value. On load, the text box is filled with the
 * current monitored value and the type and number base are shown, with English labels when the UI
 * is not Chinese. On OK, the text is validated against the base and type and stored in WriteValue.
 * Then, if ObjWriteChar is set, it is sent through the shared XNet connection, either remotely by
 * device ID or locally. Any exception, including a validation failure, is shown as a message and
 * leaves the dialog open.
 */
using System;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business;
using static BoxV2_02.Business.GlbObj;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using XNetClient;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// WriteReg.xaml 的交互逻辑
    /// </summary>
    public partial class WriteReg : Window
    {
        //自由列表
        Business.ConfigDoc.FMObject FreeObj;
        XNetClient.XNet ComXNetObj;

        public WriteReg(Business.ConfigDoc.FMObject fmobj, XNetClient.XNet xnetobj)
        {
            InitializeComponent();

            FreeObj = fmobj;
            ComXNetObj = xnetobj;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                dbxValue.Text = FreeObj.MonitValue;
                this.lbObjType.Content = FreeObj.ShowObjType + " " + FreeObj.ShowNumScale;

                //语言选择
                if(!MLanguage.IsChinese)
                {
                    this.lbRegValue.Content = "Reg Value：";
                    this.lbValueType.Content = "Value Type：";
                    this.btnCancel.Content = "Cancel";
                    this.btnOK.Content = "OK";
                }
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Returns normally only for non-empty text that passes the check for ShowScale, for
        /// example Is16Scale for "16进制". Decimal uses the float check for 浮点/双精度 and the integer
        /// check otherwise. An unlisted base, empty text or a failed check falls through to the
        /// throw.
        /// </summary>
        private void CheckInput()
        {
            if(dbxValue.Text.Length > 0)
            {
                if(FreeObj.ShowScale == "10进制")
                {
                    if (FreeObj.ObjType == "浮点" || FreeObj.ObjType == "双精度")
                    {
                        if (StringFormat.IsFloat(dbxValue.Text))
                            return;
                    }
                    else
                    {
                        if (StringFormat.IsInteger(dbxValue.Text))
                            return;
                    }
                }
                else
                {
                    switch(FreeObj.ShowScale)
                    {
                        case "2进制":
                            if (StringFormat.Is2Scale(dbxValue.Text)) return;
                            break;
                        case "8进制":
                            if (StringFormat.Is8Scale(dbxValue.Text)) return;
                            break;
                        case "16进制":
                            if (StringFormat.Is16Scale(dbxValue.Text)) return;
                            break;
                        case "无符号":
                            if (StringFormat.IsNumber(dbxValue.Text)) return;
                            break;
                    }
                }
            }

            throw new Exception(MLanguage.Switch("输入字符串不符合规范格式", "The input string does not conform to the canonical format"));
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throws on bad input, so nothing below runs.
                CheckInput();

                // Only objects whose ObjNameType is "SD" use SetSD; all others write to SetCtrl.
                XNetRegs regtype = XNetRegs.SetCtrl;
                if(FreeObj.ObjNameType == "SD")
                {
                    regtype = XNetRegs.SetSD;
                }

                FreeObj.WriteValue = dbxValue.Text;

                // If ObjWriteChar is null, nothing is sent, no success hint appears and the dialog
                // stays open, although WriteValue was already updated.
                if (FreeObj.ObjWriteChar != null)
                {
                    if(Business.GlbObj.Init.IsRemote)
                    {
                        // Both paths use ObjOffAddr, cast to UInt32, as the register offset.
                        ComXNetObj.WriteRegs_Remote(Business.GlbObj.Init.DeviceID, regtype, (UInt32)FreeObj.ObjOffAddr, FreeObj.ObjWriteChar);
                    }
                    else
                    {
                        ComXNetObj.WriteRegs(regtype, (UInt32)FreeObj.ObjOffAddr, FreeObj.ObjWriteChar);
                    }

                    // Closing happens only after the write call returns; a throwing write is
                    // caught below and keeps the dialog open.
                    MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"), 500);
                    this.Close();
                }
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
