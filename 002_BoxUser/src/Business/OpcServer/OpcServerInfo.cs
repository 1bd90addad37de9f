/*
 * Holds the status of the local server: the background polling thread writes it and the UI reads
 * it. It covers whether the server runs, the user it accepted, its counts and the accumulated log
 * text. Setting IsRuning to false resets every value, and while it is false UserName reads as the
 * placeholder, so IsHandShark and IsReadName both become false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BoxUser.Business.OpcServer
{
    public class OpcServerInfo
    {
        /// <summary>
        /// Placeholder name used when no user has been accepted; IsReadName compares against it.
        /// </summary>
        public string _usernamedefault = "------";

        private bool _isruning = false;
        public bool IsRuning
        {
            set
            {
                if (!value) {
                    InitParamValue();                
                }             
                _isruning = value;
            }
            get { return _isruning; }
        }
         
        public bool IsHandShark { 
            get { 
                // True only while the server is running and the name it accepted equals the local
                // login name. This gates every request sent after the handshake.
                if(IsRuning&&(UserName==UserDoc.Init.LoginName)) return true;
                return false;
            } 
        }
        private List<MsgLog> MsgLogList = new List<MsgLog>();
        private string _username;
        public string UserName { 
            get {
                if (!IsRuning) _username = _usernamedefault;
                return _username; 
            }
            set { _username = value; } 
        }

        public int ServerNum { get; set; }
        public int ClientNum { get; set; }
        public int BoxNum { get; set; }
        public int TagNum { get; set; }

        public bool MqttConnect { get; set; }

        public string ShowMsgStr = "";

        /// <summary>
        /// 添加TCP日志消息到界面列表
        /// </summary>
        /// <param name="msglist"></param>
        public void AddShowMsg(List<MsgLog> msglist)
        {
            StringBuilder sb = new StringBuilder();
            foreach (MsgLog msg in msglist)
            {
                // A message that already appears in the text is skipped and the rest of the batch
                // is still appended. Example: when the text already holds B, the batch A, B, C
                // adds A and C.
                if (ShowMsgStr.Contains(msg.ShowInfoStr)) continue;
                sb.Append(msg.ShowInfoStr);
            }
            ShowMsgStr += sb.ToString();
        }

        public void AddShowMsg(MsgLog msglist)
        {
            // Skips a message whose text is already present anywhere in the log.
            if(!ShowMsgStr.Contains(msglist.ShowInfoStr)) ShowMsgStr += msglist.ShowInfoStr;
        }

        public bool IsReadName
        { get {
                if (!IsRuning) return false;
                if (UserName == _usernamedefault) return false;
                return true;
            } }

        /// <summary>
        /// 重置解析参数
        /// </summary>
        public void InitParamValue()
        {
            UserName = _usernamedefault;
            ClientNum = 0;
            ServerNum = 0;
            BoxNum = 0;
            TagNum = 0;
            MqttConnect = false;
            MsgLogList.Clear();
            ShowMsgStr = "";
        }


    }
}
