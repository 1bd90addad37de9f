namespace SolvoTec.Business.VirtualTrans
{
    /// <summary>
    /// 接收端显示回调
    /// </summary>
    /// <param name="printinfo"></param>
    public delegate void RecivePrintHandle(string printinfo);
    /// <summary>
    /// DelegateHandle在串口程序发现数据的时候调用
    /// </summary>
    /// <param name="date">串口接收的数据</param>
    internal delegate void ReciveHandle(byte[] date);
}
