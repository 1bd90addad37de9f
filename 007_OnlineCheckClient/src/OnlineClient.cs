using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace OnlineCheckClient
{
    public class OnlineClient
    {
        public string Host { get; set; }
        public int TcpPort { get; set; }

        private Socket ComSocket;

        public OnlineClient(string host, int tcpport)
        {
            Host = host;
            TcpPort = tcpport;
        }

        public OnlineResult QueryOnlineInfo(List<string> devidlist)
        {
            OnlineResult queryResult = new OnlineResult();
            try
            {
                if (devidlist.Count > 20000)
                {
                    queryResult.Message = "查询接口一次最多20000条！";
                    return queryResult;
                }

                if (!TcpHelper.CheckTcpConnect(ref ComSocket, Host, TcpPort))
                    throw new Exception("TCP连接失败，远程主机不可达！");


                HashSet<string> checklist = new HashSet<string>();

                foreach (var item in devidlist)
                {
                    if (DeviceInfo.IsPeltaroId(item))
                        checklist.Add(item);
                }

                byte[] bodybuffer = TcpHelper.GetRequestData(checklist);

                OnlineResult onlineresult = null;

                if (bodybuffer != null)
                {
                    ComSocket.Send(bodybuffer);

                    onlineresult = TcpHelper.ReciveAndParseReply(ComSocket, bodybuffer);

                    if (!onlineresult.IsSuccess)
                        return onlineresult;
                }

                Dictionary<string, DeviceInfo> outputlist = new Dictionary<string, DeviceInfo>();

                foreach (var item in devidlist)
                {
                    if (!outputlist.ContainsKey(item))
                    {
                        DeviceInfo unknonvitem = DeviceInfo.GetNoRecordInfo(item);
                        outputlist.Add(item, unknonvitem);
                    }
                }

                if (onlineresult != null)
                {
                    foreach (var item in onlineresult.OnlineList)
                    {
                        outputlist[item.ID] = item;
                    }
                }

                queryResult.IsSuccess = true;
                queryResult.Content = outputlist;
            }
            catch (Exception ex)
            {
                queryResult.Message = "查询设备信息发生异常：" + ex.Message;
            }
            return queryResult;
        }

    }
}
