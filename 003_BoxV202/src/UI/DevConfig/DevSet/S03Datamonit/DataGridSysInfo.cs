/*
 * Builds the rows that describe a gateway's fixed system registers. Each row holds a display name,
 * a register address written as SD plus a word number, a data-format remark and a tooltip. Callers
 * reach one shared object through Instance, call RefushSysInfo, then read ObjectList.
 * RefushSysInfo reads the firmware version and device type from GlbObj.Init and assigns one of
 * four hard-coded collections to ObjectList, or leaves it untouched when no branch matches. Each
 * text is produced by MLanguage.Switch once, when its row is built, so rows keep those strings
 * until the next refresh.
 */
using BoxV2_02.Business;
using System.Collections.ObjectModel;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// Holds one row list for the system-register grid. The class declares no base type or
    /// interface, and ObjectList is a plain auto-property, so nothing here raises a change
    /// notification when the list is replaced. A consumer that cached the previous ObjectList
    /// reference keeps showing the old rows until it reads the property again after a refresh.
    /// </summary>
    class DataGridSysInfo
    {

        /// <summary>
        /// Backing store for Instance. It is null until Instance is first read; after that, every
        /// read through Instance returns this same object, so all callers that use Instance share
        /// one ObjectList.
        /// </summary>
        private static DataGridSysInfo dataInit;

        /// <summary>
        /// Creates the object on first access and returns it thereafter. The new object starts with
        /// ObjectList null, so callers must call RefushSysInfo before binding or enumerating the
        /// list.
        /// </summary>
        public static DataGridSysInfo Instance
        {
            // The property has no setter, so code outside the class cannot swap the cached object.
            // Only this getter assigns dataInit, and it does so at most once per null state.
            get
            {
                // The null test limits creation to the first read. The assignment on the following
                // line is the body of this if even though a blank line separates them, so
                // inserting a statement between the two would change what the if controls.
                if (dataInit == null)

                    dataInit = new DataGridSysInfo();
                // Returns the cached object whether it was just created or already existed. No
                // refresh happens here, so the list reflects whatever the last RefushSysInfo call
                // produced.
                return dataInit;
            }
        }

        /// <summary>
        /// Rebuilds ObjectList from GlbObj.Init.SoftVersion1 and GlbObj.Init.DevType. Version 1
        /// gets a six-row list, and version 2 or any value above 1000 gets a device-type list. Each
        /// matching branch assigns a brand-new collection instead of editing the old one. When
        /// nothing matches, the method returns without touching ObjectList, and the previous rows
        /// remain, or null on the first call. Examples are SoftVersion1 = 0, SoftVersion1 = 500, or
        /// version 2 with DevType = 4.
        /// </summary>
        public void RefushSysInfo()
        {
            // Version 1 gets the same six rows whatever DevType is. Latitude at SD0 and longitude
            // at SD2 are double-word floats spanning SD0–SD1 and SD2–SD3. They are followed by the
            // single words SD4 GPS strength, SD5 GPS fix flag, SD6 4G strength and SD7 networking
            // mode. Because 1 can never satisfy the next test, this block and the next are
            // mutually exclusive even though they are separate ifs.
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                // The order of the initializer is the order of the rows in the collection. Each
                // row sets four properties: the name, the address, the format remark shown in the
                // grid and the longer tooltip text.
                ObjectList = new ObservableCollection<ObjectInfo>()
                {
                    new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度", "GPS latitude"), ObjRegist = "SD0",  ObjRemark = MLanguage.Switch("双字浮点", "float"),  ObjTipNote =MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                    new ObjectInfo(){ObjName = MLanguage.Switch("GPS经度", "GPS longitude"), ObjRegist = "SD2", ObjRemark =MLanguage.Switch("双字浮点", "float"),ObjTipNote =MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" ) },
                    new ObjectInfo(){ObjName =MLanguage.Switch("GPS信号强度", "GPS signal strength"), ObjRegist = "SD4", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)" )},
                    new ObjectInfo(){ObjName =MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist = "SD5", ObjRemark = MLanguage.Switch("单字，1成功，0失败", "Word, 1 success, 0 fail"),ObjTipNote = MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)")},
                    new ObjectInfo(){ObjName =MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist = "SD6", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective" ) },
                    new ObjectInfo(){ObjName =MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD7", ObjRemark = MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)", "Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote = MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)"     ) },
                }; 
            }
            // Version 2 and every version above 1000 share the device-type lists; values 3 through
            // 1000 fall through both version tests. For example, SoftVersion1 = 1001 passes here
            // but SoftVersion1 = 1000 does not, so at 1000 ObjectList keeps its earlier value.
            // Inside, DevType picks one of three lists, and a type outside 1–3 assigns nothing.
            if (GlbObj.Init.SoftVersion1 == 2||GlbObj.Init.SoftVersion1 >1000)
            {
                // DevType 1 gets the fullest list, 26 rows. It has everything in the version-1
                // list plus converted coordinate pairs, WiFi strength, working state, model, login
                // and MQTT flags, run and system time, and network addresses. The coordinate pairs
                // SD42/SD44 and SD46/SD48 are double-word floats like SD0/SD2, so each value
                // occupies two words and the next one starts two words later.
                if (GlbObj.Init.DevType == 1)
                {
                    // Multi-word rows are placed end to end, so each start address equals the
                    // previous start plus its width. Run time at SD12 takes 4 words (SD12–SD15),
                    // and system time starts at SD16 and takes 6 (SD16–SD21). The network block
                    // runs SD50, 54, 58, 62 and 66 at 4 words each, then two 3-word MACs at SD70
                    // (SD70–SD72) and SD73 (SD73–SD75). Moving or resizing one of these rows means
                    // checking that its range does not overlap its neighbour.
                    ObjectList = new ObservableCollection<ObjectInfo>()
                    {
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度","GPS latitude"), ObjRegist = "SD0",  ObjRemark =MLanguage.Switch("双字浮点", "float"),  ObjTipNote =MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS经度", "GPS longitude"), ObjRegist = "SD2", ObjRemark = MLanguage.Switch("双字浮点", "float"), ObjTipNote =MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode"), ObjRegist = "SD42", ObjRemark =MLanguage.Switch("双字浮点", "float"), ObjTipNote =MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS经度-高德", "GPS longitude-Gaode"), ObjRegist = "SD44", ObjRemark =MLanguage.Switch("双字浮点", "float"), ObjTipNote = MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu"), ObjRegist = "SD46", ObjRemark =MLanguage.Switch("双字浮点", "float"), ObjTipNote =MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu"), ObjRegist = "SD48", ObjRemark = MLanguage.Switch("双字浮点", "float"), ObjTipNote =MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS信号强度","GPS signal strength"), ObjRegist = "SD4", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("GPS信号强度（单字整数）","GPS signal strength(Single integer)" )},
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS成功标志","GPS success flag"), ObjRegist = "SD5", ObjRemark = MLanguage.Switch("单字，1成功，0失败", "Word, 1 success, 0 fail"),ObjTipNote = MLanguage.Switch("GPS是否定位成功（单字，1成功，0失败）","GPS positioning success (single word, 1 success, 0 failure)")},
                        new ObjectInfo(){ObjName =MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist = "SD6", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD7", ObjRemark = MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)", "Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote = MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)"     ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("WiFi信号强度","WIFi signal strength"), ObjRegist = "SD8", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效","WiFi signal strength (single word integer), \r\nWiFi network mode effective" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("工作状态", "Working state"), ObjRegist = "SD9", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("设备机型", "Device Model"), ObjRegist = "SD10", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("设备机型（单字整数）","Device type (single-word integer)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD11", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）", "Device login server success flag (single word, 1 success, 0 failure)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD12", ObjRemark =MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD16", ObjRemark =MLanguage.Switch("6字，十进制整数", "Six word,Decimal integer"),ObjTipNote = MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）", "Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD22", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote = MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）","Device mqtt server success flag (single word, 1 success, 0 failure)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD25", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）", "Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)")},
                        new ObjectInfo(){ObjName =MLanguage.Switch("局域网连接标志", "LAN connection flag"), ObjRegist = "SD40", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）", "Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)")},
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）","WAN port gateway(4 words, decimal integer, one segment for each word)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","LAN port IP address(4 words, decimal integer, one segment for each word)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("LAN口子网掩码","LAN port subnet mask"), ObjRegist = "SD66", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote = MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）", "LAN port subnet mask(4 words, decimal integer, one segment for each word)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote = MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）", "MAC address of WAN port (3 words, hexadecimal number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote = MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）", "MAC address of LAN port (3 words, hexadecimal number)" ) },

                    };
                }
                // DevType 2 gets 23 rows. They are type 1's rows minus GPS signal strength SD4,
                // the GPS success flag SD5 and WiFi strength SD8. It still shows all six
                // coordinate rows and 4G strength SD6.
                if (GlbObj.Init.DevType == 2)
                {
                    // The rows repeat type 1's entries and addresses in the same order, but each
                    // list is written out separately with no shared source. A change to one common
                    // row, such as its tooltip text, format remark or address, has to be repeated
                    // in every list that contains it, including the version-1 list.
                    ObjectList = new ObservableCollection<ObjectInfo>()
                    {
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度","GPS latitude"), ObjRegist = "SD0",  ObjRemark = MLanguage.Switch("双字浮点", "float"),  ObjTipNote = MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS经度", "GPS longitude"), ObjRegist = "SD2", ObjRemark = MLanguage.Switch("双字浮点", "float"), ObjTipNote = MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度-高德","GPS latitude-Gaode"), ObjRegist = "SD42", ObjRemark = MLanguage.Switch("双字浮点", "float"), ObjTipNote = MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("GPS经度-高德", "GPS longitude-Gaode"), ObjRegist = "SD44", ObjRemark =MLanguage.Switch("双字浮点", "float"), ObjTipNote = MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS纬度-百度","GPS latitude-Baidu"), ObjRegist = "SD46", ObjRemark = MLanguage.Switch("双字浮点", "float"), ObjTipNote =MLanguage.Switch("GPS纬度（双字浮点）","GPS latitude (double-word floating point number)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("GPS经度-百度","GPS longitude-Baidu"), ObjRegist = "SD48", ObjRemark =MLanguage.Switch("双字浮点", "float"), ObjTipNote = MLanguage.Switch("GPS经度（双字浮点）","GPS longitude (double-word floating point number)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("4G信号强度","4G signal strength"), ObjRegist = "SD6", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("4G信号强度（单字整数），\r\n4G上网模式下有效","4G signal strength (single word integer), \r\n4G network mode effective" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD7", ObjRemark =MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)", "Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote =MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD9", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote =MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("设备机型", "Device Model"), ObjRegist = "SD10", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote =MLanguage.Switch("设备机型（单字整数）", "Device type (single-word integer)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("登录服务器标志", "Login server flag"), ObjRegist = "SD11", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote = MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）", "Device login server success flag (single word, 1 success, 0 failure)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD12", ObjRemark=MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote =MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD16", ObjRemark = MLanguage.Switch("6字，十进制整数", "Six word,Decimal integer"),ObjTipNote = MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）", "Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)")},
                        new ObjectInfo(){ObjName = MLanguage.Switch("MQTT登陆成功标志","MQTT server flag"), ObjRegist = "SD22", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer") ,ObjTipNote = MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）", "Device mqtt server success flag (single word, 1 success, 0 failure)")},
                        new ObjectInfo(){ObjName = MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD25", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）", "Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)" )},
                        new ObjectInfo(){ObjName = MLanguage.Switch("局域网连接标志", "LAN connection flag"), ObjRegist = "SD40", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）", "Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）", "WAN port IP address (4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote = MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("WAN口网关", "WAN port gateway"), ObjRegist = "SD58", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote =MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）", "WAN port gateway(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("LAN口IP地址", "LAN port IP address"), ObjRegist = "SD62", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）", "LAN port IP address(4 words, decimal integer, one segment for each word)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("LAN口子网掩码", "LAN port subnet mask"), ObjRegist ="SD66", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote = MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）", "LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote = MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）", "MAC address of WAN port (3 words, hexadecimal number)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist ="SD73", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote =MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）", "MAC address of LAN port (3 words, hexadecimal number)") },
                    };
                }
                // DevType 3 gets 17 rows with no GPS or 4G entries. It starts at networking mode
                // SD7 and keeps WiFi strength SD8. It then carries the same working-state, model,
                // login, time, MQTT, LAN-flag, address and MAC rows as the other device types.
                if (GlbObj.Init.DevType == 3)
                {
                    // Without the coordinate and cellular rows, SD0–SD6 and SD42–SD49 are not
                    // listed for this type. The lowest address shown is SD7, and the highest range
                    // is still the LAN MAC at SD73–SD75.
                    ObjectList = new ObservableCollection<ObjectInfo>()
                    {
                        new ObjectInfo(){ObjName =MLanguage.Switch("联网模式","Networking mode"), ObjRegist = "SD7", ObjRemark =MLanguage.Switch("单字整数，工作模式1(A)/2(B)/3(C)", "Word Decimal,Mode1(A)/2(B)/3(C)"),ObjTipNote = MLanguage.Switch("联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）","Networking mode (single-word integer, 1 for 4G Internet access, 2 for WiFi Internet access, 3 for wired Internet access)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("WIFi信号强度", "WIFi signal strength"), ObjRegist = "SD8", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"),ObjTipNote = MLanguage.Switch("WiFi信号强度（单字整数），\r\nWiFi上网模式下有效", "WiFi signal strength (single word integer), \r\nWiFi network mode effective" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("工作状态","Working state"), ObjRegist = "SD9", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote =MLanguage.Switch("设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）","Current working state of the device (single-word integer, 1 for data monitoring,\r\n 2 for serial port pass-through, 3 for VPN pass-through)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("设备机型", "Device Model"), ObjRegist = "SD10", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote =MLanguage.Switch("设备机型（单字整数）", "Device type (single-word integer)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("登录服务器标志","Login server flag"), ObjRegist = "SD11", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote = MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）", "Device login server success flag (single word, 1 success, 0 failure)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备运行时间","Device running time"), ObjRegist = "SD12", ObjRemark =MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote =MLanguage.Switch("设备运行时间（占4个字，整数，每个字分别代表日、时、分、秒）","Device running time (4 words, integer, each word represents day, hour, minute, second)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("设备系统时间","Device system time"), ObjRegist = "SD16", ObjRemark = MLanguage.Switch("6字，十进制整数", "Six word,Decimal integer"), ObjTipNote = MLanguage.Switch("设备系统时间（占6个字，整数，每个字分别代表年、月、日、时、分、秒）", "Device system time (6 words, integer, each word represents year, month, day, hour, minute, second)" ) },
                        new ObjectInfo(){ObjName =MLanguage.Switch("MQTT登陆成功标志", "MQTT server flag"), ObjRegist = "SD22", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote = MLanguage.Switch("设备登录服务器成功标志（单字，1成功，0失败）", "Device mqtt server success flag (single word, 1 success, 0 failure)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("MQTT启用标志","MQTT enable flag"), ObjRegist = "SD25", ObjRemark = MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote = MLanguage.Switch("MQTT功能是否启用标志（单字，1启用，0不启用）", "Whether the MQTT function is flag enabled (single word, 1 enabled, 0 not enabled)") },
                        new ObjectInfo(){ObjName =MLanguage.Switch("局域网连接标志","LAN connection flag"), ObjRegist = "SD40", ObjRemark =MLanguage.Switch("单字，十进制整数", "Word,Decimal integer"), ObjTipNote =MLanguage.Switch("局域网内是否有客户端连接Box的标志（单字，1已连接，0无连接）", "Whether there is a client Box connection flag in the LAN (single word, 1 connected, 0 disconnected)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口IP","WAN port IP"), ObjRegist = "SD50", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote = MLanguage.Switch("WAN口IP地址（占4个字，为十进制整数，每个字为其中一段）","WAN port IP address (4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口子网掩码","WAN port subnet mask"), ObjRegist = "SD54", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote  =MLanguage.Switch("WAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）", "WAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口网关","WAN port gateway"), ObjRegist = "SD58", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote = MLanguage.Switch("WAN口网关（占4个字，为十进制整数，每个字为其中一段）", "WAN port gateway(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("LAN口IP地址","LAN port IP address"), ObjRegist = "SD62", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"),ObjTipNote =MLanguage.Switch("LAN口IP地址（占4个字，为十进制整数，每个字为其中一段）", "LAN port IP address(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("LAN口子网掩码", "LAN port subnet mask"), ObjRegist = "SD66", ObjRemark = MLanguage.Switch("4字，十进制整数", "Four word,Decimal integer"), ObjTipNote =MLanguage.Switch("LAN口子网掩码（占4个字，为十进制整数，每个字为其中一段）","LAN port subnet mask(4 words, decimal integer, one segment for each word)") },
                        new ObjectInfo(){ObjName = MLanguage.Switch("WAN口Mac","WAN port mac"), ObjRegist = "SD70", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote = MLanguage.Switch("WAN口的mac地址（占3个字，为十六进制数）", "MAC address of WAN port (3 words, hexadecimal number)" ) },
                        new ObjectInfo(){ObjName = MLanguage.Switch("LAN口Mac","LAN port mac"), ObjRegist = "SD73", ObjRemark = MLanguage.Switch("3字，十六进制数", "Three word,Hexadecimal number"), ObjTipNote = MLanguage.Switch("LAN口的mac地址（占3个字，为十六进制数）","MAC address of LAN port (3 words, hexadecimal number)" )},
                    };
                }
            }

        }

        /// <summary>
        /// Holds the rows last built by RefushSysInfo; it is null until a refresh has matched both
        /// a version and a device type. The setter is public, so other code can also replace the
        /// collection. Because each refresh assigns a new ObservableCollection, CollectionChanged
        /// fires only for edits made to one list. A refresh swapping the list out raises nothing on
        /// the collection it replaces.
        /// </summary>
        public ObservableCollection<ObjectInfo> ObjectList { get; set; }


    }
}
