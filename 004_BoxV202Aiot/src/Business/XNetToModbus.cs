/*
 * Translates a PLC address of a given XNetType into a Modbus address by adding the base of that
 * type's block. Register types go through XNetRegConvert and bit types through XNetBitConvert.
 * Each passes its block's first and last Modbus address to CalculateModbus, which rejects requests
 * that run past the block. 0xFFFF is the failure result for an unknown type or an out-of-range
 * request. No block reaches that value, since the highest block end is 0xFC2F, so callers can test
 * for it unambiguously.
 */
using BasePublicLib.Comm;

namespace BoxV2_02_Aiot.Business
{
    /// <summary>
    /// XNet地址与Modbus地址转换
    /// </summary>
    class XNetToModbus
    {
        /// <summary>
        /// XNet寄存器地址转换为Modbus地址
        /// </summary>
        public static ushort XNetRegConvert(XNetType mobjtype, int startaddr, ushort length)
        {
            // Each branch pairs a type with a fixed block; ID, for example, spans 0x5000–0x5933.
            // ID with startaddr 10 and length 2 checks 0x5000 + 11 = 0x500B, which lies within the
            // block, so 0x500A is returned.
            if (mobjtype == XNetType.D)
            {
                return CalculateModbus(startaddr, length, 0x0000, 0x4FFF);
            }
            else if (mobjtype == XNetType.ID)
            {
                return CalculateModbus(startaddr, length, 0x5000, 0x5933);
            }
            else if (mobjtype == XNetType.QD)
            {
                return CalculateModbus(startaddr, length, 0x6000, 0x6933);
            }
            else if (mobjtype == XNetType.SD)
            {
                return CalculateModbus(startaddr, length, 0x7000, 0x7FFF);
            }
            else if (mobjtype == XNetType.TD)
            {
                return CalculateModbus(startaddr, length, 0x8000, 0x8FFF);
            }
            else if (mobjtype == XNetType.CD)
            {
                return CalculateModbus(startaddr, length, 0x9000, 0x9FFF);
            }
            else if (mobjtype == XNetType.ETD)
            {
                return CalculateModbus(startaddr, length, 0xA000, 0xA027);
            }
            else if (mobjtype == XNetType.HD)
            {
                return CalculateModbus(startaddr, length, 0xA080, 0xB87F);
            }
            else if (mobjtype == XNetType.HSD)
            {
                return CalculateModbus(startaddr, length, 0xB880, 0xBC7F);
            }
            else if (mobjtype == XNetType.HTD)
            {
                return CalculateModbus(startaddr, length, 0xBC80, 0xC07F);
            }
            else if (mobjtype == XNetType.HCD)
            {
                return CalculateModbus(startaddr, length, 0xC080, 0xC47F);
            }
            else if (mobjtype == XNetType.HSCD)
            {
                return CalculateModbus(startaddr, length, 0xC480, 0xC4A7);
            }
            else if (mobjtype == XNetType.FD)
            {
                return CalculateModbus(startaddr, length, 0xC4C0, 0xE4BF);
            }
            else if (mobjtype == XNetType.SFD)
            {
                return CalculateModbus(startaddr, length, 0xE4C0, 0xFC2F);
            }
            else
                return 0xFFFF;
        }



        /// <summary>
        /// XNet位地址转换为Modbus地址
        /// </summary>
        public static ushort XNetBitConvert(XNetType mobjtype, int startaddr, ushort length)
        {
            // The bit table is separate from the register table, and the two overlap numerically:
            // M 10 and D 10 both map to 10.
            if (mobjtype == XNetType.M)
            {
                return CalculateModbus(startaddr, length, 0x0000, 0x4FFF);
            }
            else if (mobjtype == XNetType.X)
            {
                return CalculateModbus(startaddr, length, 0x5000, 0x590F);
            }
            else if (mobjtype == XNetType.Y)
            {
                return CalculateModbus(startaddr, length, 0x6000, 0x690F);
            }
            else if (mobjtype == XNetType.S)
            {
                return CalculateModbus(startaddr, length, 0x7000, 0x8F3F);
            }
            else if (mobjtype == XNetType.SM)
            {
                return CalculateModbus(startaddr, length, 0x9000, 0x9FFF);
            }
            else if (mobjtype == XNetType.T)
            {
                return CalculateModbus(startaddr, length, 0xA000, 0xAFFF);
            }
            else if (mobjtype == XNetType.C)
            {
                return CalculateModbus(startaddr, length, 0xB000, 0xBFFF);
            }
            else if (mobjtype == XNetType.ET)
            {
                return CalculateModbus(startaddr, length, 0xC000, 0xC027);
            }
            else if (mobjtype == XNetType.SEM)
            {
                return CalculateModbus(startaddr, length, 0xC080, 0xC0FF);
            }
            else if (mobjtype == XNetType.HM)
            {
                return CalculateModbus(startaddr, length, 0xC100, 0xD8FF);
            }
            else if (mobjtype == XNetType.HS)
            {
                return CalculateModbus(startaddr, length, 0xD900, 0xDCEF);
            }
            else if (mobjtype == XNetType.HT)
            {
                return CalculateModbus(startaddr, length, 0xE100, 0xE4FF);
            }
            else if (mobjtype == XNetType.HC)
            {
                return CalculateModbus(startaddr, length, 0xE500, 0xE8FF);
            }
            else if (mobjtype == XNetType.HSC)
            {
                return CalculateModbus(startaddr, length, 0xE900, 0xE927);
            }
            else
                return 0xFFFF;
        }

        /// <summary>
        /// 结束地址可能溢出检测
        /// </summary>
        private static ushort CalculateModbus(int startaddr, ushort length, int rangestart, int rangeend)
        {
            // The check takes the last mapped address and passes while it is at most rangeend.
            // Only the mapped start is returned, never the end. D with startaddr 0x4FFF and
            // length 1 ends at 0x4FFF and returns 0x4FFF. D with startaddr 0x4FF0 and length 32
            // ends at 0x500F and returns 0xFFFF.
            int overflow = rangestart + startaddr + length - 1;
            if (overflow <= rangeend)
                return (ushort)(startaddr + rangestart);
            else
                return 0xFFFF;
        }

    }
}
