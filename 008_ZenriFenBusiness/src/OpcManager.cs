/*
 * Hosts a local OPC server through OPCServerAPI and mirrors device values into it. StartTask must
 * run first: it activates, registers and initializes the server, hooks client writes, creates two
 * info tags, and starts a thread that publishes uptime every half second and logs client connects
 * and disconnects. InitNewOpcTag creates a server tag for each OpcTag and stores the handle.
 * RefreshOpcTagValue later converts incoming values to the tag's declared type and pushes them.
 * Client writes arrive in MyWriteCallback, which forwards them through MqttComTask.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace ZenriFen.Business
{
    public class OpcManager
    {
        private static OpcManager _init;
        /// <summary>
        /// Lazily creates the shared instance on first read. The setter lets callers replace it.
        /// </summary>
        public static OpcManager Init
        {
            get
            {
                if(_init == null)
                {
                    _init = new OpcManager();
                }
                return _init;
            }
            set 
            {
                _init = value;
            }
        }

        /// <summary>
        /// Unregisters using the same identifier and name that StartTask passed to UpdateRegistry.
        /// Failure is logged, not thrown.
        /// </summary>
        public void LogoutOpcServer()
        {
            try
            {
                // A false result is turned into an exception so that both failure paths end in the
                // same log message.
                bool check = OPCServerAPI.UnregisterServer(OpcHostInfo, "ZenriFen");
                if (!check)
                    throw new Exception("");
            }
            catch (Exception e)
            {
                LogRunInfo.CreateNotifyMsg(new MsgLog("OPC服务注销失败 ：" + e.Message));
            }
        }

        /// <summary>
        /// Shared by UpdateRegistry, InitWTOPCsvr and UnregisterServer, so all three refer to the
        /// same server entry.
        /// </summary>
        private string OpcHostInfo = "3b12207c-e31c-4042-8d9b-f01a2718c82d";
        /// <summary>
        /// Whole seconds since StartTime. The value 0 is what the RunTime tag is created with.
        /// </summary>
        private long RunTimeSecond = 0;
        /// <summary>
        /// Handle of the RunTime tag, which the background thread updates.
        /// </summary>
        private uint RunTimeOpcId;

        /// <summary>
        /// Connection count seen on the previous tick. The next tick compares against it to detect
        /// changes.
        /// </summary>
        public int ClientCount = 0;
        private DateTime StartTime;

        public void StartTask()
        {
            // Only a return of 1 counts as success. Any other value aborts StartTask before
            // registration.
            int check = OPCServerAPI.Deactivate30MinTimer("YOUR_OPC_LICENSE_KEY");
            if (check != 1)
                throw new Exception("OPC服务器激活失败！");

            string description = "ZenriFen 1.0.0.0";
            string file = "C:\\Program Files (x86)\\Process IT OPC Simulation Server\\OpcSimSvr.exe";
            bool success = OPCServerAPI.UpdateRegistry(OpcHostInfo, "ZenriFen", description, file);
            if (!success)
                throw new Exception("OPC服务器注册失败！");

            // Set before InitWTOPCsvr, which then initializes the server.
            OPCServerAPI.SetThreadingModel(2);
            bool init = OPCServerAPI.InitWTOPCsvr(OpcHostInfo, 200);
            if (!init)
                throw new Exception("OPC服务器初始化失败！");

            // Uptime counts from here, after initialization, not from process start.
            StartTime = DateTime.Now;
            // Holding the delegate in a field keeps it referenced for the object's lifetime. If
            // the API hands it to unmanaged code, a delegate held only in a local could be
            // collected.
            WriteCallback = new OPCServerAPI.WriteNotificationDelegate(MyWriteCallback);
            bool brc = OPCServerAPI.EnableWriteNotification(WriteCallback, true);
            if (!brc)
                throw new Exception("OPC服务器注册写数据接口失败！");

            // The returned handle is not kept, so RunFlag is never updated after creation.
            OPCServerAPI.CreateTag("OpcServer.Info.RunFlag", true, (ushort)OpcQos.Good, false);

            RunTimeOpcId = OPCServerAPI.CreateTag("OpcServer.Info.RunTime", RunTimeSecond, (ushort)OpcQos.Good, false);
            // CreateTag reports failure as uint.MaxValue, here and in InitNewOpcTag.
            if (RunTimeOpcId == uint.MaxValue)
                throw new Exception("创建Opc服务标签失败！");

            Thread t = new Thread(new ThreadStart(BackgroundTimeTask));
            // A background thread does not keep the process alive when the foreground threads
            // exit.
            t.IsBackground = true;
            t.Start();
        }

        private void BackgroundTimeTask()
        {
            while (true)
            {
                Thread.Sleep(500);
                // Exceptions are swallowed so that a failed update does not end the loop.
                try
                {
                    // Convert.ToInt64 rounds to the nearest whole number, ties to even. For
                    // example, 90.6 s elapsed publishes 91.
                    RunTimeSecond = Convert.ToInt64((DateTime.Now - StartTime).TotalSeconds);
                    OPCServerAPI.UpdateTag(RunTimeOpcId, RunTimeSecond, (ushort)OpcQos.Good);

                    // Only the direction of change is logged. Two joins in one tick give a single
                    // message, and a join plus a leave in the same tick gives none. These messages
                    // are not saved to history.
                    int count = OPCServerAPI.NumbrClientConnections();
                    if (count > ClientCount)
                        LogRunInfo.CreateNotifyMsg(new MsgLog("Opc客户端上线！"), false);
                    else if (count < ClientCount)
                        LogRunInfo.CreateNotifyMsg(new MsgLog("Opc客户端下线！"), false);
                    ClientCount = count;
                }
                catch (Exception)
                {
                }
            }
        }

        private OPCServerAPI.WriteNotificationDelegate WriteCallback;

        /// <summary>
        /// hItem is used directly as the key into GlobalBase.OpcTagList, so that collection must be
        /// addressable by the handles CreateTag returned. On success, ResultCode is left unchanged.
        /// Value is passed by ref, so MqttWriteValue may alter it.
        /// </summary>
        private void MyWriteCallback(uint hItem, ref object Value, ref uint ResultCode)
        {
            try
            {
                OpcTag tag = GlobalBase.OpcTagList[hItem];

                bool check = MqttComTask.Init.MqttWriteValue(tag, ref Value);
                if (check == false)
                {
                    // The failure code goes back to the client without a log entry, unlike the
                    // exception path below.
                    ResultCode = 0x80004005;
                    return;
                }
            }
            catch (Exception e)
            {
                ResultCode = 0x80004005;
                LogRunInfo.CreateNotifyMsg(new MsgLog("Opc客户端写入标签失败：" + e.Message));
            }
        }

        /// <summary>
        /// A null DataType returns silently, and an unknown type throws. Convert exceptions
        /// propagate, e.g. 300 for INT8U throws OverflowException, while "12" for INT16U converts
        /// to 12. TagValue is updated before the success check, so it changes even when UpdateTag
        /// fails.
        /// </summary>
        public void RefreshOpcTagValue(OpcTag tag, object value, OpcQos quality)
        {
            if (tag.DataType == null)
                return;
            bool check = false;
            switch (tag.DataType)
            {
                case "Bool":
                    bool bool_data = Convert.ToBoolean(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, bool_data, (ushort)quality);
                    tag.TagValue = bool_data;
                    break;

                case "INT8U":
                    byte int8u_data = Convert.ToByte(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int8u_data, (ushort)quality);
                    tag.TagValue = int8u_data;
                    break;

                case "INT8S":
                    sbyte int8s_data = Convert.ToSByte(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int8s_data, (ushort)quality);
                    tag.TagValue = int8s_data;
                    break;

                case "INT16U":
                    UInt16 int16u_data = Convert.ToUInt16(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int16u_data, (ushort)quality);
                    tag.TagValue = int16u_data;
                    break;

                case "INT16S":
                    Int16 int16s_data = Convert.ToInt16(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int16s_data, (ushort)quality);
                    tag.TagValue = int16s_data;
                    break;

                case "INT32U":
                    UInt32 int32u_data = Convert.ToUInt32(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int32u_data, (ushort)quality);
                    tag.TagValue = int32u_data;
                    break;

                case "INT32S":
                    Int32 int32s_data = Convert.ToInt32(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int32s_data, (ushort)quality);
                    tag.TagValue = int32s_data;
                    break;

                case "INT64S":
                    Int64 int64s_data = Convert.ToInt64(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, int64s_data, (ushort)quality);
                    tag.TagValue = int64s_data;
                    break;

                case "Float":
                    float float_data = Convert.ToSingle(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, float_data, (ushort)quality);
                    tag.TagValue = float_data;
                    break;

                case "Double":
                    double double_data = Convert.ToDouble(value);
                    check = OPCServerAPI.UpdateTag(tag.TagId, double_data, (ushort)quality);
                    tag.TagValue = double_data;
                    break;

                default:
                    throw new Exception("指令数据类型错误！");
            }
            if (!check)
                throw new Exception("刷新Opc标签值失败");
        }

        /// <summary>
        /// Returns a boxed zero of the exact CLR type, so CreateTag receives the intended value
        /// type. For example, "INT16U" gives (ushort)0 rather than int 0. The type names match
        /// RefreshOpcTagValue, so a new type must be added to both switches.
        /// </summary>
        private object GetInitValue(string type)
        {
            switch (type)
            {
                case "Bool":
                    bool bool_data = false;
                    return bool_data;

                case "INT8U":
                    byte int8u_data = 0;
                    return int8u_data;

                case "INT8S":
                    sbyte int8s_data = 0;
                    return int8s_data;

                case "INT16U":
                    UInt16 int16u_data = 0;
                    return int16u_data;

                case "INT16S":
                    Int16 int16s_data = 0;
                    return int16s_data;

                case "INT32U":
                    UInt32 int32u_data = 0;
                    return int32u_data;

                case "INT32S":
                    Int32 int32s_data = 0;
                    return int32s_data;

                case "INT64S":
                    Int64 int64s_data = 0;
                    return int64s_data;

                case "Float":
                    float float_data = 0;
                    return float_data;

                case "Double":
                    double double_data = 0;
                    return double_data;

                default:
                    throw new Exception("指令数据类型错误！");
            }
        }

        /// <summary>
        /// A tag with no value gets its type's zero and Bad quality, with the last argument true. A
        /// tag with a value is created with Good quality and false. Either way, TagId is assigned
        /// only after creation succeeds.
        /// </summary>
        public void InitNewOpcTag(OpcTag tag)
        {
            uint tagId = 0;
            if(tag.TagValue == null)
            {
                tag.TagValue = GetInitValue(tag.DataType);
                tagId = OPCServerAPI.CreateTag(tag.TagPath, tag.TagValue, (ushort)OpcQos.Bad, true);
            }
            else
            {
                tagId = OPCServerAPI.CreateTag(tag.TagPath, tag.TagValue, (ushort)OpcQos.Good, false);
            }

            if (tagId == uint.MaxValue)
                throw new Exception("初始化Opc标签对象失败！");

            tag.TagId = tagId;
        }

    }
}
