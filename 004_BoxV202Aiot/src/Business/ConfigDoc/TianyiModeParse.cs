/*
 * Turns the cloud's device-model JSON into a flat list of ComTopic rows, and checks whether a row
 * is already in a list. ParseTianYiModleString parses the text and indexes the top-level
 * "properties" by propertyId. It then walks "services" in order, building rows that each start
 * from the GetInitComTopic defaults and get their MqttType from ConvertTianYITypeToPeltaro. A
 * property row takes its name, identifier and type from the indexed property. A parameter row
 * takes them from the service's own entry. EventReport and CommandResponse services also emit a
 * service-level header row first. IsReservedComTopic then finds an existing row with the same
 * cloud identity fields, so callers can tell a new row from one already present.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class TianYiModeParse
    {
        /// <summary>
        /// Every parsed row starts from these values: read-write, MQTT number "1", "Efficient"
        /// publishing on value change, interval "5", range 0 to 9999999, no caching. Changing a
        /// value here changes it for every row the parser builds.
        /// </summary>
        static ComTopic GetInitComTopic()
        {
            ComTopic comtopic = new ComTopic(); ;
            comtopic.CmdType = "RW";
            comtopic.MqttNum = "1";
            comtopic.PublishMode = "Efficient"; //五种模式
            comtopic.Triggermode = "ValueChange";
            comtopic.Intervaltime = "5";
            comtopic.Minvalue = "0";
            comtopic.Maxvalue = "9999999";
            comtopic.SizeRelation = "0";
            comtopic.IsCache = false;
            return comtopic;
        }
        /// <summary>
        /// Maps a model data type to the MqttType name. Both the model spelling and the
        /// already-mapped name are accepted, so passing an output back in returns it unchanged. For
        /// example "enum" gives "INT16S", "date" gives "INT64S" and "string" gives "Char[]".
        /// Matching is case-sensitive. Null, empty or unknown text gives "", so an unlisted type
        /// such as "int" leaves MqttType empty.
        /// </summary>
        static string ConvertTianYITypeToPeltaro(string alitype)
        {
            if (string.IsNullOrEmpty(alitype))
                return "";
            else if (alitype == "Int32" || alitype == "INT32S")
            {
                return "INT32S";
            }
            else if (alitype == "enum" || alitype == "INT16S")
            {
                return "INT16S";
            }
            else if (alitype == "float" || alitype == "Float")
            {
                return "Float";
            }
            else if (alitype == "double" || alitype == "Double")
            {
                return "Double";
            }
            else if (alitype == "bool" || alitype == "BOOL")
            {
                return "BOOL";
            }
            else if (alitype == "string" || alitype == "Char[]")
            {
                return "Char[]";
            }
            else if (alitype == "date" || alitype == "INT64S")
            {
                return "INT64S";
            }
            return "";
        }
        /// <summary>
        /// Rows come out in service order. Within an EventReport or CommandResponse service, the
        /// header row comes first, then property rows, then parameter rows.
        /// </summary>
        public static List<ComTopic> ParseTianYiModleString(string jsonstr)
        {
            List<ComTopic> comtopics = new List<ComTopic>();

            JObject joResult;
            // Any parse failure is replaced by a plain Exception carrying a fixed message, and the
            // original parser exception is dropped.
            try
            {
                joResult = JObject.Parse(jsonstr);
            }
            catch
            {
                throw new Exception("物模型josn格式错误");
            }
            // "properties" must be present and must be an array of objects. If it is missing,
            // jaProperties is null and the foreach throws NullReferenceException.
            JArray jaProperties = joResult["properties"] as JArray;
            // Services list only a propertyId, so this index lets each service row pull the
            // identifier, name and dataType from the top-level definition. A repeated propertyId
            // makes Add throw ArgumentException.
            Dictionary<string, JObject> dicProps = new Dictionary<string, JObject>();
            foreach (JObject joProp in jaProperties)
            {
                dicProps.Add((joProp["propertyId"]).ToString(), joProp);
            }
            JArray jaServices = joResult["services"] as JArray;
            // Without "services" the method returns an empty list, even when properties were
            // indexed.
            if (jaServices != null)
            {
                foreach (JObject joService in jaServices)
                {
                    // serviceType is compared exactly. Any type other than the four handled here
                    // produces no rows.
                    if ((joService["serviceType"]).ToString() == "DataReport")
                    {
                        // A DataReport service yields one row per listed property and no header
                        // row.
                        JArray jaPropsOfService = joService["properties"] as JArray;
                        foreach (JObject joProps in jaPropsOfService)
                        {
                            ComTopic comTopic = GetInitComTopic();
                            comTopic.TianYiServiceId = joService["serviceId"].ToString();
                            comTopic.TianYiServeType = joService["serviceType"].ToString();
                            comTopic.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopic.TianYiPropertyId = joProps["propertyId"].ToString();
                            JObject joProperty = new JObject();
                            // When the id is not in the index, TryGetValue overwrites joProperty
                            // with null and the next line throws NullReferenceException, so every
                            // service propertyId must also appear in the top-level properties.
                            dicProps.TryGetValue(comTopic.TianYiPropertyId, out joProperty);
                            comTopic.TianYiPropertyIdentifier = joProperty["identifier"].ToString();
                            comTopic.CmdName = joProperty["propertyName"].ToString();
                            comTopic.MqttType = ConvertTianYITypeToPeltaro(joProperty["dataType"].ToString());
                            // TianYiId and TianYiIdentifier are the common key columns. Property
                            // rows copy the property id and identifier into them, header rows copy
                            // the service ones, and parameter rows copy the parameter ones.
                            comTopic.TianYiId = comTopic.TianYiPropertyId;
                            comTopic.TianYiIdentifier = comTopic.TianYiPropertyIdentifier;
                            comTopic.TianYiType = "Property";
                            comtopics.Add(comTopic);
                        }
                    }
                    else if (joService["serviceType"].ToString() == "EventReport")
                    {
                        // The header row stands for the event itself. Its property and parameter
                        // identifier columns hold the placeholder "--".
                        ComTopic comTopic = GetInitComTopic();
                        comTopic.TianYiServiceId = joService["serviceId"].ToString();
                        comTopic.TianYiServeType = joService["serviceType"].ToString();
                        comTopic.TianYiServeIdentifier = joService["identifier"].ToString();
                        comTopic.CmdName = joService["serviceName"].ToString();
                        comTopic.TianYiPropertyIdentifier = "--";
                        comTopic.TianYiParameterIdentifier = "--";

                        comTopic.TianYiId = comTopic.TianYiServiceId;
                        comTopic.TianYiIdentifier = comTopic.TianYiServeIdentifier;
                        comTopic.TianYiType = "Event";
                        comtopics.Add(comTopic);
                        // For EventReport, Command and CommandResponse services, both "properties"
                        // and "parameters" must be arrays. If either is absent, its foreach throws
                        // NullReferenceException.
                        JArray jaPropsOfService = joService["properties"] as JArray;
                        foreach (JObject joProps in jaPropsOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiPropertyId = joProps["propertyId"].ToString();
                            JObject joProperty = new JObject();
                            dicProps.TryGetValue(comTopics.TianYiPropertyId, out joProperty);
                            comTopics.TianYiPropertyIdentifier = joProperty["identifier"].ToString();
                            comTopics.CmdName = joProperty["propertyName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joProperty["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiPropertyId;
                            comTopics.TianYiIdentifier = comTopics.TianYiPropertyIdentifier;
                            comTopics.TianYiType = "Property";

                            comtopics.Add(comTopics);
                        }
                        // Parameters are defined inside the service itself, so their id,
                        // identifier, name and dataType are read directly, with no index lookup.
                        JArray jaParamOfService = joService["parameters"] as JArray;
                        foreach (JObject joPara in jaParamOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiParameterId = joPara["parameterId"].ToString();
                            comTopics.TianYiParameterIdentifier = joPara["identifier"].ToString();
                            comTopics.CmdName = joPara["parameterName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joPara["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiParameterId;
                            comTopics.TianYiIdentifier = comTopics.TianYiParameterIdentifier;
                            comTopics.TianYiType = "Parameters";

                            comtopics.Add(comTopics);
                        }
                    }
                    else if (joService["serviceType"].ToString() == "Command")
                    {
                        // A Command service produces the same property and parameter rows as
                        // EventReport, but no header row.
                        JArray jaPropsOfService = joService["properties"] as JArray;
                        foreach (JObject joProps in jaPropsOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiPropertyId = joProps["propertyId"].ToString();
                            JObject joProperty = new JObject();
                            dicProps.TryGetValue(comTopics.TianYiPropertyId, out joProperty);
                            comTopics.TianYiPropertyIdentifier = joProperty["identifier"].ToString();
                            comTopics.CmdName = joProperty["propertyName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joProperty["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiPropertyId;
                            comTopics.TianYiIdentifier = comTopics.TianYiPropertyIdentifier;
                            comTopics.TianYiType = "Property";
                            comtopics.Add(comTopics);
                        }
                        JArray jaParamOfService = joService["parameters"] as JArray;
                        foreach (JObject joPara in jaParamOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiParameterId = joPara["parameterId"].ToString();
                            comTopics.TianYiParameterIdentifier = joPara["identifier"].ToString();
                            comTopics.CmdName = joPara["parameterName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joPara["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiParameterId;
                            comTopics.TianYiIdentifier = comTopics.TianYiParameterIdentifier;
                            comTopics.TianYiType = "Parameters";

                            comtopics.Add(comTopics);
                        }
                    }
                    else if (joService["serviceType"].ToString() == "CommandResponse")
                    {
                        // Same header as EventReport, except TianYiType is "CommandResponse"
                        // rather than "Event".
                        ComTopic comTopic = GetInitComTopic();
                        comTopic.TianYiServiceId = joService["serviceId"].ToString();
                        comTopic.TianYiServeType = joService["serviceType"].ToString();
                        comTopic.TianYiServeIdentifier = joService["identifier"].ToString();
                        comTopic.CmdName = joService["serviceName"].ToString();
                        comTopic.TianYiPropertyIdentifier = "--";
                        comTopic.TianYiParameterIdentifier = "--";

                        comTopic.TianYiId = comTopic.TianYiServiceId;
                        comTopic.TianYiIdentifier = comTopic.TianYiServeIdentifier;
                        comTopic.TianYiType = "CommandResponse";
                        comtopics.Add(comTopic);
                        JArray jaPropsOfService = joService["properties"] as JArray;
                        foreach (JObject joProps in jaPropsOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiPropertyId = joProps["propertyId"].ToString();
                            JObject joProperty = new JObject();
                            dicProps.TryGetValue(comTopics.TianYiPropertyId, out joProperty);
                            comTopics.TianYiPropertyIdentifier = joProperty["identifier"].ToString();
                            comTopics.CmdName = joProperty["propertyName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joProperty["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiPropertyId;
                            comTopics.TianYiIdentifier = comTopics.TianYiPropertyIdentifier;
                            comTopics.TianYiType = "Property";
                            comtopics.Add(comTopics);
                        }
                        JArray jaParamOfService = joService["parameters"] as JArray;
                        foreach (JObject joPara in jaParamOfService)
                        {
                            ComTopic comTopics = GetInitComTopic();
                            comTopics.TianYiServiceId = joService["serviceId"].ToString();
                            comTopics.TianYiServeType = joService["serviceType"].ToString();
                            comTopics.TianYiServeIdentifier = joService["identifier"].ToString();
                            comTopics.TianYiParameterId = joPara["parameterId"].ToString();
                            comTopics.TianYiParameterIdentifier = joPara["identifier"].ToString();
                            comTopics.CmdName = joPara["parameterName"].ToString();
                            comTopics.MqttType = ConvertTianYITypeToPeltaro(joPara["dataType"].ToString());
                            comTopics.TianYiId = comTopics.TianYiParameterId;
                            comTopics.TianYiIdentifier = comTopics.TianYiParameterIdentifier;
                            comTopics.TianYiType = "Parameters";

                            comtopics.Add(comTopics);
                        }
                    }
                }
            }
            return comtopics;
        }
        /// <summary>
        /// 判断是否存在重复的天翼云点表
        /// </summary>
        /// <param name="comTopic"></param>
        /// <param name="comTopics"></param>
        /// <returns></returns>
        public static bool IsReservedComTopic(List<ComTopic> comTopics, ComTopic comTopic, out ComTopic DelcomTopic)
        {
            // Returns the first match in list order and hands it back through DelcomTopic. An
            // empty list gives false with DelcomTopic set to null.
            foreach (ComTopic tmp in comTopics)
            {
                // The candidate is a parameter row when its TianYiIdentifier equals its
                // TianYiParameterIdentifier, since the parser copies one into the other. For
                // parameter rows of EventReport and CommandResponse services, an existing row with
                // a different MqttType is skipped, so a parameter whose data type changed does not
                // count as already present.
                if (comTopic.TianYiIdentifier == comTopic.TianYiParameterIdentifier && comTopic.TianYiServeType == "EventReport")
                {
                    if (tmp.MqttType != comTopic.MqttType)
                    {
                        continue;
                    }
                }
                if (comTopic.TianYiIdentifier == comTopic.TianYiParameterIdentifier && comTopic.TianYiServeType == "CommandResponse")
                {
                    if (tmp.MqttType != comTopic.MqttType)
                    {
                        continue;
                    }
                }
                // All ten cloud identity fields must be equal, compared as ordinal strings. For
                // example, two rows with the same property identifiers but different serviceId do
                // not match. Name, defaults and mapping settings are not compared.
                if (tmp.TianYiServeType == comTopic.TianYiServeType
                   && tmp.TianYiPropertyIdentifier == comTopic.TianYiPropertyIdentifier
                   && tmp.TianYiServeIdentifier == comTopic.TianYiServeIdentifier
                   && tmp.TianYiParameterIdentifier == comTopic.TianYiParameterIdentifier
                   && tmp.TianYiServiceId == comTopic.TianYiServiceId
                   && tmp.TianYiPropertyId == comTopic.TianYiPropertyId
                   && tmp.TianYiParameterId == comTopic.TianYiParameterId
                   && tmp.TianYiIdentifier == comTopic.TianYiIdentifier
                   && tmp.TianYiId == comTopic.TianYiId && tmp.TianYiType == comTopic.TianYiType)
                {
                    DelcomTopic = tmp;
                    return true;
                }
            }
            DelcomTopic = null;
            return false;
        }
    }
}
