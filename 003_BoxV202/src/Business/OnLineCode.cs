namespace BoxV2_02.Business
{
    public enum OnLineCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// XNET服务器未创建或未准备好数据
        /// </summary>
        XNetServerError = 1,
        /// <summary>
        /// Mqtt服务器未创建或未准备好数据
        /// </summary>
        MqttServerError = 2,
        /// <summary>
        /// 接收超时
        /// </summary>
        TimeOut = 3,
        /// <summary>
        /// 一次检测设备数超出1000
        /// </summary>
        TooMuchDevs = 4,
        /// <summary>
        /// 串号不一致
        /// </summary>
        SerialError = 5,
        OtherState = 6
    }
}
