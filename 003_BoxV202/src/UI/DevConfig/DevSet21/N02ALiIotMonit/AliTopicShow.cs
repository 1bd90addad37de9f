/*
 * Wraps one ComTopic as a read-only row for the topic grids, turning its fields into display
 * strings that the DataGrid columns bind to by property name. Every getter reads ComTopicObj live,
 * so ComTopicObj must be set before the row is bound. The class raises no change notifications, so
 * edited topics only show after the grid rebuilds its rows.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Linq;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    public class AliTopicShow
    {
        public ComTopic ComTopicObj { get; set; }

        public string TypeId { get { return ComTopicObj.AliTypeID; } }

        /// <summary>
        /// Maps the AliType code to a Chinese label; any other value, null included, shows as "--".
        /// </summary>
        public string ALiType {
            get
            {
                if (ComTopicObj.AliType == "Property")
                    return "属性";
                else if (ComTopicObj.AliType == "ServerIn")
                    return "服务输入";
                else if (ComTopicObj.AliType == "ServerOut")
                    return "服务输出";
                else if (ComTopicObj.AliType == "ServerTrigger")
                    return "服务触发";
                else if (ComTopicObj.AliType == "EventOut")
                    return "事件输出";
                else if (ComTopicObj.AliType == "EventTrigger")
                    return "事件触发";
                else
                    return "--";
            }
        }
        public string ParamId { get { return ComTopicObj.AliItemID; }  }
        public string OderName { get { return ComTopicObj.CmdName;  } }
        public string DevName { get { if (ComTopicObj.Parent!=null) return ComTopicObj.Parent.DeviceName; else return "--"; } }
        /// <summary>
        /// A ShowObj containing "DB" is shown unchanged. Otherwise a six-character ShowObjName
        /// containing X or Y is cut to its first character, which need not be the X or Y: "XABCDE"
        /// with offset 12 gives "X12", and "AXBCDE" gives "A12".
        /// </summary>
        public string ObjAddre { get {
                if (ComTopicObj.ShowObj.Contains("DB"))
                    return ComTopicObj.ShowObj;
                else
                {
                    string strObj = ComTopicObj.ShowObjName;
                    if ((strObj.Contains("X") || strObj.Contains("Y")) && strObj.Length == 6)
                        strObj = strObj.Substring(0, 1);
                    return strObj + ComTopicObj.ShowOffsetNum;
                }
            } }
        public string DataType { get { return ComTopicObj.MqttType;  } }
        /// <summary>
        /// Builds a start-end range on the same object prefix, e.g. ABoxObj "D" with offset 100 and
        /// end 103 gives "D100-D103"; a topic with no Parent shows an empty string.
        /// </summary>
        public string ObjForAbox { get { if (ComTopicObj.Parent != null) return ComTopicObj.ABoxObj + ComTopicObj.ABoxOffset + "-" + ComTopicObj.ABoxObj + ComTopicObj.ABoxEndAdder; else return ""; } }
        public string ObjNote { get { return ComTopicObj.Note; } }
    }
}
