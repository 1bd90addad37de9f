/*
 * Gathers one device's configuration sections into a single shared object reached through Init.
 * LoadJsonInfo hands each incoming JSON section to the object that owns that section.
 * SaveConfigInfo does the reverse: it builds a "DeviceParam" property with one child object per
 * requested section, and each section object fills its own child. Identity and version values are
 * read through Basinfo, which must be assigned before DeviceID, DevPassWord or VersionInfo are
 * read.
 */
using BasePublicLib.DevConfig.BoxV2._00;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace BasePublicLib.DevConfig.BoxV2._02
{
	public class AboxInfo21
	{
		static AboxInfo21 _init;

		/// <summary>
		/// This is a lazy singleton with no locking. Assigning Init replaces the shared instance,
		/// and assigning null makes the next read create a fresh one with new, empty sections.
		/// </summary>
		public static AboxInfo21 Init
		{
			get
			{
				if (_init == null)
				{
					_init = new AboxInfo21();
				}
				return AboxInfo21._init;
			}
			set
			{
				AboxInfo21._init = value;
			}
		}

		public NetWork Network = new NetWork();
		public LoginInfo Logininfo = new LoginInfo();
		public SerialTrans SerialParam = new SerialTrans();
		public VpnInfo VpnParam = new VpnInfo();
		public MqttUser UserMqtt = new MqttUser();
		public DevTopic TopicParam = new DevTopic();


		/*********************本机扫描数据*******************/
		/// <summary>
		/// Abox工作模式局域名称
		/// </summary>
		public string LocalName { get; set; }
		public string DeviceID { get { return Basinfo.DeviceID; } }//云端
		public string DevPassWord { get { return Basinfo.Password; } }
		/// <summary>
		/// Maps the software version to a level. 2.0.x with x up to 19 gives MQTT2_0_10, and 2.0.20
		/// or later gives MQTT2_0_20. Versions 2.1, 2.2 and 2.3 each get their own value. A major
		/// version other than 2, or minor 4 and above, gives Other. Each test re-parses SoftVersion
		/// through SoftVerArry.
		/// </summary>
		public ABoxVersion VersionInfo
		{
			get
			{
				if (Basinfo.SoftVerArry[0] == 2)
				{
					if (Basinfo.SoftVerArry[1] == 0)
					{
						if (Basinfo.SoftVerArry[2] <= 19) return ABoxVersion.MQTT2_0_10;
						else return ABoxVersion.MQTT2_0_20;
					}
					else if (Basinfo.SoftVerArry[1] == 1) return ABoxVersion.MQTT2_1_0;
					else if (Basinfo.SoftVerArry[1] == 2) return ABoxVersion.MQTT2_2_0;
					else if (Basinfo.SoftVerArry[1] == 3) return ABoxVersion.MQTT2_3_0;
				}
				return ABoxVersion.Other;
			}
		}

		public ABoxBase Basinfo { get; set; }

		/*****************************************************/

		/// <summary>
		/// 上传的扫描WIFI列表
		/// </summary>
		public JObject JObjWifiScan;

		private void LoadLanNameJson(JObject jsobj)
		{
			// Only the DeviceName key is read; if it is missing, ToString on the null token
			// throws.
			LocalName = jsobj["DeviceName"].ToString();
		}

		/// <summary>
		/// jsobj must be the value of a JProperty, as SaveConfigInfo arranges. That value is
		/// emptied and then replaced by a new object holding only DeviceName.
		/// </summary>
		public void SaveLanNameConfig(JObject jsobj)
		{
			JProperty baseprop = jsobj.Parent as JProperty;
			(baseprop.Value as JObject).RemoveAll();
			JProperty jprotity = new JProperty("DeviceName", LocalName);
			JObject newjobj = new JObject(jprotity);
			baseprop.Value = newjobj;
		}




		/// <summary>
		/// ConfigType values without a case here are ignored. A WifiScan object is stored as it is,
		/// without parsing.
		/// </summary>
		public void LoadJsonInfo(JObject jsobj, ConfigType config)
		{
			switch (config)
			{
				case ConfigType.InternetParam://因特网参数
					Network.LoadJsonInfo(jsobj);
					break;
				case ConfigType.LoginService://WebSock登录服务器
					Logininfo.LoadJsonInfo(jsobj);
					break;
				case ConfigType.SerialTransmit:
					SerialParam.LoadJsonInfo(jsobj);
					break;
				case ConfigType.VPNParam:
					VpnParam.LoadJsonInfo(jsobj);
					break;
				case ConfigType.MqttUserService://Mqtt云服务信息
					UserMqtt.LoadJsonInfo(jsobj);
					break;
				case ConfigType.DeviceTopic:
					TopicParam.LoadJsonInfo(jsobj);
					break;
				case ConfigType.LocalName:
					LoadLanNameJson(jsobj);
					break;
				case ConfigType.WifiScan:
					JObjWifiScan = jsobj;
					break;
				case ConfigType.MonitorCom0:
					TopicParam.LoadCom0Json(jsobj);
					break;
				case ConfigType.MonitorCom1:
					TopicParam.LoadCom1Json(jsobj);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Each requested section gets an empty object named after its ConfigType, and the owning
		/// object then fills it in place. Example: [InternetParam, LocalName] yields DeviceParam: {
		/// InternetParam: {...}, LocalName: { DeviceName: ... } }.
		/// </summary>
		public JProperty SaveConfigInfo(List<ConfigType> configs)
		{
			//初始化JSON结构
			JObject jsobj = new JObject();
			JProperty devProp = new JProperty("DeviceParam", jsobj);
			foreach (var item in configs)
			{
				// Listing the same ConfigType twice makes Add throw, because a property with that
				// name already exists.
				jsobj.Add(new JProperty(item.ToString(), new JObject()));
				switch (item)
				{
					case ConfigType.InternetParam://因特网参数
						Network.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.LoginService://WebSock登录服务器
						Logininfo.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.SerialTransmit:
						SerialParam.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.VPNParam:
						VpnParam.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.MqttUserService://Mqtt云服务信息
						UserMqtt.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.DeviceTopic:
						TopicParam.SaveConfigInfo(jsobj[item.ToString()] as JObject);
						break;
					case ConfigType.LocalName:
						SaveLanNameConfig(jsobj[item.ToString()] as JObject);
						break;
					// A monitor-port entry returns at once with its own DeviceParam that holds
					// only DeviceTopic. Sections added before it and entries after it are not
					// included.
					case ConfigType.MonitorCom0:
						return SaveCom0Config();
					case ConfigType.MonitorCom1:
						return SaveCom1Config();
					default:
						break;
				}


			}
			return devProp;
		}

		/// <summary>
		/// Wraps the port 0 topic JSON in DeviceParam.DeviceTopic, the same outer shape
		/// SaveConfigInfo produces.
		/// </summary>
		public JProperty SaveCom0Config()
		{
			JObject jsobj = new JObject(new JProperty("DeviceTopic", TopicParam.CreatCom0Json()));
			return new JProperty("DeviceParam", jsobj);
		}

		/// <summary>
		/// Same as SaveCom0Config, but for the port 1 topic JSON.
		/// </summary>
		public JProperty SaveCom1Config()
		{
			JObject jsobj = new JObject(new JProperty("DeviceTopic", TopicParam.CreatCom1Json()));
			return new JProperty("DeviceParam", jsobj);
		}

	}
}
