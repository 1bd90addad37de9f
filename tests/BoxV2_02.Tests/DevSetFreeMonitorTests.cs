using System;
using System.IO;
using System.Linq;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The free-monitor page saves its object list per device, loads it back, groups it into read
    /// blocks of 100 addresses and spreads the block values back onto the objects.
    /// </summary>
    [Collection("DevSet shared documents")]
    public class DevSetFreeMonitorTests : IDisposable
    {
        private readonly string _device = "FMTEST" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private string FilePath => GlbObj.Init.ApplicationPath + @"\PELTARO\FreeMonitor\" + _device + ".freemonit";

        public void Dispose()
        {
            try { File.Delete(FilePath); } catch { }
        }

        [Fact]
        public void SavedListLoadsBackAndReadsAcrossABlockBoundary()
        {
            var page = new FreeMonitDoc();
            page.DocLoadAboxObj(_device);
            page.FMObjList.Add(new FMObject { ObjName = "D", ObjNameType = "D", ObjOffAddr = 198, ObjLength = 4, ObjType = "四字", ShowScale = "无符号", ObjRemark = "tail" });
            page.FMObjList.Add(new FMObject { ObjName = "M", ObjNameType = "M", ObjOffAddr = 5, ObjLength = 1, ObjType = "位", ShowScale = "10进制" });
            page.AboxObjSaveDoc(_device);

            var back = new FreeMonitDoc();
            back.DocLoadAboxObj(_device);

            Assert.True(back.IsRead);
            Assert.Equal(new[] { "D:198:4:tail", "M:5:1:" }, back.FMObjList.Select(o => o.ObjNameType + ":" + o.ObjOffAddr + ":" + o.ObjLength + ":" + o.ObjRemark));

            back.RefrushMonitOrder();
            Assert.Equal(new[] { "D100", "D200", "M0" }, back.FMOrderList.Select(b => b.ObjType + b.StartAddr));
            back.FMOrderList[0].ReadValue[98] = 1;
            back.FMOrderList[0].ReadValue[99] = 2;
            back.FMOrderList[1].ReadValue[0] = 3;
            back.FMOrderList[1].ReadValue[1] = 4;
            back.FMOrderList[2].ReadValue[5] = 1;
            back.RefrushMonitObjValue();

            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, back.FMObjList[0].ObjValueChar);
            Assert.Equal("ON", back.FMObjList[1].MonitValue);
        }

        [Fact]
        public void MissingFileLeavesTheShownListInPlace()
        {
            var page = new FreeMonitDoc();
            page.DocLoadAboxObj(_device);
            page.FMObjList.Add(new FMObject { ObjName = "D", ObjNameType = "D", ObjOffAddr = 1, ObjLength = 1, ObjType = "单字", ShowScale = "10进制" });

            page.DocLoadAboxObj(_device);

            Assert.Single(page.FMObjList);
            Assert.False(File.Exists(FilePath));
        }
    }
}
