/*
 * Opens one TCP connection in the constructor and then writes caller-built packets to it; Sendto
 * returns false when Socket.Send accepts fewer bytes than the array holds.
 */
using System;
using System.Net.Sockets;

namespace FileCloudClient
{
    class Commu
    {
        //定义一个socket的Tcp套接字
        private Socket TcpSock = new Socket(SocketType.Stream, ProtocolType.Tcp);


        //函数名： Commu
        //函数作用：通信类的构造函数，连接到指定IP地址和端口号的主机
        internal Commu(string _hostname, string _port)
        {
            //使用TcpSock的Connect方法，将ip地址为_hostname  端口号为:_port的主机作为通信的对方
            //之后就可以直接发送数据了
            TcpSock.Connect(_hostname, Int32.Parse(_port));
        }

        //函数名： Sendto
        //函数作用：发送封装好的数据
        //参数： _conten 要发送的数据
        internal bool Sendto(byte[] _content, string _returnInfo)//byte[] _content为封装好的二进制数据
        {
 
            int sentcount = TcpSock.Send(_content);
            // A short count from Send is reported as false, and the remaining bytes are not sent
            // again.
            if (sentcount != _content.Length)
            {
                return false;
            }
            return true;
        }
    }
}
