/*
 * Commands to a 2.0 gateway over the shared XNet link: the command code goes into word 31 of the
 * gateway's status area (ABoxCommSta), next to the busy word 30 that the pages read before they
 * write. Remote links address the device by GlbObj.Init.DeviceID, local links go direct.
 */
using System;
using System.Threading;
using XNetClient;

namespace BoxV2_02.Business
{
    public class AboxCmd20
    {
        private static AboxCmd20 _init;

        public static AboxCmd20 Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new AboxCmd20();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// The word the gateway reads its command code from.
        /// </summary>
        private const uint CmdOffset = 31;

        /// <summary>
        /// The command code that restarts the gateway.
        /// </summary>
        private const ushort RestartCmd = 0x64;

        /// <summary>
        /// Writes one command code (1 virtual serial, 2 data monitor, 3 VPN, 5 reset, ...) to the
        /// gateway. A failed write throws.
        /// </summary>
        public void SendCmdToAbox(int cmd)
        {
            ushort[] regs = new ushort[] { (ushort)cmd };
            if (GlbObj.Init.IsRemote)
                XNetComm.Init.MainCom.WriteRegs_Remote(GlbObj.Init.DeviceID, XNetRegs.ABoxCommSta, CmdOffset, regs);
            else
                XNetComm.Init.MainCom.WriteRegs(XNetRegs.ABoxCommSta, CmdOffset, regs);
        }

        /// <summary>
        /// Sends the restart command and waits waitms milliseconds for the gateway to take it;
        /// false when the command could not be written.
        /// </summary>
        public bool RestartAbox(int waitms)
        {
            try
            {
                SendCmdToAbox(RestartCmd);
                Thread.Sleep(waitms);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
