/*
 * Writes an frp client configuration for reaching a box through stcp visitor tunnels, and starts
 * or stops the frpc process. CreatFrpConfig writes rscc_port.ini under ApplicationPath with a
 * [common] section built from the server host and token. It adds one visitor section, or two for
 * VirComAll, named from the hex form of the device ID and keyed with the device password. FrpStart
 * runs the 32- or 64-bit frpc hidden, with -c pointing at rscc_port.ini under ApplicationPath.
 * Close kills every process whose name contains "frpc".
 */
using System;
using System.Linq;
using System.Text;

namespace BoxV2_02.Business.VirtualTrans
{
    public  class FrpClient
    {
        public string ServerHost;
        public string ServerToken;
        public string DeviceID;
        public string DevPassword;
        public FrpClient(string serverhost, string hosttokey, string devid, string devpwd)
        {
            ServerHost = serverhost;
            ServerToken = hosttokey;
            DeviceID = devid;
            DevPassword = devpwd;
        }

        /// <summary>
        /// 启动Frp客户端进程
        /// </summary>
        public void FrpStart(FrpFunc frptype)
        {
            string bitnum;
            if (GlbObj.Init.Sysx86)
                bitnum = "32";
            else
                bitnum = "64";
            // The path is wrapped in quotes so spaces in ApplicationPath survive as one argument.
            string path = "\"" + GlbObj.Init.ApplicationPath + "\\rscc_port.ini\"";
            System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\frpc_"+bitnum+".exe", "-c " + path);
            startinfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            System.Diagnostics.Process.Start(startinfo);
        }

        /// <summary>
        /// 关闭Frp进程
        /// </summary>
        public static void Close()
        {
            try
            {
                System.Diagnostics.Process[] myproc = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process item in myproc)
                {
                    // Substring matching catches both frpc_32 and frpc_64; an exception on any
                    // process skips only that process and is ignored.
                    try
                    {
                        if (item.ProcessName.Contains("frpc"))
                        {
                            item.Kill();
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// 生成16进制准备字符串
        /// </summary>
        public string GetBoxIdHexStr()
        {
            string idhex = "";
            string boxid = this.DeviceID;
            // DeviceID must have at least 17 characters, cut into slices of 3, 3, 3, 4 and 4; the
            // fourth is parsed as hex and the rest as decimal.
            string[] numstr = new string[] { boxid.Substring(0, 3), boxid.Substring(3, 3), boxid.Substring(6, 3), boxid.Substring(9, 4), boxid.Substring(13, 4) };
            Byte[] bids = new Byte[10];
            // The first and last two slices fill two bytes each, high then low. Slices two and
            // three fill one byte each, so values above 255 keep only their low byte.
            bids[0] = (Byte)(System.Convert.ToInt32(numstr[0]) >> 8);
            bids[1] = (Byte)System.Convert.ToInt32(numstr[0]);
            bids[2] = (Byte)System.Convert.ToInt32(numstr[1]);
            bids[3] = (Byte)System.Convert.ToInt32(numstr[2]);
            bids[4] = (Byte)(System.Convert.ToInt32(numstr[3], 16) >> 8);
            bids[5] = (Byte)System.Convert.ToInt32(numstr[3], 16);
            bids[6] = (Byte)(System.Convert.ToInt32(numstr[4]) >> 8);
            bids[7] = (Byte)System.Convert.ToInt32(numstr[4]);
            // Only the first eight bytes are used, giving 16 lowercase hex digits. Example:
            // "00100200300A10100" gives 0001020300a10064.
            for (int i = 0; i < 8; i++)
            {
                idhex += bids[i].ToString("x2");
            }
            return idhex;
        }
   
        /// <summary>
        /// 创建配置文件
        /// </summary>
        public void CreatFrpConfig(FrpFunc frptype)
        {
            StringBuilder porstr = new StringBuilder();//生成全局配置文件
            porstr.Append("[common]\r\n");
            porstr.Append("server_addr = " + this.ServerHost + "\r\n");
            porstr.Append("server_port = 540\r\n");
            porstr.Append("privilege_token = " + this.ServerToken + "\r\n");
            porstr.Append("tcp_mux = true\r\n");
            porstr.Append("pool_count = 5\r\n");
            porstr.Append("pool_count = 5\r\n");
            porstr.Append("protocol = tcp\r\n\r\n");
            string addstr = "";
            string localport = "";
            // Picks the tunnel suffix and local port: VirCom0 gives _ttyS0 on 1199, VirCom1 gives
            // _ttyS1 on 1200, and VpnCom gives _VPN on 1194. VirComAll starts with the _ttyS0
            // section and adds _ttyS1 below. Any other value leaves both empty.
            switch (frptype)
            {
                    case  FrpFunc.VirCom0:
                    addstr = "_ttyS0";
                     localport = "1199";
                    break;
                    case  FrpFunc.VirCom1:
                    addstr = "_ttyS1";
                    localport = "1200";
                    break;
                    case FrpFunc.VirComAll:
                    addstr = "_ttyS0";
                    localport = "1199";
                    break;
                    case FrpFunc.VpnCom:
                    addstr = "_VPN";
                    localport = "1194";
                    break;
            }
            // For frp stcp, server_name and sk must equal the name and key of the proxy registered
            // by the box, so both are derived from the same ID and password.
            porstr.Append("[" + GetBoxIdHexStr() + addstr + "_visitor]\r\n");
            porstr.Append("role = visitor\r\n");
            porstr.Append("type = stcp\r\n");
            porstr.Append("server_name = " + GetBoxIdHexStr() + addstr + "\r\n");
            porstr.Append("sk = " + this.DevPassword + "\r\n");
            porstr.Append("bind_addr = 127.0.0.1\r\n");
            porstr.Append("bind_port = " + localport + "\r\n");
            porstr.Append("use_encryption = false\r\n");
            porstr.Append("use_compression = true\r\n\r\n");
            if (frptype == FrpFunc.VirComAll)
            {
                porstr.Append("["+GetBoxIdHexStr() + "_ttyS1_visitor]\r\n");
                porstr.Append("role = visitor\r\n");
                porstr.Append("type = stcp\r\n");
                porstr.Append("server_name = "+GetBoxIdHexStr() + "_ttyS1\r\n");
                porstr.Append("sk = " + this.DevPassword + "\r\n");
                porstr.Append("bind_addr = 127.0.0.1\r\n");
                porstr.Append("bind_port = 1200\r\n");
                porstr.Append("use_encryption = false\r\n");
                porstr.Append("use_compression = true\r\n\r\n");
            }
            System.IO.File.WriteAllText(GlbObj.Init.ApplicationPath + "\\rscc_port.ini", porstr.ToString());
        }
    }
}
