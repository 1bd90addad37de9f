/*
 * Loads PLC model display names from Serial.ini in the application folder the first time Init is
 * read. DevTypeInfo is indexed by series number and then by model number. Every slot starts as the
 * localized unknown-device label and is overwritten by the UserSeeModel values found in the file.
 * A malformed section is skipped on its own, while a failure outside the sections shows a message
 * box and leaves the table partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BoxUser.Business
{
    class PlcTypeParse
    {
        private static PlcTypeParse _init;
        public static PlcTypeParse Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new PlcTypeParse();
                    _init.ReadDevTypeInfo();
                }
                return _init;
            }
            set { _init = value; }
        }

        private void ReadDevTypeInfo()
        {
            try
            {
                DevTypeInfo.Clear();
                string inifilepath = System.AppDomain.CurrentDomain.BaseDirectory + "Serial.ini";
                List<string> sections = OperateIniFile.ReadSections(inifilepath);
                // SerialNum sizes the outer list at SerialNum + 1, so series numbers 1 to
                // SerialNum index it directly and slot 0 holds only the unknown label.
                int serialnum = Convert.ToInt32(OperateIniFile.ReadIniData("Serial", "SerialNum", inifilepath));
                List<string> SerialNameList = new List<string>();
                for (int i = 0; i < serialnum + 1; i++)
                {
                    List<string> tempModelNameList = new List<string>();
                    DevTypeInfo.Add(tempModelNameList);
                    string tempSerialName = "-----";
                    SerialNameList.Add(tempSerialName);
                }
                string UnknowMsg = MLanguage.Switch("未知设备", "Unknown Device");
                DevTypeInfo[0].Add(UnknowMsg);
                foreach (string key in sections)
                {
                    // A section named "SerialN" gives series N its name and model count. The plain
                    // Serial section also matches, but its empty number fails to convert and is
                    // skipped.
                    if (key.Contains("Serial"))
                    {
                        try
                        {
                            int temposrnum = Convert.ToInt32(key.Replace("Serial", ""));
                            int tempModelNum = Convert.ToInt32(OperateIniFile.ReadIniData(key, "ModelNum", inifilepath));
                            SerialNameList[temposrnum] = OperateIniFile.ReadIniData(key, "Name", inifilepath);
                            // ModelNum + 1 slots let model numbers index directly. Serial1 with
                            // Name=X and ModelNum=3 gives DevTypeInfo[1] four unknown entries.
                            for (int i = 0; i < tempModelNum + 1; i++)
                            {
                                string tempUnknow = MLanguage.Switch("未知设备", "Unknown Device");
                                DevTypeInfo[temposrnum].Add(tempUnknow);
                            }
                        }
                        catch { continue; }
                    }
                    else
                    {
                        try
                        {
                            // Other sections are named series name, then '_', then model number,
                            // and that series section must come earlier in the file's section
                            // order. Continuing the example, X_2 with UserSeeModel=Y sets
                            // DevTypeInfo[1][2] to Y. A name without '_' or a number out of range
                            // throws and is skipped.
                            string tempSrlName = key.Substring(0, key.IndexOf("_"));
                            if (SerialNameList.Contains(tempSrlName))
                            {
                                int serialindex = SerialNameList.IndexOf(tempSrlName);
                                int tempMdlIndex= Convert.ToInt32(key.Substring(key.IndexOf("_") + 1));
                                DevTypeInfo[serialindex][tempMdlIndex] = OperateIniFile.ReadIniData(key, "UserSeeModel", inifilepath);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("解析PLC类型文件失败");
            }
        }

        public List<List<string>> DevTypeInfo = new List<List<string>>();
    }
}
