/*
 * Dialog that writes a new register value for a monitored object. Loading fills the box with the
 * current value and shows the object's type and number scale. OK first runs CheckInput, which
 * throws on text that doesn't fit the scale. It then picks the link from the object's name type,
 * hands the text to the object and writes ObjWriteChar at the object's address. Any thrown error,
 * from the check or the write, is shown and the dialog stays open.
 */
using System;
using System.Windows;
using BasePublicLib.Comm;
using BoxV2_02_Aiot.Business.ConfigDoc;
using static BoxV2_02_Aiot.Business.DevComm;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    public partial class WriteReg : Window
    {
        private FMObject FreeObj;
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
                lbObjType.Content = FreeObj.ShowObjType + " " + FreeObj.ShowNumScale;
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
        /// Returns silently only when the text passes the check for the object's scale; every other
        /// path, including empty text and a scale not listed below, reaches the throw at the end.
        /// </summary>
        private void CheckInput()
        {
            if (dbxValue.Text.Length > 0)
            {
                // In decimal the check depends on the type: the floating and double types use
                // IsFloat, and every other type uses IsInteger.
                if (FreeObj.ShowScale == "10进制")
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
                    // Each case breaks out to the throw when its check fails, so binary, octal,
                    // hex and unsigned text each get exactly one test.
                    switch (FreeObj.ShowScale)
                    {
                        case "2进制":
                            {
                                if (StringFormat.Is2Scale(dbxValue.Text))
                                    return;
                                break;
                            }
                        case "8进制":
                            {
                                if (StringFormat.Is8Scale(dbxValue.Text))
                                    return;
                                break;
                            }
                        case "16进制":
                            {
                                if (StringFormat.Is16Scale(dbxValue.Text))
                                    return;
                                break;
                            }
                        case "无符号":
                            {
                                if (StringFormat.IsNumber(dbxValue.Text))
                                    return;
                                break;
                            }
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
                XNetType WriteType = XNetType.D;
                // Objects whose name type is "SD" are written over the SD node link, and all
                // others use the serial link.
                if (FreeObj.ObjNameType == "SD")
                {
                    WriteType = XNetType.SD;
                }
                // WriteValue is set before ObjWriteChar is read, and the write sends ObjWriteChar
                // rather than the raw text.
                FreeObj.WriteValue = dbxValue.Text;
                // When ObjWriteChar is null nothing is written and the dialog stays open with no
                // message.
                if (FreeObj.ObjWriteChar != null)
                {
                    Init.WriteRegs(WriteType, FreeObj.ObjOffAddr, FreeObj.ObjWriteChar);
                    MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"), 500);
                    Close();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }


}
