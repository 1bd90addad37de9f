/*
 * Builds the table of read-only SD registers shown for the connected gateway. Each entry holds a
 * name, an address, a size or format remark and a tooltip. The shared instance from Init holds one
 * ObjectList, which stays null until RefushSysInfo runs. RefushSysInfo reads the device type from
 * AboxInfo.Init.Basinfo and swaps in a new collection built for that model. Callers must therefore
 * call RefushSysInfo before they read ObjectList. They must call it again after the device type or
 * the display language changes, because the texts are fixed when the list is built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// Holds no per-call state beyond ObjectList. Every caller that goes through Init shares the
    /// same list, so a refresh from one screen changes what every other reader of Init.ObjectList
    /// sees from then on.
    /// </summary>
    internal class SysInfoData
    {
        /// <summary>
        /// Backing field for Init. It stays null until the first read of Init and then keeps that
        /// one instance for the life of the process.
        /// </summary>
        static SysInfoData _init;
        /// <summary>
        /// Creates the instance on first access and returns the same object afterwards. Nothing
        /// here calls RefushSysInfo, so a freshly created instance still has a null ObjectList.
        /// </summary>
        public static SysInfoData Init { get { if (_init == null) _init = new SysInfoData(); return _init; } }
        /// <summary>
        /// The table for the current device model, in display order. RefushSysInfo assigns a whole
        /// new collection rather than editing the old one. Code that kept the earlier reference, or
        /// subscribed to its CollectionChanged, keeps seeing the old entries and gets no change
        /// events, so readers should fetch the property again after each refresh. The public setter
        /// lets outside code replace the list as well.
        /// </summary>
        public ObservableCollection<SysInfoObject> ObjectList { get; set; }
        /// <summary>
        /// Chooses one of four fixed tables by comparing DeviceType against the strings "1", "2",
        /// "3" and "4". The four checks are separate ifs, not an else-if chain, but string equality
        /// lets at most one match, so their order ("1", "2", "4", "3") does not change the result.
        /// A DeviceType that matches none of them, including null, leaves ObjectList as it was:
        /// null on first use, or the previous model's table after an earlier refresh. Each call
        /// also resolves every MLanguage.Switch pair again, so calling it after a language change
        /// rebuilds the texts.
        /// </summary>
        public void RefushSysInfo()
        {
            // Builds the fullest table, 33 entries: six GPS coordinate pairs from SD0 to SD10, GPS
            // status, model, network and state words, both the 5G and WiFi signal words (SD33 and
            // SD34), three MAC addresses including the WiFi one at SD76, and the server, load and
            // pass-through flags. Models "2", "3" and "4" each drop some of these rows.
            if (AboxInfo.Init.Basinfo.DeviceType == "1")
            {
                // Addresses go up by the size named in each remark, so each entry starts where the
                // one before it ends. For example, the six-word system time at SD40 fills SD40 to
                // SD45, so the run time starts at SD46. Its four words end at SD49, so the WAN IP
                // starts at SD50, and each four-word address after it steps by 4 up to SD66. The
                // three-word MACs then sit at SD70, SD73 and SD76. Blocks jump from SD21 to SD30
                // and from SD106 to SD500. When adding or resizing a row, keep these spans from
                // overlapping.
                ObjectList = new ObservableCollection<SysInfoObject>()
        {
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度","GPS latitude") , ObjRegist = "SD0" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度","GPS longitude") , ObjRegist = "SD2" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode") , ObjRegist = "SD4" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度-高德","GPS longitude-Gaode") , ObjRegist = "SD6" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu") , ObjRegist = "SD8" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu") , ObjRegist = "SD10" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS信号强度","GPS signal strength"), ObjRegist = "SD20" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist = "SD21" ,ObjRemark=MLanguage.Switch("单字，1成功，0失败","Word, 1 success, 0 fail"),ObjTipNote=MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备机型","Device Model"), ObjRegist = "SD30" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD31" ,ObjRemark=MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为5G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 5G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD32" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("5G信号强度","5G signal strength"), ObjRegist = "SD33" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("5G信号强度（单字整数），\r\n4G上网模式下有效","5G signal strength (single word integer), \r\n4G network mode effective") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WiFi信号强度","WIFi signal strength"), ObjRegist = "SD34" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效","WiFi signal strength (single word integer), \r\nWiFi network mode effective") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD40" ,ObjRemark=MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD46" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist = "SD66" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WIFI口Mac","WIFI port mac"), ObjRegist = "SD76" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("WIFI口的mac地址（占3个字，为十六进制数）","MAC address of WIFI port (3 words, hexadecimal number)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD100" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD101" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD104" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist = "SD105" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist = "SD106" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist = "SD500" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist = "SD501" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist = "SD502" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist = "SD503" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("透传状态","Transmit status"), ObjRegist = "SD504" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("Box透传状态（单字，1透传状态，0数据监控状态）","Box transparent transmission status (single word, 1 transparent transmission status, 0 data monitoring status)") }
        };
            }

            //Normal 4G普通机器
            if (AboxInfo.Init.Basinfo.DeviceType == "2")
            {
                // Holds 31 entries: the model "1" table without the WiFi signal word at SD34 and
                // the WiFi MAC at SD76. SD33 is labelled as 4G signal strength here, and the SD31
                // tooltip lists 4G rather than 5G as mode 1. All other rows, their addresses and
                // their order match model "1", so a row change that applies to both models has to
                // be made in both lists.
                ObjectList = new ObservableCollection<SysInfoObject>()
        {
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度","GPS latitude") , ObjRegist = "SD0" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度","GPS longitude") , ObjRegist = "SD2" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode") , ObjRegist = "SD4" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度-高德","GPS longitude-Gaode") , ObjRegist = "SD6" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu") , ObjRegist = "SD8" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu") , ObjRegist = "SD10" ,ObjRemark=MLanguage.Switch("双字浮点","float"),ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")  },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS信号强度","GPS signal strength"), ObjRegist = "SD20" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist = "SD21" ,ObjRemark=MLanguage.Switch("单字，1成功，0失败","Word, 1 success, 0 fail"),ObjTipNote=MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备机型","Device Model"), ObjRegist = "SD30" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD31" ,ObjRemark=MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD32" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist = "SD33" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD40" ,ObjRemark=MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD46" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist = "SD66" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD100" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD101" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD104" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist = "SD105" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist = "SD106" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist = "SD500" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist = "SD501" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist = "SD502" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist = "SD503" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)") },
            new SysInfoObject(){ ObjName=MLanguage.Switch("透传状态","Transmit status"), ObjRegist = "SD504" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("Box透传状态（单字，1透传状态，0数据监控状态）","Box transparent transmission status (single word, 1 transparent transmission status, 0 data monitoring status)") }
        };
            }


            //Lite 5G小机器
            if (AboxInfo.Init.Basinfo.DeviceType == "4")
            {
                // Holds 30 entries with no GPS rows, so the list starts at SD30. It has the 5G
                // signal word at SD33 but not SD34 or SD76. It adds seven cell radio values from
                // SD900 to SD907. The cell_id value at SD900 is a double word covering SD900 and
                // SD901, so pci starts at SD902 and the single-word values follow one address
                // apart. In these seven entries ObjRemark holds the meaning of the value and
                // ObjTipNote holds its size, the reverse of every other row in this file. Any code
                // that reads these fields by position needs to allow for that.
                ObjectList = new ObservableCollection<SysInfoObject>()
                {
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备机型","Device Model"), ObjRegist = "SD30" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD31" ,ObjRemark=MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为5G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 5G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD32" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("5G信号强度","5G signal strength"), ObjRegist = "SD33" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("5G信号强度（单字整数），\r\n5G上网模式下有效","5G signal strength (single word integer), \r\n5G network mode effective") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD40" ,ObjRemark=MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD46" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist = "SD66" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD100" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD101" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD104" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist = "SD105" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist = "SD106" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist = "SD500" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist = "SD501" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist = "SD502" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist = "SD503" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("透传状态","Transmit status"), ObjRegist = "SD504" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("Box透传状态（单字，1透传状态，0数据监控状态）","Box transparent transmission status (single word, 1 transparent transmission status, 0 data monitoring status)") },
                    //新增

                     new SysInfoObject(){ ObjName=MLanguage.Switch("cell_id","cell_id") , ObjRegist = "SD900" ,ObjRemark=MLanguage.Switch("小区位置信息","Cell location information"),ObjTipNote=MLanguage.Switch("双字","double-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("pci","pci") , ObjRegist = "SD902" ,ObjRemark=MLanguage.Switch("物理小区标识","Physical cell identification"),ObjTipNote=MLanguage.Switch("单字","single-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("rsrp","rsrp") , ObjRegist = "SD903" ,ObjRemark=MLanguage.Switch("参考信号接收功率","Reference signal receiving power"),ObjTipNote=MLanguage.Switch("单字","single-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("rsrq","rsrq") , ObjRegist = "SD904" ,ObjRemark=MLanguage.Switch("参考信号接收质量","Reference signal reception quality"),ObjTipNote=MLanguage.Switch("单字","single-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("rssi","rssi") , ObjRegist = "SD905" ,ObjRemark=MLanguage.Switch("接收信号强度指示","Received signal strength indicator"),ObjTipNote=MLanguage.Switch("单字","single-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("sinr","sinr") , ObjRegist = "SD906" ,ObjRemark=MLanguage.Switch("信号与干扰加噪声比","Signal to interference to noise ratio"),ObjTipNote=MLanguage.Switch("单字","single-word")  },

                    new SysInfoObject(){ ObjName=MLanguage.Switch("ecl","ecl") , ObjRegist = "SD907" ,ObjRemark=MLanguage.Switch("无线信号覆盖等级","Wireless signal coverage level"),ObjTipNote=MLanguage.Switch("单字","single-word")  },


                };
            }

            //WIFI小机器
            if (AboxInfo.Init.Basinfo.DeviceType == "3")
            {
                // Holds 23 entries with no GPS rows and no SD33 cellular signal word. It keeps the
                // WiFi signal word at SD34 but has only the WAN and LAN MACs (SD70, SD73), not
                // SD76. The texts and addresses from SD30 onward are the same as in the other
                // lists, so a shared row edited in one table has to be edited in each table that
                // contains it.
                ObjectList = new ObservableCollection<SysInfoObject>()
                {
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备机型","Device Model"), ObjRegist = "SD30" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD31" ,ObjRemark=MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为5G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 5G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD32" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WiFi信号强度","WIFi signal strength"), ObjRegist = "SD34" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效","WiFi signal strength (single word integer), \r\nWiFi network mode effective") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD40" ,ObjRemark=MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD46" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist = "SD66" ,ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"),ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73" ,ObjRemark=MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"),ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD100" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD101" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD104" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist = "SD105" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist = "SD106" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist = "SD500" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist = "SD501" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist = "SD502" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist = "SD503" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)") },
                    new SysInfoObject(){ ObjName=MLanguage.Switch("透传状态","Transmit status"), ObjRegist = "SD504" ,ObjRemark=MLanguage.Switch("单字，十进制整数","Word,Decimal integer"),ObjTipNote=MLanguage.Switch("Box透传状态（单字，1透传状态，0数据监控状态）","Box transparent transmission status (single word, 1 transparent transmission status, 0 data monitoring status)") }
                };
            }
        }
    }
}
