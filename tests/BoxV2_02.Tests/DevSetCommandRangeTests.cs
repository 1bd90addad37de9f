using System;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The command pages place a command in the box's M or D area and refuse overlaps by the
    /// command's inclusive ABox address range.
    /// </summary>
    public class DevSetCommandRangeTests
    {
        [Fact]
        public void RangeCoversTwoAddressesPerDoubleWordAndRefusesUnknownFormats()
        {
            var cmd = new MTopic { ABoxObj = "D", DataFormat = "DWord", Num = "3", ABoxOffset = "100" };
            var next = new MTopic { ABoxObj = "D", DataFormat = "Word", Num = "1", ABoxOffset = (cmd.ABoxEndAdder + 1).ToString() };

            Assert.Equal(100, cmd.ABoxStartAdder);
            Assert.Equal(105, cmd.ABoxEndAdder);
            Assert.Equal(106, next.ABoxStartAdder);
            Assert.Equal(106, next.ABoxEndAdder);

            var unknown = new MTopic { ABoxObj = "D", DataFormat = "Real", Num = "1", ABoxOffset = "100" };
            Assert.ThrowsAny<Exception>(() => unknown.ABoxEndAdder);
            var badOffset = new MTopic { ABoxObj = "M", DataFormat = "Bit", Num = "1", ABoxOffset = "M100" };
            Assert.ThrowsAny<Exception>(() => badOffset.ABoxStartAdder);
        }
    }
}
