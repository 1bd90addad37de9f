/*
 * Wraps one ComTopic as read-only text columns for the topic grids. Each getter reads the wrapped
 * topic on every access and raises no change notification, so edited values show only after a grid
 * rebuilds its rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// ComTopicObj must be set before binding, since every getter dereferences it.
    /// </summary>
    public class AliTopicShow
    {
        public ComTopic ComTopicObj { get; set; }
        public string TypeId { get { return ComTopicObj.AliTypeID; } }
        public string ALiType {
            get {
                // Maps the type code to a display label; any unlisted code, null included, shows
                // "--".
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
            } }
        public string ParamId { get { return ComTopicObj.AliItemID; } }
        public string OderName { get { return ComTopicObj.CmdName; } }
        public string DevName { get { if (ComTopicObj.Parent != null) return ComTopicObj.Parent.DeviceName;else return "--"; } }
        public string ObjAddre { get {
                // Addresses containing "DB" are shown whole. Otherwise a six-character name
                // containing X or Y is cut to its first character before the offset is appended,
                // so "Xabcde" with offset 5 shows "X5".
                if (ComTopicObj.ShowObj.Contains("DB"))
                    return ComTopicObj.ShowObj;
                else {
                    string ObjH = ComTopicObj.ShowObjName;
                    if ((ObjH.Contains("X") || ObjH.Contains("Y")) && ObjH.Length == 6)
                        ObjH = ObjH.Substring(0, 1);
                    return ObjH + ComTopicObj.ShowOffsetNum; } } }
        public string DataType { get { return ComTopicObj.MqttType; } }
        /// <summary>
        /// Builds a start-to-end range, e.g. ABoxObj "M", offset 10 and end 12 give "M10-M12"; it
        /// is empty when the topic has no parent device.
        /// </summary>
        public string ObjForAbox { get { if (ComTopicObj.Parent != null) return ComTopicObj.ABoxObj + ComTopicObj.ABoxOffset + "-" + ComTopicObj.ABoxObj + ComTopicObj.ABoxEndAdder; else return ""; } }
        public string ObjNote { get { return ComTopicObj.Note; } }
        private string _datatype;
    }
}
