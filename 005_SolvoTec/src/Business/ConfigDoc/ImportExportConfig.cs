/*
 * Export gathers nine configuration sections into one JSON object, adds the edge computer's IO
 * data under DeviceParam.EdgeComputer.EdgeInfo, and hands the object to ImportExport with the file
 * path. Import reads the file back, loads each section in the same order, and then loads the
 * EdgeInfo block on its own.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceProcess;
using BasePublicLib.DevConfig.BoxV2._03;

namespace SolvoTec.Business.ConfigDoc
{
    public class ImportExportConfig
    {
        
        public static void ExportConfig(string filePath)
        {
            List<ConfigType> configTypes = new List<ConfigType>();
            configTypes.Add(ConfigType.InternetParam);
            configTypes.Add(ConfigType.LoginService);
            configTypes.Add(ConfigType.SerialTransmit);
            configTypes.Add(ConfigType.VPNParam);
            configTypes.Add(ConfigType.MqttUserService);
            configTypes.Add(ConfigType.DeviceTopic);
            configTypes.Add(ConfigType.LocalName);
            configTypes.Add(ConfigType.EdgeComputer);
            configTypes.Add(ConfigType.Log);

            JProperty prop = AboxInfo.Init.SaveConfigInfo(configTypes);
            // The indexing below expects SaveConfigInfo to return a property named DeviceParam
            // whose value holds an EdgeComputer object; otherwise the cast gives null and the Add
            // call throws.
            JObject obj = new JObject(prop);

            //因为可以设定IO模块的某些参数，因此需要保存IO模块的配置数据，要独立进行处理，写到边缘计算机的范围内去
            JObject EdgeInfoJson = AboxInfo.Init.EdgeInfo.SaveEdgeDataToJsonV1();
            JProperty EdgeProp = new JProperty("EdgeInfo",EdgeInfoJson);
            //添加到边缘计算机配置信息列表末尾
            (obj["DeviceParam"]["EdgeComputer"] as JObject).Add(EdgeProp);

            ImportExport.ExportConfig(filePath, obj);
        }

        /// <summary>
        /// Must list the same sections as ExportConfig, since each ConfigType.ToString() name is
        /// looked up as a key under DeviceParam.
        /// </summary>
        public static void ImportConfig(string filePath)
        {
            //读取配置表
            JObject jObject =  ImportExport.ImportConfig(filePath);
            //载入到功能参数文件中来

            List<ConfigType> configTypes = new List<ConfigType>();
            configTypes.Add(ConfigType.InternetParam);
            configTypes.Add(ConfigType.LoginService);
            configTypes.Add(ConfigType.SerialTransmit);
            configTypes.Add(ConfigType.VPNParam);
            configTypes.Add(ConfigType.MqttUserService);
            configTypes.Add(ConfigType.DeviceTopic);
            configTypes.Add(ConfigType.LocalName);
            configTypes.Add(ConfigType.EdgeComputer);
            configTypes.Add(ConfigType.Log);
            foreach ( ConfigType type in configTypes)
            {
            // A section missing from the file gives a null configObj, which is passed on
            // unchanged; a missing DeviceParam key throws here instead.
            JObject configObj = jObject["DeviceParam"][type.ToString()] as JObject;
            AboxInfo.Init.LoadJsonInfo(configObj, type);
            }
            //导入边缘计算机中的IO信息，其他的如串口，网络等都是一样的
            AboxInfo.Init.EdgeInfo.LoadEdgeConfig(jObject["DeviceParam"]["EdgeComputer"]["EdgeInfo"] as JObject);
        }
    }
}
