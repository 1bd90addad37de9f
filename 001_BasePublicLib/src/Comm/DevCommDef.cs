/*
 * Defines the codes the Modbus TCP client shares: controller memory areas, Modbus object kinds and
 * result error codes. Area values below 0x80 are bit areas and values from 0x80 up are word areas,
 * a split that request validation depends on. Error codes fall into bands for device exceptions,
 * local checks and connection failures.
 */
namespace BasePublicLib.Comm
{
    /// <summary>
    /// Bit areas sit in 0x01–0x12 and word areas start at D = 0x80; GeneralErrorCheck compares
    /// against D, so any new area must keep to that split.
    /// </summary>
    public enum XNetType    /*(插件标识符)*/
    {
        #region 位区
        X=0x01 ,
        Y=0x02 ,
        M=0x03 ,
        S=0x04 ,
        T=0x05 , 
        C=0x06 ,
        ET=0x07,
        HM=0x08 ,
        HS=0x09 ,
        HT=0x0A ,
        HC=0x0B ,
        HSC=0x0C ,
        SM=0x0D ,
        SEM=0x12 ,
        #endregion

        #region 字区
        D=0x80 ,
        TD=0x81 ,
        CD=0x82,
        SD=0x83 ,
        ETD=0x85,
        ID=0x86,
        QD=0x87 ,
        HD=0x88 ,
        HTD=0x89 ,
        HCD=0x8A ,
        HSCD=0x8B ,
        HSD=0x8C ,
        FD=0x8D ,
        SFD=0x8E,
        #endregion

        #region ABox 区
        /// <summary>
        /// PLC 的 M 线圈（自由监控读、写）
        /// </summary>
        YX = M,
        COM = M,
        /// <summary>
        /// PLC 的 D 数据寄存器
        /// </summary>
        DataRegs = D,
        CPU = D,
        DATA = D,
        /// <summary>
        /// PLC 的 SD 特殊寄存器
        /// </summary>
        StatusRegs = SD,
        /// <summary>
        /// ABox 自身寄存器（系统信息、设备标识、状态写入）
        /// </summary>
        UDP = 0x90,
        #endregion


    }

    /// <summary>
    /// Values are not ordered by kind (Reg is 0x04, InReg 0x03), so validation names each member
    /// instead of comparing ranges.
    /// </summary>
    public enum ModbusObjType
    {
        Coil = 0x00,
        InCoil=0x01,
        Reg=0x04,
        InReg=0x03
    }

    /// <summary>
    /// 0x01–0x0B match the standard Modbus exception codes a device returns. 0x64–0x69 come from
    /// local checks, 0xC8 and 0xC9 from the connection, and UnKnown (1000) from any caught
    /// exception.
    /// </summary>
    public enum ModbusErrorType
    {
        #region Modbus返回报错
        /// <summary>
        /// 成功
        /// </summary>
        Succed = 0x00,
        /// <summary>
        /// 不支持的功能代码
        /// </summary>
        ModbusError1 = 0x01,
        /// <summary>
        /// 非法的寄存器地址
        /// </summary>
        ModbusError2 = 0x02,
        /// <summary>
        /// 非法的数据值
        /// </summary>
        ModbusError3 = 0x03,
        /// <summary>
        /// 从站设备故障
        /// </summary>
        ModbusError4 = 0x04,
        /// <summary>
        /// 从站设备忙
        /// </summary>
        ModbusError5 = 0x05,
        /// <summary>
        /// 从站设备忙，拒绝接受的报文
        /// </summary>
        ModbusError6 = 0x06,
        /// <summary>
        /// 存储器奇偶校验错误
        /// </summary>
        ModbusError8 = 0x08,
        /// <summary>
        /// 网关路径不可用
        /// </summary>
        ModbusError10 = 0x0A,
        /// <summary>
        /// 网关目标设备响应失败
        /// </summary>
        ModbusError11 = 0x0B,
        #endregion

        #region 地址、数量等数据范围错误
        /// <summary>
        /// 类型错误
        /// </summary>
        TypeError = 0x64,
        /// <summary>
        /// 地址错误
        /// </summary>
        ObjAddreError = 0x65,
        /// <summary>
        /// 数量错误
        /// </summary>
        ObjNumError = 0x66,
        /// <summary>
        /// 报文序列号不一致
        /// </summary>
        ComIdError = 0x67,
        /// <summary>
        /// 报文格式错误或不完整
        /// </summary>
        FormatError = 0x68,
        /// <summary>
        /// 参数不能为空
        /// </summary>
        ParamIsNull = 0x69,
        #endregion

        #region 连接类错误
        /// <summary>
        /// 连接错误
        /// </summary>
        TcpConnectError = 0xC8,
        /// <summary>
        /// 连接未建立
        /// </summary>
        NotConnect = 0xC9,
        /// <summary>
        /// 未知错误
        /// </summary>
        UnKnown =0x3E8,
        #endregion
    }
}
