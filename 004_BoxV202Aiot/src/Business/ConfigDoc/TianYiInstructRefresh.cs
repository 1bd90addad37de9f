/*
 * Re-applies an edited Property row onto the existing rows that share its
 * TianYiPropertyIdentifier. It walks first the old mapped rows, then the unmapped rows. Each match
 * is removed from the collection that holds it, overwritten with the edited row's mapping and
 * publishing settings, and passed to the device through MonitTopicAdd. Every match is handled, not
 * just the first. Rows of any other TianYiType are left alone, and an edited row that is not a
 * Property changes nothing.
 */
using System.Collections.Generic;
namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class TianYiInstructRefresh
    {
        public static void IsUpinstruct(ComDevice ComDevObj, List<ComTopic> comtopicsNoMap, List<ComTopic> comtopicsOld, ComTopic ComTopicObj)
        {
            if (ComTopicObj.TianYiType != "Property")
            {
                // Only update properties
            }
            else
            {

                foreach (ComTopic comobj in comtopicsOld)
                {
                    if (comobj.TianYiType == "Property")
                    {
                        if (comobj.TianYiPropertyIdentifier == ComTopicObj.TianYiPropertyIdentifier)
                        {
                            // Both names point at comobj itself. The row removed from its group is
                            // therefore the same object that gets updated and re-added. Its TianYi
                            // identity fields are not copied, so it keeps its cloud key.
                            ComTopic delComtopics = comobj;
                            ComTopic refComtopics = comobj;
                            // The matched row must have a Parent. With a null Parent this line
                            // throws NullReferenceException before any field is copied.
                            delComtopics.Parent.MonitorTopicGroup.Remove(delComtopics);
                            refComtopics.ABoxObj = ComTopicObj.ABoxObj;
                            refComtopics.ABoxOffset = ComTopicObj.ABoxOffset;
                            refComtopics.AliItemID = ComTopicObj.AliItemID;
                            refComtopics.AliType = ComTopicObj.AliType;
                            refComtopics.AliTypeID = ComTopicObj.AliTypeID;
                            refComtopics.CmdID = ComTopicObj.CmdID;
                            refComtopics.CmdName = ComTopicObj.CmdName;
                            refComtopics.CmdType = ComTopicObj.CmdType;
                            refComtopics.Intervaltime = ComTopicObj.Intervaltime;
                            refComtopics.IsCache = ComTopicObj.IsCache;
                            refComtopics.Maxvalue = ComTopicObj.Maxvalue;
                            refComtopics.Minvalue = ComTopicObj.Minvalue;
                            refComtopics.MqttNum = ComTopicObj.MqttNum;
                            refComtopics.MqttType = ComTopicObj.MqttType;
                            refComtopics.Note = ComTopicObj.Note;
                            refComtopics.ObjFormat = ComTopicObj.ObjFormat;
                            refComtopics.ObjName = ComTopicObj.ObjName;
                            refComtopics.ObjOffset = ComTopicObj.ObjOffset;
                            refComtopics.PublishMode = ComTopicObj.PublishMode;
                            refComtopics.ShowObj = ComTopicObj.ShowObj;
                            refComtopics.SizeRelation = ComTopicObj.SizeRelation;
                            refComtopics.Triggermode = ComTopicObj.Triggermode;
                            ComDevObj.MonitTopicAdd(refComtopics);
                        }
                    }
                }
                // Unmapped matches are removed from the shared
                // AboxInfo.Init.TopicParam.TianYiIotTopic list rather than from a group, and then
                // added to ComDevObj like the mapped ones.
                foreach (ComTopic comobj in comtopicsNoMap)
                {
                    if (comobj.TianYiType == "Property")
                    {
                        if (comobj.TianYiPropertyIdentifier == ComTopicObj.TianYiPropertyIdentifier)
                        {
                            ComTopic delComtopics = comobj;
                            ComTopic refComtopics = comobj;
                            AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(delComtopics);
                            refComtopics.ABoxObj = ComTopicObj.ABoxObj;
                            refComtopics.ABoxOffset = ComTopicObj.ABoxOffset;
                            refComtopics.AliItemID = ComTopicObj.AliItemID;
                            refComtopics.AliType = ComTopicObj.AliType;
                            refComtopics.AliTypeID = ComTopicObj.AliTypeID;
                            refComtopics.CmdID = ComTopicObj.CmdID;
                            refComtopics.CmdName = ComTopicObj.CmdName;
                            refComtopics.CmdType = ComTopicObj.CmdType;
                            refComtopics.Intervaltime = ComTopicObj.Intervaltime;
                            refComtopics.IsCache = ComTopicObj.IsCache;
                            refComtopics.Maxvalue = ComTopicObj.Maxvalue;
                            refComtopics.Minvalue = ComTopicObj.Minvalue;
                            refComtopics.MqttNum = ComTopicObj.MqttNum;
                            refComtopics.MqttType = ComTopicObj.MqttType;
                            refComtopics.Note = ComTopicObj.Note;
                            refComtopics.ObjFormat = ComTopicObj.ObjFormat;
                            refComtopics.ObjName = ComTopicObj.ObjName;
                            refComtopics.ObjOffset = ComTopicObj.ObjOffset;
                            refComtopics.PublishMode = ComTopicObj.PublishMode;
                            refComtopics.ShowObj = ComTopicObj.ShowObj;
                            refComtopics.SizeRelation = ComTopicObj.SizeRelation;
                            refComtopics.Triggermode = ComTopicObj.Triggermode;
                            ComDevObj.MonitTopicAdd(refComtopics);
                        }
                    }
                }
            }
        }
    }
}
