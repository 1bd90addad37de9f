/*
 * Holds the five log file names used as tab headers and the matching paths on the box. GetLogInfo
 * pairs name N with path N, so each pair must stay in step.
 */
namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// 文件地址信息
    /// </summary>
    public static class FileInfo
    {
        /// <summary>
        /// 文件名
        /// </summary>
        static string AboxLogName1 = "BasicFun.log";
        static string AboxLogName2 = "Commun.log";
        static string AboxLogName3 = "DataPro.log";
        static string AboxLogName4 = "monter.log";
        static string AboxLogName5 = "Parameter.log";

        /// <summary>
        /// Read-only views over the private fields. The names must stay distinct, because the page
        /// finds a tab's file by comparing its header with them.
        /// </summary>
        public static string ABoxLogName1 { get => AboxLogName1; }
        public static string ABoxLogName2 { get => AboxLogName2; }
        public static string ABoxLogName3 { get => AboxLogName3; }
        public static string ABoxLogName4 { get => AboxLogName4; }
        public static string ABoxLogName5 { get => AboxLogName5; }

        /// <summary>
        /// 日志文件路径
        /// </summary>
        static string AboxLogPath1 = "peltaro/aboxlog/BasicFun.log";
        static string AboxLogPath2 = "peltaro/aboxlog/Commun.log";
        static string AboxLogPath3 = "peltaro/aboxlog/DataPro.log";
        static string AboxLogPath4 = "peltaro/aboxlog/monter.log";
        static string AboxLogPath5 = "peltaro/aboxlog/Parameter.log";

        /// <summary>
        /// Relative paths handed to FileTransfer.ReadFile; each ends in the file name with the same
        /// number.
        /// </summary>
        public static string ABoxLogPath1 { get => AboxLogPath1; }
        public static string ABoxLogPath2 { get => AboxLogPath2; }
        public static string ABoxLogPath3 { get => AboxLogPath3; }
        public static string ABoxLogPath4 { get => AboxLogPath4; }
        public static string ABoxLogPath5 { get => AboxLogPath5; }



    }

}
