/*
 * Drives the vhui64.exe command-line client through hidden cmd.exe runs and reads its replies back
 * from text files. Each public method deletes its result file, builds a command that tells the
 * tool to write its reply there with -r, waits for cmd to exit, then reads the file. It turns
 * phrases found in the reply into a bilingual MsgHint message or, for DeviceList and LicenseInfo,
 * into a return value. All state is static and the file names are fixed. DeviceStopAuto, DeviceUse
 * and DeviceStopUse all use AutoResult.txt, and LicenseStatu and LicenseInfo share
 * LicenseResult.txt, so calls that share a file must not overlap.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace BoxV2_02_Aiot.Business.VirtualTrans
{
    internal class VirtualUsb
    {
        #region 变量声明
        //文件输出路径
        static private readonly string virUsbFilePath = GlbObj.Init.ApplicationPath;
        /// <summary>
        /// Result file names are appended to virUsbFilePath with no separator, so that path must
        /// end with one; VirServerInstall sends this -i request and reads the reply from
        /// VihuiInstall.txt.
        /// </summary>
        static private string serverIstall = "vhui64.exe -i -r \"" + virUsbFilePath + "VihuiInstall.txt\"";
        /// <summary>
        /// serverLicense, deviceUse and deviceStop end inside an open quote: their callers append
        /// the argument, the closing quote and their own -r target.
        /// </summary>
        static private string serverLicense = "vhui64.exe -t \"LICENSE SERVER,";
        static private string licenseStatus = "vhui64.exe -t \"LIST LICENSES\" -r \"" + virUsbFilePath + "LicenseResult.txt\"";
        /// <summary>
        /// deviceList and autoList send the same LIST request to different files; DeviceAutoFind
        /// reads the auto-find state from the LIST reply in AutoFind.txt, and autoFind then writes
        /// to that same file.
        /// </summary>
        static private string deviceList = "vhui64.exe -t \"LIST\" -r \"" + virUsbFilePath + "LIST.txt\"";
        static private string autoList = "vhui64.exe -t \"LIST\" -r \"" + virUsbFilePath + "AutoFind.txt\"";
        static private string autoFind = "vhui64.exe -t \"AUTOFIND\" -r \"" + virUsbFilePath + "AutoFind.txt\"";
        static private string deviceStopAuto = "vhui64.exe -t \"AUTO USE CLEAR ALL\" -r \"" + virUsbFilePath + "AutoResult.txt\"";
        static private string deviceUse = "vhui64.exe -t \"USE,";
        static private string deviceStop = "vhui64.exe -t \"STOP USING,";

        //cmd相对路径       
        static private string relativePath = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VirtualUSB\";
        #endregion        

        #region 方法实现
        //安装虚拟串口服务
        public static void VirServerInstall()
        {
            // Deleting first means the read below can only see output from this run; if the tool
            // writes nothing, ReadAllText throws and the catch reports failure. File.Delete does
            // not throw when the file is simply absent.
            File.Delete(virUsbFilePath + "VihuiInstall.txt");
            CmdCommand(serverIstall);
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "VihuiInstall.txt");
                // Phrases are tested in this order: both the already-running and the
                // installed-and-started replies count as success, error 2 is shown as a path
                // error, and any other text gets the generic error message.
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
            // The LIST reply is used here only to learn whether auto-find is currently on or off.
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
                        // AutoFind.txt is deleted before the AUTOFIND run, so this read sees only
                        // what that run wrote; if it wrote nothing, the read throws and the catch
                        // reports failure. A reply without OK is reported as an exception.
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
                // Success is silent; a message appears only when the reply lacks OK.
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
            // CmdCommand1 starts the process exactly as CmdCommand does; only its error message
            // differs.
            CmdCommand1(deviceList);
            // If the read fails, sr stays empty, the split yields no pieces and the method returns
            // a one-element array holding an empty string.
            string sr = "";
            try
            {
                sr = File.ReadAllText(virUsbFilePath + "LIST.txt");
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备刷新指令执行异常", "Device refresh instruction execution exception"));
            }
            // The reply is cut at every arrow, and the first piece, the text before the first
            // arrow, is treated as a header. Example: head-->Dev A\r\nx-->Phone Android\r\n-->Dev
            // B\r\n splits into four pieces. The header is dropped, the Android entry is removed,
            // and StrEndDel trims the rest to Dev A\r\n and Dev B\r\n.
            string[] stringSeparators = new string[] { "-->" };
            ArrayList res = new ArrayList(sr.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries));
            // Zero or one piece means no device text follows a header; the caller then gets a
            // single empty string rather than an empty array.
            if (res.Count == 1)
            {
                string[] rest = new string[] { "" };
                return rest;
            }
            if(res.Count == 0)
            {
                string[] rest = new string[] { "" };
                return rest;
            }
            res.RemoveRange(0, 1);

            // Android entries are filtered from the entries that remain after the header.
            for (int i = res.Count - 1; i >= 0; i--)
            {
                if (res[i].ToString().Contains("Android"))
                {
                    res.RemoveAt(i);
                }
            }
            // ToArray(typeof(string)) copies the remaining pieces into a typed string array, which
            // StrEndDel then trims in place.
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
            // Double quotes are stripped and null becomes empty, so the value cannot close the
            // quoted -t argument early; a key typed as ab"cd is sent as abcd.
            CmdCommand(serverLicense + (license ?? "").Replace("\"", "") + "\" -r \"" + virUsbFilePath + "InputLicense.txt\"");
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "InputLicense.txt");
                // Unlike the other checks, this one needs the reply to be exactly OK followed by
                // CRLF; any extra text, even a second line, is reported as a format failure.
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
                // The reply counts as authorised when the word unlimited appears anywhere in it.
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
            // The return value is either the raw reply or, when the read fails, the localised
            // error text, so callers cannot tell the two apart by type.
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
            // For a name Dev A this runs vhui64.exe -t "USE,Dev A" -r followed by the quoted
            // AutoResult.txt path, after quotes are stripped from the name.
            CmdCommand(deviceUse + (deviceName ?? "").Replace("\"", "") + "\" -r \"" + virUsbFilePath + "AutoResult.txt\"");
            try
            {
                string sr = File.ReadAllText(virUsbFilePath + "AutoResult.txt");
                // OK is tested before FAILED, so a reply holding both counts as success; FAILED
                // alone gets the in-progress message.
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
            // Same command shape and reply handling as DeviceUse, but with the STOP USING request.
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
                // /C makes cmd run the command string and then end. The tool is named without a
                // path, so cmd finds it through the working directory set next.
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/S /C " + command);
                startInfo.WorkingDirectory = relativePath;
                startInfo.CreateNoWindow = true;  //不出来小黑框
                startInfo.UseShellExecute = true;  //答案是不需要使用操作系统外壳程序启动。
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;  //响应用户命令。 如果没有用户交互，则 UseShellExecute 设置为 false 时，该属性不起作用。

                Process process = new Process();
                process.StartInfo = startInfo;  //设置启动
                // WaitForExit below gives up after 10.5 seconds. If cmd is still running then, the
                // caller goes on to read its result file anyway, and that file may be missing or
                // incomplete.
                process.Start();
                //设置cmd指令超时时间(可能卡死)
                process.WaitForExit(10500);
                process.Dispose();
            }
            catch
            {
                // A failure to start is reported here and swallowed, so callers always go on to
                // their own file read.
                MsgHint.Show(MLanguage.Switch("CMD指令执行异常", "CMD instruction execution exception"));
            }
        }

        //执行CMD指令--强制给32位程序发
        public static void CmdCommand1(string command)
        {
            try
            {
                // Same start settings and the same 10.5-second wait as CmdCommand; only the
                // message shown on failure differs.
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/S /C " + command);
                startInfo.WorkingDirectory = relativePath;
                startInfo.CreateNoWindow = true;  //不出来小黑框  
                startInfo.UseShellExecute = true;  //答案是不需要使用操作系统外壳程序启动。 
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;  //响应用户命令。 如果没有用户交互，则 UseShellExecute 设置为 false 时，该属性不起作用。

                Process process = new Process();
                process.StartInfo = startInfo;  //设置启动
                process.Start();
                //设置cmd指令超时时间(可能卡死)
                process.WaitForExit(10500);
                process.Dispose();
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("LIST-CMD指令执行异常", "LIST-CMD instruction execution exception"));
            }
        }

        //去换行符
        static private string StrEndDel(string str)
        {
            // Keeps the text up to and including the first newline and drops the rest. Example: in
            // Dev A\r\nx the \n is at index 6, so Remove(7) gives Dev A\r\n. With no newline
            // (index -1) or a newline at index 0, the result is an empty string.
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
