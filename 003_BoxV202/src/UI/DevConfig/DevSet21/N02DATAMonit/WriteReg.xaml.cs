/*
 * Dialog that writes a typed register value for the given FMObject. On load it fills the box with
 * the current monitored value and shows the object's type and number scale. OK checks the text
 * against the object's scale, stores it as the object's WriteValue, then writes ObjWriteChar to
 * the object's offset address on the SD or CPU target and closes. Check and write failures are
 * shown as messages, and the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BasePublicLib.Comm;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.DevComm21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// WriteReg.xaml 的交互逻辑
    /// </summary>
    public partial class WriteReg : Window
    {
        FMObject FreeObj;
        public WriteReg(FMObject fmobj)
        {
            InitializeComponent();
            FreeObj = fmobj;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                dbxValue.Text = FreeObj.MonitValue;
                lbObjType.Content = FreeObj.ShowObjType+" "+FreeObj.ShowNumScale;
                if (!MLanguage.IsChinese)
                {
                   lbRegValue.Content = "Reg Value：";
                    lbValueType.Content = "Value Type：";
                    btnCancel.Content = "Cancel";
                    btnOK.Content = "OK";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns normally only when the text is non-empty and is accepted by the checker chosen
        /// for ShowScale; otherwise it throws a localized format error, which BtnOK_Click shows.
        /// For "10进制" the checker depends on ObjType: "浮点" and "双精度" use IsFloat, and every other
        /// type uses IsInteger. A scale not named in the switch always fails, so such an object can
        /// never be written.
        /// </summary>
        private void CheckInput()
        {
            if (dbxValue.Text.Length > 0)
            {
                if (FreeObj.ShowScale == "10进制")
                {
                    if (FreeObj.ObjType == "浮点" || FreeObj.ObjType == "双精度")
                    {
                        if (StringFormat.IsFloat(dbxValue.Text)) return;
                    }
                    else
                    {
                        if (StringFormat.IsInteger(dbxValue.Text)) return;
                    }
                }
                else
                {
                    switch (FreeObj.ShowScale)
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
                        default:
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
                CheckInput();
                // The target is chosen by ObjNameType: "SD" objects go to XNetType.SD, and all
                // others go to XNetType.CPU.
                XNetType targetType = XNetType.CPU;
                if (FreeObj.ObjNameType == "SD")
                {
                    targetType = XNetType.SD;
                }
                FreeObj.WriteValue = dbxValue.Text;
                // WriteValue is set before ObjWriteChar is read. When ObjWriteChar is null nothing
                // is written, no message appears and the dialog stays open.
                if (FreeObj.ObjWriteChar != null)
                {
                        Init.WriteRegs(targetType, FreeObj.ObjOffAddr, FreeObj.ObjWriteChar);
                        MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"), 500);
                        this.Close();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
