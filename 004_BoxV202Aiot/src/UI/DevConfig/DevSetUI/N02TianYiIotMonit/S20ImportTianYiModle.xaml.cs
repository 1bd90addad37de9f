/*
 * Lets the user paste a thing-model JSON text, then rebuilds the TianYi topic lists from it. The
 * click handler parses the text into new ComTopic objects and walks every existing monitored
 * topic. A monitored topic that still matches the new model is kept, and its matching new topic is
 * dropped so it is not added twice. A topic with no match is detached from its parent's
 * MonitorTopicGroup. TianYiTopicShow wraps one ComTopic as display strings for grid binding, and
 * TianYiTopicShowSort orders those rows so each service's condition row comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
	/// <summary>
	/// S20ImportTianYiModle.xaml 的交互逻辑
	/// </summary>
	public partial class S20ImportTianYiModle : Window
	{
		#region 变量定义
        /// <summary>
        /// Home page kept so its InitWinShow can refresh the lists once an import succeeds.
        /// </summary>
        S10TianYiIotHome TianYiIotHome;
        #endregion
        #region 构造

        /// <summary>
        /// 构造函数
        /// </summary>
        public S20ImportTianYiModle(S10TianYiIotHome alihome)
        {
            this.InitializeComponent();
            TianYiIotHome = alihome;
        }

        #endregion

        #region 窗口加载和关闭事件

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MsgHint.Show("导入新的物模型数据会覆盖原有的物模型，且与新模型不兼容的指令将会被丢弃，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                {
                    return;
                }
                // The whole JSON text is parsed twice: once into topics here and once into the
                // stored TSL object below.
                string str = tbxModleInfo.Text;
                // Parsing happens before any old topic is touched, so text that fails to parse
                // here reaches the catch with the existing topics unchanged.
                List<ComTopic> lstNew = TianYiModeParse.ParseTianYiModleString(str);
                List<ComTopic> lstOld = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                foreach (ComTopic item in lstOld)
                {
                    ComTopic comTopic;
                    // A reserved topic stays where it is; the out value is the new-model topic it
                    // matches, or null when there is nothing in lstNew to drop.
                    if (TianYiModeParse.IsReservedComTopic(lstNew, item, out comTopic))
                    {
                        if (comTopic != null)
                        {
                            // Removing the matched entry means lstNew ends up holding only the
                            // topics that are new to the box.
                            lstNew.Remove(comTopic);
                        }
                        continue;
                    }
                    else
                    {
                        item.Parent.MonitorTopicGroup.Remove(item);
                    }

                }
                // Whatever remains in lstNew after the loop replaces the stored TianYi topic list.
                AboxInfo.Init.TopicParam.TianYiIotTopic = lstNew;
                AboxInfo.Init.TopicParam.TianYiTSL = new Newtonsoft.Json.Linq.JProperty("TianYiTSL", Newtonsoft.Json.Linq.JObject.Parse(str));
                // Refreshes the home page before closing, so it shows the imported model.
                TianYiIotHome.InitWinShow();
                MsgHint.Show(MLanguage.Switch("导入成功！", "Import succeeded!"));
                Close();
            }
            catch  {
                // Every exception in the try block lands here and is reported as a JSON format
                // error, whatever its actual cause.
                MsgHint.Show(MLanguage.Switch("物模型Json文本格式不正确", "Object model Json file is incorrect"));
                return;
            }
        }

        #endregion

        #region 鼠标按下窗口控制拖动控件

        #region 窗口拖动
        //鼠标按下窗口控制拖动控件
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed when it runs, so the
                // exception is swallowed.
                this.DragMove();
            }
            catch { }
        }
        #endregion

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle recobj = sender as Rectangle;
            // Picks the action from the Name of the clicked rectangle, so one handler serves every
            // title-bar icon; the maximise icon toggles between Normal and Maximized.
            switch (recobj.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                  break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                   else 
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                   break;
                default:
                   break;
            }
        }


        #endregion

    }
    /// <summary>
    /// 天翼物模型Topic 展示列表 绑定对象类
    /// </summary>
    public class TianYiTopicShow
    {
        /// <summary>
        /// ComTopic类型对象（导入实例）
        /// </summary>
        public ComTopic ComTopicObj { get; set; }


        /// <summary>
        /// 上报事件或者服务指令
        /// </summary>
        public string TianYiServeIdentifier
        {
            // Every property reads ComTopicObj at the moment it is called, so edits to the topic
            // show up the next time the grid rebinds.
            get { return ComTopicObj.TianYiServeIdentifier; }
        }


        /// <summary>
        /// TSL：服务类型
        /// </summary>
        public string TianYiServeType
        {
            get 
            {
                switch (ComTopicObj.TianYiServeType)
                {
                    case "DataReport":    //数据上报
                        return "数据上报";
                    case "EventReport":    //事件上报
                        // An EventReport whose property and parameter identifiers are both "--" is
                        // the event's condition row. For example, identifiers "--" and "--" give
                        // the condition label, while "temp" and "--" give the event-report label.
                        if (ComTopicObj.TianYiPropertyIdentifier == "--" && ComTopicObj.TianYiParameterIdentifier == "--")
                        {
                            return "事件条件";
                        }
                        else
                        {
                            return "事件上报";
                        }
                        
                    case "Command":     //服务指令 指令下发
                        return "指令下发";
                    case "CommandResponse": //服务指令 指令下发响应
                        if (ComTopicObj.TianYiPropertyIdentifier == "--" && ComTopicObj.TianYiParameterIdentifier == "--")
                        {
                            return "下发响应条件";
                        }
                        else
                        {
                            return "指令下发响应";
                        }
                       
                    default:
                        return "未知类别";
                }
            }
        }


        /// <summary>
        /// TSL：Identifier  标识符
        /// </summary>
        public string TianYiIdentifier
        {
            get 
            {
                // A topic whose identifier equals its service identifier shows "--".
                // TopicShowListSort relies on this "--" to recognise condition rows.
                if (ComTopicObj.TianYiIdentifier == ComTopicObj.TianYiServeIdentifier)
                    return "--";
                return ComTopicObj.TianYiIdentifier;
            }
        }

        /// <summary>
        /// 通信指令名称
        /// </summary>
        public string TianYiCmdName
        {
            get { return ComTopicObj.CmdName; }
        }


        /// <summary>
        /// 通讯设备名称
        /// </summary>
        public string TianYiDevName
        {
            get { return ComTopicObj.Parent != null ? ComTopicObj.Parent.DeviceName : "--"; }
        }


        /// <summary>
        /// PC目标地址 有来源就是PLC地址，无来源就是存储地址
        /// </summary>
        public string TianYiObjAddre
        {
            get
            {
                // An address containing "DB" is shown unchanged; every other address is rebuilt as
                // a prefix plus ShowOffsetNum.
                if (ComTopicObj.ShowObj.Contains("DB"))     //西门子PLC 处理
                    return ComTopicObj.ShowObj;

                //非西门子 格式转换
                string strUse = ComTopicObj.ShowObjName;
                // The checks run in sequence on the possibly shortened string. For example,
                // "M8000" (length 5) becomes "M", and with ShowOffsetNum 12 the result is "M12".
                // "FD8000" (length 6) passes the first three checks untouched and becomes "FD".
                if ((strUse.Contains("X") || strUse.Contains("Y")) && strUse.Length == 6)
                    strUse = strUse.Substring(0, 1);
                if ((strUse.Contains("ID") || strUse.Contains("QD")) && strUse.Length == 7)
                    strUse = strUse.Substring(0, 2);
                if ((strUse.Contains("M8000") || strUse.Contains("D8000")) && strUse.Length == 5)
                    strUse = strUse.Substring(0, 1);
                if (strUse.Contains("FD8000") && strUse.Length == 6)
                    strUse = strUse.Substring(0, 2);

                return strUse + ComTopicObj.ShowOffsetNum;
            }
        }


        /// <summary>
        /// 数据类型
        /// </summary>
        public string TianYiDataType
        {
            get { return ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType); }
        }

        /// <summary>
        /// 对应盒子地址，表示 对应的盒子地址，事件或指令或指令响应的连续盒子地址
        /// </summary>
        public string TianYiObjForAbox
        {
            get
            {
                // Shows the first-to-last box address range, for example ABoxObj "D", ABoxOffset
                // 100 and ABoxEndAdder 103 give "D100-D103". A topic without a parent shows an
                // empty string.
                if (ComTopicObj.Parent != null)
                    return ComTopicObj.ABoxObj + ComTopicObj.ABoxOffset + "-" + ComTopicObj.ABoxObj + ComTopicObj.ABoxEndAdder;
                else
                    return "";
            }
        }

        /// <summary>
        /// Topic 备注
        /// </summary>
        public string TianYiObjNote
        {
            get { return ComTopicObj.Note; }
        }

        /// <summary>
        /// Each branch accepts both an internal type name and the already-converted name, so
        /// converting a converted value returns it unchanged. Any name containing "Char[" (for
        /// example "Char[20]") maps to "string". Null, empty and unrecognised names all give "".
        /// </summary>
        private static string ConvertPeltaroTypeToTianYI(string alitype)
        {
            if (string.IsNullOrEmpty(alitype))
                return "";
            else if (alitype == "INT32S" || alitype == "Int32")
            {
                return "Int32";
            }
            else if (alitype == "INT16S" || alitype == "enum")
            {
                return "enum";
            }
            else if (alitype == "Float" || alitype == "float")
            {
                return "float";
            }
            else if (alitype == "Double" || alitype == "double")
            {
                return "double";
            }
            else if (alitype == "BOOL" || alitype == "bool")
            {
                return "bool";
            }
            else if (alitype == "Char[]" || alitype == "string" || alitype.Contains("Char["))
            {
                return "string";
            }
            else if (alitype == "INT64S" || alitype == "date")
            {
                return "date";
            }
            else
                return "";
        }
    }

    /// <summary>
    /// 天翼物模型Topic 展示列表 排序类 让事件或指令的条件，放在前面显示
    /// </summary>
    public class TianYiTopicShowSort
    {
        /// <summary>
        /// Appends to TopicShowList and never clears it, so the caller must clear it first.
        /// </summary>
        public static void TopicShowListSort(List<TianYiTopicShow> TopicShowListTemp,List<TianYiTopicShow> TopicShowList)
        {
            try
            {
                //用字典进行分类排序方式，将事件的事件条件或命令下发的下发响应条件放在最前面
                Dictionary<string, List<TianYiTopicShow>> TopicShowDic = new Dictionary<string, List<TianYiTopicShow>>();
                //统一分类排序
                foreach (TianYiTopicShow item in TopicShowListTemp)
                {
                    // Rows are grouped by service identifier. The first row of a group is simply
                    // added, and after that "--" rows go to index 0 and other rows are appended.
                    // If a group has two condition rows, the later one ends up in front.
                    if (TopicShowDic.ContainsKey(item.TianYiServeIdentifier))
                    {
                        List<TianYiTopicShow> lstTemp = TopicShowDic[item.TianYiServeIdentifier];
                        if (item.TianYiIdentifier == "--")  //如果标识符为“--”，则为事件或指令的条件，放在最前面
                        {
                            lstTemp.Insert(0, item);
                        }
                        else
                        {
                            lstTemp.Add(item);
                        }
                        TopicShowDic[item.TianYiServeIdentifier] = lstTemp;
                    }
                    else
                    {
                        List<TianYiTopicShow> lstTemp = new List<TianYiTopicShow>();
                        lstTemp.Add(item);
                        TopicShowDic.Add(item.TianYiServeIdentifier, lstTemp);
                    }
                }
                //再从字典Dic转换到List   排序完
                foreach (KeyValuePair<string, List<TianYiTopicShow>> entry in TopicShowDic)
                {
                    // Groups are flattened in the dictionary's enumeration order, keeping the
                    // order within each group.
                    foreach (TianYiTopicShow item in entry.Value)
                    {
                        TopicShowList.Add(item);
                    }
                }     
            }
            catch 
            {
               //有异常就不做处理
            }
        }
    }
}
