using System;
using System.Net.Sockets;
using ABoxDevice;
using BasePublicLib.Comm;
using Xunit;

namespace BasePublicLib.Tests
{
    public class MTcpExtendTests : IDisposable
    {
        readonly ModbusDevice device;
        readonly MTcpExtend client = new MTcpExtend("127.0.0.1");

        public MTcpExtendTests()
        {
            // MTcpExtend always connects to port 502; wait a little if another test holds it.
            for (int i = 0; ; i++)
            {
                try { device = new ModbusDevice(502); break; }
                catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
            }
            Assert.True(client.Connect().IsSuccess);
        }

        public void Dispose()
        {
            client.Dispose();
            device.Dispose();
        }

        [Fact]
        public void ReadsAndWritesRegistersAndCoils()
        {
            device.WordArea((byte)XNetType.D)[100] = 0x1234;
            device.WordArea((byte)XNetType.D)[101] = 0xFFFE;
            ModbusResult<ushort[]> regs = client.ReadRegsUshort(XNetType.D, 100, 2);
            Assert.True(regs.IsSuccess, regs.Message);
            Assert.Equal(new ushort[] { 0x1234, 0xFFFE }, regs.Content);

            Assert.True(client.WriteRegsFloat(XNetType.D, 200, new float[] { 12.5f }).IsSuccess);
            ModbusResult<float[]> floats = client.ReadRegsFloat(XNetType.D, 200, 1);
            Assert.Equal(12.5f, floats.Content[0]);
            Assert.Equal(0x4148, device.WordArea((byte)XNetType.D)[201]);  // high word second

            Assert.True(client.WriteCoil(XNetType.M, 7, new[] { true, false, true }).IsSuccess);
            Assert.True(device.BitArea((byte)XNetType.M)[9]);
            ModbusResult<bool[]> coils = client.ReadCoil(XNetType.M, 7, 3);
            Assert.True(coils.IsSuccess, coils.Message);
            Assert.Equal(new[] { true, false, true }, coils.Content);
        }

        [Fact]
        public void ExceptionReplyAndLocalChecksGiveErrors()
        {
            ModbusResult<ushort[]> outside = client.ReadRegsUshort(XNetType.D, ModbusDevice.AreaSize - 1, 2);
            Assert.False(outside.IsSuccess);
            Assert.Equal(ModbusErrorType.ModbusError2, outside.ErrorCode);
            Assert.Equal("非法数据地址", outside.Message);

            Assert.Equal(ModbusErrorType.TypeError, client.ReadRegsUshort(XNetType.M, 0, 1).ErrorCode);
            Assert.Equal(ModbusErrorType.ObjNumError, client.ReadRegsUshort(XNetType.D, 0, 121).ErrorCode);

            // The link still works after the exception reply.
            Assert.True(client.ReadRegsUshort(XNetType.D, 0, 1).IsSuccess);
        }
    }
}
