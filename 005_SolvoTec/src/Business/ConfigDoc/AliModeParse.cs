/*
 * Turns a cloud IoT thing-model JSON document into a flat list of ComTopic publish topics. The
 * document may hold properties, services and events arrays. Every topic starts from the shared
 * defaults in GetInitComTopic and gets its gateway data type from ConvertAliTypeToPeltaro. It is
 * then tagged with AliType, AliTypeID and AliItemID, which record which model element it came
 * from. Services and events each add their parameter topics followed by one BOOL trigger topic.
 * The output order is properties, then services, then events. AliServer, AliEvent and AliIotModle
 * group topics by service and event, and their counts are read straight from their lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvoTec.Business.ConfigDoc
{
    /// <summary>
    /// Groups the topics of one service: its trigger topic and its input and output parameters.
    /// InputNum and OutputNum are list sizes, so they never drift from the lists.
    /// </summary>
    public class AliServer
    {
        public ComTopic TriggerTopic;

        public int InputNum 
        {
            get 
            {
                return SInputParams.Count;
            }
        }
        public int OutputNum
        {
            get
            {
                return SOutputParams.Count;
            }
        }

        public List<ComTopic> SInputParams = new List<ComTopic>();
        public List<ComTopic> SOutputParams = new List<ComTopic>();
    }
    public class AliEvent
    {
        public ComTopic TriggerTopic;

        public int OutputNum
        {
            get
            {
                return EOutputParams.Count;
            }
        }

        public List<ComTopic> EOutputParams = new List<ComTopic>();
    }
    /// <summary>
    /// Groups a whole model into services, events and plain property topics. Each count is read
    /// from its list rather than stored.
    /// </summary>
    public class AliIotModle
    {
        public int ServerNum 
        {
            get 
            {
                return ServerObjs.Count;
            }
        }
        public int EventNum
        {
            get
            {
                return EventObjs.Count;
            }
        }
        public int PropertyNum
        {
            get
            {
                return PropertyTopics.Count;
            }
        }

        public List<AliServer> ServerObjs = new List<AliServer>();
        public List<AliEvent> EventObjs = new List<AliEvent>();
        public List<ComTopic> PropertyTopics = new List<ComTopic>();
    }
    public class AliModeParse
    {
        private static ComTopic GetInitComTopic()
        {
            // Every imported topic starts as read-write with MqttNum "1" and PublishMode
            // "Efficient". It is triggered on value change with Intervaltime "5", uses a 0 to
            // 9999999 range, SizeRelation "0" and no caching. The callers then overwrite the type
            // and identity fields.
            ComTopic t = new ComTopic();

            t.CmdType = "RW";
            t.MqttNum = "1";
            t.PublishMode = "Efficient";
            t.Triggermode = "ValueChange";
            t.Intervaltime = "5";
            t.Minvalue = "0";
            t.Maxvalue = "9999999";
            t.SizeRelation = "0";
            t.IsCache = false;

            return t;
        }

        private static string ConvertAliTypeToPeltaro(string alitype)
        {
            // Only four model types are mapped: "int" becomes "INT32S", and "float", "double" and
            // "bool" map to "Float", "Double" and "BOOL". Any other type, or an empty or null
            // type, returns "". Callers treat "" as a signal to skip that item.
            if (string.IsNullOrEmpty(alitype))
                return "";
            if (alitype == "int") 
            {
                return "INT32S";
            }
            else if (alitype == "float") 
            {
                return "Float";
            }
            else if (alitype == "double")
            {
                return "Double";
            }
            else if (alitype == "bool")
            {
                return "BOOL";
            }

            return "";
        }
        public static List<ComTopic> ParseAliModleString(string jsonstr)
        {
            List<ComTopic> topiclist = new List<ComTopic>();
            // Malformed JSON throws here and reaches the caller with no partial list. A missing or
            // non-array section is simply skipped.
            JObject all = JObject.Parse(jsonstr);

            JArray ja = all["properties"] as JArray;
            if (ja != null)
            {
                // A properties element that is not a JSON object fails the cast in the loop
                // header. That sits outside any try, so the whole parse throws.
                foreach (JObject item in ja)
                {
                    ComTopic t = GetInitComTopic();
                    t.AliType = "Property";
                    // When the name is missing, ToString on null throws and the catch sets "". A
                    // name rejected by TopicFormat.CheckTopicName also becomes "". Either way the
                    // property is kept, just with an empty CmdName.
                    if (item["name"] == null) 
                    {
                        t.CmdName = "";
                    }
                    try
                    {
                        TopicFormat.CheckTopicName(item["name"].ToString());
                        t.CmdName = item["name"].ToString();
                    }
                    catch (Exception) 
                    {
                        t.CmdName = "";
                    }
                    
                    try
                    {
                        // A property is addressed by its identifier alone, so AliItemID stays
                        // empty. A property with no identifier is dropped.
                        t.AliItemID = "";
                        t.AliTypeID = item["identifier"].ToString();
                    }
                    catch (Exception) 
                    {
                        continue;
                    }

                    try
                    {
                        // A missing dataType node or an unsupported type drops the property, while
                        // the other properties go on being read.
                        string type = item["dataType"]["type"].ToString();
                        string mtype = ConvertAliTypeToPeltaro(type);
                        if (string.IsNullOrEmpty(mtype)) 
                        {
                            continue;
                        }

                        t.MqttType = mtype;
                    }
                    catch (Exception) 
                    {
                        continue;
                    }

                    topiclist.Add(t);
                }
            }


            ja = all["services"] as JArray;
            if (ja != null)
            {
                foreach (JObject item in ja)
                {
                    try
                    {
                        List<ComTopic> tls = new List<ComTopic>();
                        string serverno = item["identifier"].ToString();
                        // Services named "set" or "get" are skipped and produce no topics.
                        if (serverno == "set" || serverno == "get")
                        {
                            continue;
                        }

                        #region 服务输入
                        // Unlike properties, input parameters have no per-item try. A parameter
                        // missing dataType or identifier throws into the outer catch at the
                        // service level. That drops the entire service, including the parameters
                        // already read.
                        JArray inputParams = item["inputData"] as JArray;
                        if (inputParams != null && inputParams.Count > 0)
                        {
                            foreach (JObject item1 in inputParams)
                            {
                                ComTopic t = GetInitComTopic();

                                if (item1["name"] == null)
                                {
                                    t.CmdName = "";
                                }
                                try
                                {
                                    TopicFormat.CheckTopicName(item1["name"].ToString());
                                    t.CmdName = item1["name"].ToString();
                                }
                                catch (Exception)
                                {
                                    t.CmdName = "";
                                }

                                string type = item1["dataType"]["type"].ToString();
                                string mtype = ConvertAliTypeToPeltaro(type);
                                if (string.IsNullOrEmpty(mtype))
                                {
                                    // An unsupported parameter type skips only that parameter.
                                    continue;
                                }
                                t.MqttType = mtype;

                                t.AliType = "ServerIn";
                                // AliItemID holds the parameter identifier and AliTypeID holds the
                                // service identifier. The pair locates the parameter within the
                                // model.
                                t.AliItemID = item1["identifier"].ToString();
                                t.AliTypeID = serverno;

                                tls.Add(t);
                            }
                        }
                        #endregion 服务输入

                        #region 服务输出
                        // Output parameters are read the same way as inputs, but are tagged
                        // "ServerOut".
                        JArray outputParams = item["outputData"] as JArray;
                        if (outputParams != null && outputParams.Count > 0)
                        {
                            foreach (JObject item1 in outputParams)
                            {
                                ComTopic t = GetInitComTopic();

                                if (item1["name"] == null)
                                {
                                    t.CmdName = "";
                                }
                                try
                                {
                                    TopicFormat.CheckTopicName(item1["name"].ToString());
                                    t.CmdName = item1["name"].ToString();
                                }
                                catch (Exception)
                                {
                                    t.CmdName = "";
                                }

                                string type = item1["dataType"]["type"].ToString();
                                string mtype = ConvertAliTypeToPeltaro(type);
                                if (string.IsNullOrEmpty(mtype))
                                {
                                    continue;
                                }
                                t.MqttType = mtype;

                                t.AliType = "ServerOut";
                                t.AliItemID = item1["identifier"].ToString();
                                t.AliTypeID = serverno;

                                tls.Add(t);
                            }
                        }
                        #endregion 服务输出
                        //判断服务是否含有输入或输出，如果没有，则不添加服务触发项
                        if (tls.Count < 1)
                        {
                            // A service with no supported parameters produces no topics at all,
                            // not even a trigger.
                            continue;
                        }

                        #region 服务触发开关
                        // The trigger is a BOOL topic with an empty AliItemID and no CmdName
                        // assigned. It is added after the parameters so it always follows them in
                        // the output.
                        ComTopic triggerTopic = GetInitComTopic();

                        triggerTopic.MqttType = "BOOL";
                        triggerTopic.AliType = "ServerTrigger";
                        triggerTopic.AliItemID = "";
                        triggerTopic.AliTypeID = serverno;
                        tls.Add(triggerTopic);
                        #endregion 服务触发开关

                        // Topics reach the result only once the whole service has parsed, so a
                        // failure part-way leaves none of that service's topics behind.
                        topiclist.AddRange(tls);
                    }
                    catch (Exception)
                    {
                    }
                }
            }


            ja = all["events"] as JArray;
            if (ja != null)
            {
                foreach (JObject item in ja)
                {
                    try
                    {
                        List<ComTopic> tls = new List<ComTopic>();
                        string eventno = item["identifier"].ToString();
                        // Events also skip "post", in addition to "set" and "get".
                        if (eventno == "set" || eventno == "get" || eventno == "post")
                        {
                            continue;
                        }

                        #region 事件输出
                        // Events read only outputData. Each output parameter becomes an "EventOut"
                        // topic, and the same per-parameter failure rules apply as for services.
                        JArray outputParams = item["outputData"] as JArray;
                        if (outputParams != null && outputParams.Count > 0)
                        {
                            foreach (JObject item1 in outputParams)
                            {
                                ComTopic t = GetInitComTopic();

                                if (item1["name"] == null)
                                {
                                    t.CmdName = "";
                                }
                                try
                                {
                                    TopicFormat.CheckTopicName(item1["name"].ToString());
                                    t.CmdName = item1["name"].ToString();
                                }
                                catch (Exception)
                                {
                                    t.CmdName = "";
                                }

                                string type = item1["dataType"]["type"].ToString();
                                string mtype = ConvertAliTypeToPeltaro(type);
                                if (string.IsNullOrEmpty(mtype))
                                {
                                    continue;
                                }
                                t.MqttType = mtype;

                                t.AliType = "EventOut";
                                t.AliItemID = item1["identifier"].ToString();
                                t.AliTypeID = eventno;

                                tls.Add(t);
                            }
                        }
                        #endregion 事件输出
                        //判断事件是否含有输出，如果没有，则不添加事件触发项
                        if (tls.Count < 1)
                        {
                            // An event with no supported outputs is dropped without a trigger.
                            continue;
                        }

                        #region 事件触发开关
                        // The event trigger mirrors the service trigger: a BOOL topic tagged
                        // "EventTrigger" with the event identifier in AliTypeID.
                        ComTopic triggerTopic = GetInitComTopic();

                        triggerTopic.MqttType = "BOOL";
                        triggerTopic.AliType = "EventTrigger";
                        triggerTopic.AliItemID = "";
                        triggerTopic.AliTypeID = eventno;
                        tls.Add(triggerTopic);
                        #endregion 事件触发开关

                        topiclist.AddRange(tls);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The list may be empty, for example when the model has no supported types.
            return topiclist;
        }
    }
}
