/*
 * Shared holder for two observable lists of command rows, OrderInfoList and WOrderList. Each row
 * is an OrderInfo that keeps its fields as strings and may link to a ComTopic or a WriteTopic. The
 * constructor is private, so the lists are reached only through Init, which builds them on first
 * use; assigning Init replaces the shared instance.
 */
using System.Collections.ObjectModel;
using SolvoTec.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json.Linq;

namespace SolvoTec.Business.ConfigDoc
{
    public class DgridOrder
    {
        private static DgridOrder _init = null;
        private DgridOrder() 
        {
            OrderInfoList = new ObservableCollection<OrderInfo>();
            WOrderList = new ObservableCollection<OrderInfo>();
        }
        public static DgridOrder Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new DgridOrder();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        public ObservableCollection<OrderInfo> OrderInfoList { get; set; }
        public ObservableCollection<OrderInfo> WOrderList { get; set; }
    }
    public class OrderInfo
    {
        public string OderName { get; set; }//指令名称
        public string DevName { get; set; }//设备名称
        public string ConnectFlag { get; set; }//连接标识，未用
        public string ComProtocol { get; set; }//通讯协议
        public string ObjAddre { get; set; }//对象地址
        public string ObjNum { get; set; }//对象数量
        public string ObjValue { get; set; }//对象值
        public string ObjForAbox { get; set; }//地址说明支持直接输入16进制地址，不支持日期时间功能码和SN码
        public string ReMark { get; set; }//备注
        /// <summary>
        /// Linked topic objects for the row; nothing in this class sets them, so they stay null
        /// until a caller assigns them.
        /// </summary>
        public ComTopic MTopicObj21 { get; set; }
        public WriteTopic WTopicObj21 { get; set; }
    }
}
