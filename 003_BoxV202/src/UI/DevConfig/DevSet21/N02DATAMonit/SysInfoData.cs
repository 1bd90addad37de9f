/*
 * Builds the table of read-only system registers the UI shows for the gateway, choosing the set by
 * the model code in AboxInfo21.Init.Basinfo.DeviceType. One shared instance is reached through
 * Init. RefushSysInfo swaps its ObjectList for a new collection of SysInfoObject rows, each with a
 * display name, an SD register address, a format remark and a tooltip, all picked through
 * MLanguage.Switch from a Chinese and an English text. Callers must call RefushSysInfo before
 * reading ObjectList and read it again after every refresh. The three model branches share most
 * rows and differ only in their GPS, 4G and WiFi registers.
 */
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// Holds one register table for the whole program. The class declares no base type or
    /// interface, so assigning a new ObjectList raises no property-change event from here. A view
    /// bound to the earlier collection keeps showing the earlier rows until something reads
    /// ObjectList again and rebinds to the new value.
    /// </summary>
    class SysInfoData
    {
        /// <summary>
        /// Stays null until RefushSysInfo runs with a model code of "1", "2" or "3". Each matching
        /// refresh assigns a new collection instead of clearing and refilling the old one. Any
        /// reference taken before the refresh still points at the previous rows, which are left
        /// untouched. Rows keep the order they are written in, which is ascending register address.
        /// </summary>
        public ObservableCollection<SysInfoObject> ObjectList { get; set; }
        /// <summary>
        /// Backing field for Init. It stays null until Init is first read, and nothing in this
        /// class resets it, so the first instance lives for the rest of the process.
        /// </summary>
        private static SysInfoData _init;
        /// <summary>
        /// Lazily created single instance. Creating it does not build the register table. Reading
        /// Init alone leaves ObjectList null, and RefushSysInfo must still be called before the
        /// list can be bound or iterated.
        /// </summary>
        public static SysInfoData Init
        {
            get
            {
                // The null test runs on every read, but only the first read finds null and creates
                // the object. Every later read skips the constructor and reuses the existing
                // instance together with whatever ObjectList it already holds.
                if (_init == null)
                    _init = new SysInfoData();
                // Every caller receives the same object. A refresh started from one screen
                // therefore changes the list that every other caller sees the next time it reads
                // ObjectList.
                return _init;
            }
        }

        /// <summary>
        /// Rebuilds ObjectList from the current model code. It reads
        /// AboxInfo21.Init.Basinfo.DeviceType once per branch and compares it with the literals
        /// "1", "2" and "3" by ordinal string equality. Values such as "01", " 1" or null match
        /// none of them, and in that case ObjectList keeps whatever it held before, which is null
        /// if no earlier refresh matched. MLanguage.Switch is called for every text field while the
        /// rows are built. The language active at that moment is fixed into the stored values, so a
        /// later language change needs another call to this method before the texts change.
        /// </summary>
        public void RefushSysInfo()
        {
            // Model "1" gets the full set of 32 rows: GPS, networking, 4G and WiFi signal, time,
            // addresses, MAC addresses, connection flags and resource use. Each ObjRegist names
            // the first word of a value. A value that spans several words takes the following
            // addresses as well, so the next row's address is this address plus the width given in
            // the remark.
            if (AboxInfo21.Init.Basinfo.DeviceType == "1")
            {
                // Worked example of the address layout. The GPS values are double-word floats, so
                // SD0 uses SD0–SD1 and the next row starts at SD2, up to SD10, which ends at SD11.
                // The system time at SD40 takes six words, SD40–SD45 (year, month, day, hour,
                // minute, second), so the running time starts at SD46. The running time takes four
                // words, SD46–SD49, so the WAN IP starts at SD50. Each IPv4 value takes four
                // words, one per octet, which puts the later rows at SD54, SD58, SD62 and SD66.
                // Each MAC address takes three words, so SD70 covers SD70–SD72, SD73 covers
                // SD73–SD75, and SD76 covers SD76–SD78.
                ObjectList = new ObservableCollection<SysInfoObject>()
                {
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度","GPS latitude"), ObjRegist= "SD0", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度","GPS longitude"), ObjRegist= "SD2", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode"), ObjRegist= "SD4", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度-高德","GPS longitude-Gaode"), ObjRegist= "SD6", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu"), ObjRegist= "SD8", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu"), ObjRegist= "SD10", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS信号强度","GPS signal strength"), ObjRegist= "SD20", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist= "SD21", ObjRemark= MLanguage.Switch("单字，1成功，0失败","Word, 1 success, 0 fail"), ObjTipNote=MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备机型","Device Model"), ObjRegist= "SD30", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("联网模式","Networking mode"), ObjRegist= "SD31", ObjRemark= MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"), ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("工作状态","Working state"), ObjRegist= "SD32", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist= "SD33", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WiFi信号强度","WIFi signal strength"), ObjRegist= "SD34", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效","WiFi signal strength (single word integer), \r\nWiFi network mode effective")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备系统时间","Device system time"), ObjRegist= "SD40", ObjRemark= MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备运行时间","Device running time"), ObjRegist= "SD46", ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist= "SD50", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist= "SD54", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist= "SD58", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist= "SD62", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist= "SD66", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist= "SD70", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist= "SD73", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WIFI口Mac","WIFI port mac"), ObjRegist= "SD76", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("WIFI口的mac地址（占3个字，为十六进制数）","MAC address of WIFI port (3 words, hexadecimal number)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist= "SD100", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist= "SD101", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist= "SD104", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist= "SD105", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist= "SD106", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)")},
                    
                    new SysInfoObject(){ObjName= MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist= "SD500", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist= "SD501", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist= "SD502", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist= "SD503", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)")},
                };
            }
            // Model "2" is the model "1" list without the WiFi signal strength row (SD34) and the
            // WiFi MAC row (SD76), giving 30 rows. The three tests are separate if statements
            // rather than else-if. DeviceType can equal only one of the literals, so at most one
            // branch assigns ObjectList during a call.
            if (AboxInfo21.Init.Basinfo.DeviceType == "2")
            {
                // Tooltip strings contain "\r\n" so that long notes, such as the one stating that
                // the 4G strength at SD33 only holds in 4G networking mode, break onto a second
                // line. The SD31 remark gives the modes only as 1(A)/2(B)/3(C); the tooltip spells
                // them out as 4G, WiFi and wired access, so both fields must be kept in step when
                // a mode changes.
                ObjectList = new ObservableCollection<SysInfoObject>()
                {
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度","GPS latitude"), ObjRegist= "SD0", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度","GPS longitude"), ObjRegist= "SD2", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode"), ObjRegist= "SD4", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度-高德","GPS longitude-Gaode"), ObjRegist= "SD6", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu"), ObjRegist= "SD8", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu"), ObjRegist= "SD10", ObjRemark= MLanguage.Switch("双字浮点","float"), ObjTipNote=MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS信号强度","GPS signal strength"), ObjRegist= "SD20", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist= "SD21", ObjRemark= MLanguage.Switch("单字，1成功，0失败","Word, 1 success, 0 fail"), ObjTipNote=MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备机型","Device Model"), ObjRegist= "SD30", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("联网模式","Networking mode"), ObjRegist= "SD31", ObjRemark= MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"), ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("工作状态","Working state"), ObjRegist= "SD32", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist= "SD33", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备系统时间","Device system time"), ObjRegist= "SD40", ObjRemark= MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备运行时间","Device running time"), ObjRegist= "SD46", ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist= "SD50", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist= "SD54", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist= "SD58", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist= "SD62", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist= "SD66", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist= "SD70", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist= "SD73", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist= "SD100", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist= "SD101", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist= "SD104", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist= "SD105", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist= "SD106", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist= "SD500", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist= "SD501", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist= "SD502", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist= "SD503", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)")},
                };
            }
            // Model "3" has no GPS rows (SD0 to SD21) and no 4G strength row (SD33), so its list
            // starts at SD30. It keeps the WiFi strength row (SD34) but not the WiFi MAC row
            // (SD76), giving 22 rows in all. The time, address, connection-flag and resource rows
            // that follow are the same as in the other two models.
            if (AboxInfo21.Init.Basinfo.DeviceType == "3")
            {
                // Every branch writes out its own rows in full, so a change to a register shared
                // by several models, for example the text or format of SD100 or SD501, has to be
                // made in each branch that lists it. Otherwise the models will show different
                // names or tooltips for the same address. Adding a new model code needs its own if
                // block, because codes outside "1", "2" and "3" leave the list unchanged.
                ObjectList = new ObservableCollection<SysInfoObject>()
                {
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备机型","Device Model"), ObjRegist= "SD30", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("联网模式","Networking mode"), ObjRegist= "SD31", ObjRemark= MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)","Word Decimal,Mode1(A)/2(B)/3(C)"), ObjTipNote=MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("工作状态","Working state"), ObjRegist= "SD32", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WiFi信号强度","WIFi signal strength"), ObjRegist= "SD34", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效","WiFi signal strength (single word integer), \r\nWiFi network mode effective")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备系统时间","Device system time"), ObjRegist= "SD40", ObjRemark= MLanguage.Switch("6字，十进制整数","Six word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）","Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("设备运行时间","Device running time"), ObjRegist= "SD46", ObjRemark=MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist= "SD50", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist= "SD54", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist= "SD58", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist= "SD62", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist= "SD66", ObjRemark= MLanguage.Switch("4字，十进制整数","Four word,Decimal integer"), ObjTipNote=MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist= "SD70", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）","MAC address of WAN port (3 words, hexadecimal number)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist= "SD73", ObjRemark= MLanguage.Switch("3字，十六进制数","Three word,Hexadecimal number"), ObjTipNote=MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist= "SD100", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device login server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist= "SD101", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist= "SD104", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）","Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist= "SD105", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）","Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("XNet连接标志","XNet connection flag"), ObjRegist= "SD106", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("设备登录XNet服务器成功标志（单字，1成功，0失败）","Device Xnet server success flag (single word, 1 success, 0 failure)")},

                    new SysInfoObject(){ObjName= MLanguage.Switch("透传进程运行状态","Transmit process status"), ObjRegist= "SD500", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("透传进程当前运行状态（单字，1运行，0不运行）","The current running status of the transparent transmission process (single word, 1 running, 0 not running)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("CPU利用率","CPU utilization"), ObjRegist= "SD501", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("CPU利用率（显示0-100的整数）","CPU utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存利用率","RAM utilization"), ObjRegist= "SD502", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存利用率（显示0-100的整数）","RAM utilization (integers from 0-100 are displayed)")},
                    new SysInfoObject(){ObjName= MLanguage.Switch("内存剩余量","RAM surplus"), ObjRegist= "SD503", ObjRemark= MLanguage.Switch("单字，十进制整数","Word,Decimal integer"), ObjTipNote=MLanguage.Switch("内存剩余量（单位：M）","Remaining amount of RAM (unit: M)")},
                };
            }
        }
    }
}
