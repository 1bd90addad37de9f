/*
 * Keeps one shared XNetClient.XNet link, reached through Init as MainCom, and rebuilds it on
 * demand from the device ID, device password and remote flag held in GlbObj.Init.
 */
using HmiCommunication;
using System;

namespace BoxUser.Business
{
    class XNetComm
    {
        private static XNetComm _init;

        /// <summary>
        /// 初始化
        /// </summary>
        public static XNetComm Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new XNetComm();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// ReCreatXnet replaces this object outright, so a reference kept from before a rebuild
        /// points at the closed link.
        /// </summary>
        public XNetClient.XNet MainCom { get; set; }

        private int _errornum;

        public int ErrorNum
        {
            get
            {
                return _errornum;
            }
            set
            {
                _errornum = value;
            }
        }

        /// <summary>
        /// 重新创建XNet功能
        /// </summary>
        public void ReCreatXnet()
        {

            try
            {
                // After a short pause the old link is closed and discarded, and a new XNet is
                // created.
                System.Threading.Thread.Sleep(100);
                try
                {
                    // Errors from closing are ignored, including MainCom being null before any
                    // link exists, so the rebuild still goes ahead.
                    MainCom.CloseXNet();
                }
                catch (Exception) { }
                try
                {
                    MainCom = new XNetClient.XNet();
                }
                catch { }
                // Remote mode first calls ButldRemoteLink with the device ID, device password and
                // 20000, then selects port byte 0xf0 and searches for the device. Local mode skips
                // the link step and uses 0x81. The outer catch swallows every failure, so the
                // caller gets no signal that the new link failed.
                if (GlbObj.Init.IsRemote)//远程建立
                {
                    MainCom.ButldRemoteLink(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, 20000);
                    MainCom.SetComPort((byte)0xf0);
                    MainCom.FindDevice((byte)0xf0, GlbObj.Init.DeviceID);
                }
                else
                {
                    MainCom.SetComPort((byte)0x81);
                    MainCom.FindDevice((byte)0x81, GlbObj.Init.DeviceID);
                }
            }
            catch { }

        }
    }
}
