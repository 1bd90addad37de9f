/*
 * Runs vhui32.exe through hidden cmd.exe calls and learns each outcome from a text file that the
 * tool writes with -r. Every public method first clears its result file, sends one command, waits
 * for cmd to end, then reads the file and matches known phrases. The match becomes a two-language
 * MsgHint message or, for DeviceList and LicenseInfo, a return value. File names and paths are
 * static and fixed: AutoResult.txt is shared by three methods and LicenseResult.txt by two, so
 * calls that share a file must run one after another.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace SolvoTec.Business.VirtualTrans
{
    internal class VirtualUsb32
    {
        #region 变量声明
        //文件输出路径
        static private readonly string virUsbFilePath = GlbObj.Init.ApplicationPath;
        /// <summary>
        /// virUsbFilePath is joined to each file name without a separator, so it must already end
        /// in one; VirServerInstall sends this -i request and reads the answer from
        /// VihuiInstall.txt.
        /// </summary>
        static private string serverIstall = "vhui32.exe -i -r \"" + virUsbFilePath + "VihuiInstall.txt\"";
        /// <summary>
        /// These three prefixes stop inside an open quote; the calling method adds the value, the
        /// closing quote and a -r target.
        /// </summary>
        static private string serverLicense = "vhui32.exe -t \"LICENSE SERVER,";
        static private string licenseStatus = "vhui32.exe -t \"LIST LICENSES\" -r \"" + virUsbFilePath + "LicenseResult.txt\"";
        /// <summary>
        /// deviceList and autoList send the same LIST request to two different files;
        /// DeviceAutoFind reads the LIST answer from AutoFind.txt, and the autoFind request then
        /// reuses that file.
        /// </summary>
        static private string deviceList = "vhui32.exe -t \"LIST\" -r \"" + virUsbFilePath + "LIST.txt\"";
        static private string autoList = "vhui32.exe -t \"LIST\" -r \"" + virUsbFilePath + "AutoFind.txt\"";
        static private string autoFind = "vhui32.exe -t \"AUTOFIND\" -r \"" + virUsbFilePath + "AutoFind.txt\"";
        static private string deviceStopAuto = "vhui32.exe -t \"AUTO USE CLEAR ALL\" -r \"" + virUsbFilePath + "AutoResult.txt\"";
        static private string deviceUse = "vhui32.exe -t \"USE,";
        static private string deviceStop = "vhui32.exe -t \"STOP USING,";

        //cmd相对路径       
        static private string relativePath = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VirtualUSB\";
        #endregion        

        #region 方法实现
        //安装虚拟串口服务
        public static void VirServerInstall()
        {
            // Removing the old file first makes sure the read reflects only this run; if no reply
            // is written, ReadAllText throws and the catch shows the install failure. File.Delete
            // does not throw for a file that simply isn't there.
            File.Delete(virUsbFilePath + "VihuiInstall.txt");
            CmdCommand(serverIstall);
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "VihuiInstall.txt");
                // Checked in order: both the already-running and the installed-and-started texts
                // are treated as success, error 2 maps to a path error, and anything else gets the
                // generic error.
                if (sr.Contains("is already running as a service"))
                {
                    MsgHint.Show(MLanguage.Switch("后台服务已成功安装", "Background service installed successfully"));
                }
                else
                {
                    if (sr.Contains("installed and started successfully"))
                    {
                        MsgHint.Show(MLanguage.Switch("后台服务安装成功", "Background service installed successfully"));
                    }
                    else
                    {
                        if (sr.Contains("service StartService failed, error 2"))
                        {
                            MsgHint.Show(MLanguage.Switch("后台服务文件路径错误", "Background service file path error"));
                        }
                        else
                        {
                            MsgHint.Show(MLanguage.Switch("后台服务发生异常错误", "An error occurred in the background service"));
                        }
                    }
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("后台服务安装失败", "Background service installation failed"));
            }
        }

        //开启自动查询
        public static void DeviceAutoFind()
        {
            File.Delete(virUsbFilePath + "AutoFind.txt");
            // This LIST answer serves only to read whether auto-find is on or off.
            CmdCommand(autoList);
            try
            {
                //查询自动发现状态
                string sr = File.ReadAllText(virUsbFilePath + "AutoFind.txt");
                if (sr.Contains("Auto-Find currently on"))
                {
                    MsgHint.Show(MLanguage.Switch("自动查询设备已开启", "Automatic query device enabled"));
                }
                else
                {
                    if (sr.Contains("Auto-Find currently off"))
                    {
                        //开启自动发现
                        File.Delete(virUsbFilePath + "AutoFind.txt");
                        CmdCommand(autoFind);
                        // The file is deleted before the AUTOFIND run, so this read returns only
                        // what that run wrote, and throws if it wrote nothing. When OK is absent
                        // the exception message is shown.
                        sr = File.ReadAllText(virUsbFilePath + "AutoFind.txt");
                        if (sr.Contains("OK"))
                        {
                            MsgHint.Show(MLanguage.Switch("开启自动查询设备成功", "Open automatic query device successfully"));
                        }
                        else
                        {
                            MsgHint.Show(MLanguage.Switch("开启自动查询设备异常", "Enable automatic query device exception"));
                        }
                    }
                    else
                    {
                        MsgHint.Show(MLanguage.Switch("开启自动查询设备异常", "Enable automatic query device exception"));
                    }
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("开启自动查询设备失败", "Failed to start automatic query device"));
            }
        }

        //关闭自启动设备
        public static void DeviceStopAuto()
        {
            File.Delete(virUsbFilePath + "AutoResult.txt");
            CmdCommand(deviceStopAuto);
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "AutoResult.txt");
                // A reply containing OK produces no message; only its absence is reported.
                if (!sr.Contains("OK"))
                {
                    MsgHint.Show(MLanguage.Switch("关闭自启设备异常", "Close auto-start device exception"));
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("关闭自启设备失败", "Failed to close self-starting device"));
            }
        }

        //刷新设备列表
        public static string[] DeviceList()
        {
            File.Delete(virUsbFilePath + "LIST.txt");
            // CmdCommand1 launches the process the same way as CmdCommand and differs only in the
            // error message it shows.
            CmdCommand1(deviceList);
            // On a failed read sr remains empty, Split returns nothing, and the caller receives an
            // array with one empty string.
            string sr = "";
            try
            {
                sr = File.ReadAllText(virUsbFilePath + "LIST.txt");
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备刷新指令执行异常", "Device refresh instruction execution exception"));
            }
            // The text is split at each arrow, and the first piece, whatever comes before the
            // first arrow, counts as a header. Example: head-->Dev A\r\nx-->Phone
            // Android\r\n-->Dev B\r\n gives four pieces. Dropping the header and the Android piece
            // leaves two, which StrEndDel shortens to Dev A\r\n and Dev B\r\n.
            string[] stringSeparators = new string[] { "-->" };
            ArrayList res = new ArrayList(sr.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries));
            // With zero or one piece there is no device text after a header, and the method
            // returns one empty string instead of an empty array.
            if (res.Count == 1)
            {
                string[] rest = new string[] { "" };
                return rest;
            }
            if (res.Count == 0)
            {
                string[] rest = new string[] { "" };
                return rest;
            }
            res.RemoveRange(0, 1);

            // The Android filter runs over the entries that remain.
            for (int i = res.Count - 1; i >= 0; i--)
            {
                if (res[i].ToString().Contains("Android"))
                {
                    res.RemoveAt(i);
                }
            }
            // The remaining pieces are copied into a typed string array so each can be trimmed in
            // place below.
            string[] destArray = (string[])res.ToArray(typeof(string));
            for (int i = 0; i < destArray.Length; i++)
            {
                destArray[i] = StrEndDel(destArray[i]);
            }
            return destArray;
        }

        //写授权信息
        public static void LicenseWrite(string license)
        {
            File.Delete(virUsbFilePath + "InputLicense.txt");
            // Quotes are removed and null is treated as empty so the value cannot end the quoted
            // -t argument; for example ab"cd goes out as abcd.
            CmdCommand(serverLicense + (license ?? "").Replace("\"", "") + "\" -r \"" + virUsbFilePath + "InputLicense.txt\"");
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "InputLicense.txt");
                // This check needs an exact match of OK plus CRLF, not a substring; a reply with
                // anything more, such as a second line, is reported as a format failure.
                if (sr == "OK\r\n")
                {
                    MsgHint.Show(MLanguage.Switch("授权码写入成功", "Authorization code was written successfully"));
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("授权码写入失败，请核对授权码格式", "Authorization code failed to write, please check the authorization code format"));
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("授权码写入失败", "Authorization code write failed"));
            }
        }

        //读取授权码状态
        public static void LicenseStatu()
        {
            File.Delete(virUsbFilePath + "LicenseResult.txt");
            CmdCommand(licenseStatus);
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "LicenseResult.txt");
                // Any occurrence of unlimited in the reply is taken as a valid licence.
                if (sr.Contains("unlimited"))
                {
                    MsgHint.Show(MLanguage.Switch("检测到成功授权设备", "Successfully authorized device detected"));
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("未检测到成功授权设备", "No successful authorized device detected"));
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("授权码状态读取失败", "Authorization code state read failed"));
            }
        }
        //读取授权信息
        public static string LicenseInfo()
        {
            // Returns the raw reply text or, on a read failure, the localised error string; both
            // come back as plain strings.
            File.Delete(virUsbFilePath + "LicenseResult.txt");
            CmdCommand(licenseStatus);
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "LicenseResult.txt");
                return sr;
            }
            catch
            {
                return MLanguage.Switch("授权码信息读取异常", "Authorization code information read exception");
            }
        }
        //启用设备
        public static void DeviceUse(string deviceName)
        {
            File.Delete(virUsbFilePath + "AutoResult.txt");
            // For a name Dev A the command becomes vhui32.exe -t "USE,Dev A" -r plus the quoted
            // AutoResult.txt path; quotes in the name are removed first.
            CmdCommand(deviceUse + (deviceName ?? "").Replace("\"", "") + "\" -r \"" + virUsbFilePath + "AutoResult.txt\"");
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "AutoResult.txt");
                // OK is checked first, so a reply containing both OK and FAILED is shown as
                // success; FAILED alone is shown as still being applied.
                if (sr.Contains("OK"))
                {
                    MsgHint.Show(MLanguage.Switch("设备成功启用", "Device enabled successfully"));
                }
                else
                {
                    if (sr.Contains("FAILED"))
                    {
                        MsgHint.Show(MLanguage.Switch("设备启用正在应用中", "Device enabled in application"));
                    }
                    else
                        MsgHint.Show(MLanguage.Switch("设备启用异常", "Device enabled exception"));
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备启用失败", "Device enabled Failed"));
            }
        }

        //停用设备
        public static void DeviceStopUse(string deviceName)
        {
            File.Delete(virUsbFilePath + "AutoResult.txt");
            // Builds the command like DeviceUse but with STOP USING, and interprets the reply the
            // same way.
            CmdCommand(deviceStop + (deviceName ?? "").Replace("\"", "") + "\" -r \"" + virUsbFilePath + "AutoResult.txt\"");
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "AutoResult.txt");
                if (sr.Contains("OK"))
                {
                    MsgHint.Show(MLanguage.Switch("设备已成功停用", "Device has been successfully disabled"));
                }
                else
                {
                    if (sr.Contains("FAILED"))
                    {
                        MsgHint.Show(MLanguage.Switch("设备停用正在应用中", "Device disable in progress"));
                    }
                    else
                        MsgHint.Show(MLanguage.Switch("设备停用异常", "Device disable exception"));
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备停用失败", "Device disable failure"));
            }
        }

        //执行CMD指令
        public static void CmdCommand(string command)
        {
            try
            {
                // cmd /C runs the given string and exits. The tool name carries no path, so cmd
                // resolves it from the working directory assigned on the next line.
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/S /C " + command);
                startInfo.WorkingDirectory = relativePath;
                startInfo.CreateNoWindow = true;  //不出来小黑框
                startInfo.UseShellExecute = true;  //答案是不需要使用操作系统外壳程序启动。
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;  //响应用户命令。 如果没有用户交互，则 UseShellExecute 设置为 false 时，该属性不起作用。

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;  //设置启动
                    // The wait below stops after 10.5 seconds. If cmd has not ended by then, the
                    // caller still reads its result file, which may be absent or partly written.
                    process.Start();
                    //设置cmd指令超时时间(可能卡死)
                    process.WaitForExit(10500);
                }
            }
            catch
            {
                // Any start error is shown and swallowed here, so the calling method still goes on
                // to read its file.
                MsgHint.Show(MLanguage.Switch("CMD指令执行异常", "CMD instruction execution exception"));
            }
        }

        //执行CMD指令--强制给32位程序发
        public static void CmdCommand1(string command)
        {
            try
            {
                // Uses the same start settings and 10.5-second wait as CmdCommand; just the
                // failure message is different.
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/S /C " + command);
                startInfo.WorkingDirectory = relativePath;
                startInfo.CreateNoWindow = true;  //不出来小黑框  
                startInfo.UseShellExecute = true;  //答案是不需要使用操作系统外壳程序启动。 
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;  //响应用户命令。 如果没有用户交互，则 UseShellExecute 设置为 false 时，该属性不起作用。

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;  //设置启动
                    process.Start();
                    //设置cmd指令超时时间(可能卡死)
                    process.WaitForExit(10500);
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("LIST-CMD指令执行异常", "LIST-CMD instruction execution exception"));
            }
        }

        //去换行符
        static private string StrEndDel(string str)
        {
            // Returns the text through the first newline, newline included, and discards what
            // follows. Example: Dev A\r\nx has its \n at index 6, and Remove(7) leaves Dev A\r\n.
            // A string with no newline, or one starting with a newline, becomes empty.
            int m = str.IndexOf('\n');
            if (m > 0)
            {
                str = str.Remove(m + 1); //去换行符
            }
            else
            {
                str = "";
            }
            return str;
        }

        #endregion

    }
}
