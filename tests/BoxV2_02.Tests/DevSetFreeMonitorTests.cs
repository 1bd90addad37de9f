using System.Linq;
using BoxV2_02.Business.ConfigDoc;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The free-monitor page groups its objects into read blocks of 100 addresses, reads each block
    /// and spreads the block values back onto the objects. (Saving and loading the list report
    /// errors through the MsgHint window, so those methods cannot be loaded without WPF.)
    /// </summary>
    public class DevSetFreeMonitorTests
    {
        private static FMObject Obj(string area, int addr, int len, string type)
        {
            return new FMObject { ObjName = area, ObjNameType = area, ObjOffAddr = addr, ObjLength = len, ObjType = type, ShowScale = "无符号" };
        }

        [Fact]
        public void ObjectAcrossABlockBoundaryTakesItsWordsFromBothBlocks()
        {
            var page = new FreeMonitDoc();
            page.FMObjList.Add(Obj("D", 198, 4, "四字"));
            page.FMObjList.Add(Obj("D", 150, 1, "单字"));

            page.RefrushMonitOrder();
            Assert.Equal(new[] { "D100", "D200" }, page.FMOrderList.Select(b => b.ObjType + b.StartAddr));

            page.FMOrderList[0].ReadValue[50] = 7;
            page.FMOrderList[0].ReadValue[98] = 1;
            page.FMOrderList[0].ReadValue[99] = 2;
            page.FMOrderList[1].ReadValue[0] = 3;
            page.FMOrderList[1].ReadValue[1] = 4;
            page.RefrushMonitObjValue();

            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, page.FMObjList[0].ObjValueChar);
            Assert.Equal(0x0004000300020001UL, page.FMObjList[0].ObjValue);
            Assert.Equal("7", page.FMObjList[1].MonitValue);
        }

        [Fact]
        public void BlocksOfAnotherAreaFeedNoValues()
        {
            var page = new FreeMonitDoc();
            page.FMObjList.Add(Obj("M", 5, 1, "位"));
            page.FMObjList.Add(Obj("D", 5, 1, "单字"));

            page.RefrushMonitOrder();
            Assert.Equal(new[] { "M0", "D0" }, page.FMOrderList.Select(b => b.ObjType + b.StartAddr));

            page.FMOrderList[1].ReadValue[5] = 9;
            page.RefrushMonitObjValue();

            Assert.Equal("OFF", page.FMObjList[0].MonitValue);
            Assert.Equal("9", page.FMObjList[1].MonitValue);
        }
    }
}
