/*
 * Holds the command rows shown in the grids. DgridOrder is one shared instance, created on first
 * access, that owns two ObservableCollection lists, so bound grids see rows as they are added or
 * removed. OrderInfo is one row: command name, device, connection flag, protocol, address offset,
 * object count, value, format and remark. It also carries a link to its ComTopic or WriteTopic.
 */
using System.Collections.ObjectModel;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class DgridOrder
    {
        private static DgridOrder _init;
        private DgridOrder()
        {
            OrderInfoList = new ObservableCollection<OrderInfo>();
            WOrderList = new ObservableCollection<OrderInfo>();
        }
        /// <summary>
        /// The first get creates an instance with two empty lists. Assigning null makes the next
        /// get build a fresh, empty instance, and assigning another instance replaces the one every
        /// caller sees.
        /// </summary>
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
        /// <summary>
        /// 存储所有的点表
        /// </summary>
        public ObservableCollection<OrderInfo> OrderInfoList
        {
            get;
            set;
        }
        public ObservableCollection<OrderInfo> WOrderList
        {
            get;
            set;
        }
    }
    public class OrderInfo
    {
        /// <summary>
        /// Mqtt指令名称
        /// </summary>
        public string OderName
        {
            get;
            set;
        }
        /// <summary>
        ///指令设备
        /// </summary>
        public string DevName
        {
            get;
            set;
        }
        /// <summary>
        /// 外设连接标识
        /// </summary>
        public string ConnectFlag
        {
            get;
            set;
        }

        /// <summary>
        ///通信方式
        /// </summary>
        public string ComProtocol
        {
            get;
            set;
        }
        /// <summary>
        /// 对象的地址偏移  //  ABoxOffset   8
        /// </summary>
        public string ObjAddre
        {
            get;
            set;
        }
        /// <summary>
        /// 对象个数  1
        /// </summary>
        public string ObjNum
        {
            get;
            set;
        }
        /// <summary>
        /// 对象值
        /// </summary>
        public string ObjValue
        {
            get;
            set;
        }
        /// <summary>
        /// 对象格式  3
        /// </summary>
        public string ObjForAbox
        {
            get;
            set;
        }
        /// <summary>
        /// AliIotAddre
        /// </summary>
        public string ReMark
        {
            get;
            set;
        }

        /// <summary>
        /// The row's link back to the ComTopic it was built from. WTopicObj21 plays the same role
        /// for a WriteTopic.
        /// </summary>
        public ComTopic MTopicObj21
        {
            get;
            set;
        }
        public WriteTopic WTopicObj21
        {
            get;
            set;
        }
    }
}
