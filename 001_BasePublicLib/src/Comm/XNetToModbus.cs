/*
 * Maps an XNET memory area and offset onto a flat Modbus address: the result is the start of the
 * area's fixed block plus the offset. Register areas are handled in XNetRegConvert and bit areas
 * in XNetBitConvert, and CalculateModbus does the sum and the range check for every area.
 * ushort.MaxValue is the failure value both for an overrun and for an area type with no block, so
 * callers must test for it before using the result.
 */
namespace BasePublicLib.Comm
{
    internal class XNetToModbus
    {
        /// <summary>
        /// Returns rangestart + startaddr when rangestart + startaddr + length - 1 is at most rangeend,
        /// and ushort.MaxValue otherwise. Example for D (block 0 to 20479): offset 20470 with
        /// length 10 ends at 20479, so it returns 20470; offset 20471 ends at 20480 and fails.
        /// Every range end below is at most 64559, so MaxValue never collides with a mapped
        /// address.
        /// </summary>
        private static ushort CalculateModbus(int startaddr,ushort length,int rangestart,int rangeend)
        {
            int rangeaddr = rangestart + startaddr + length - 1;
            if (rangeaddr <= rangeend)
            {
                return (ushort)(startaddr + rangestart);
            }
            else
            {
                return ushort.MaxValue;
            }
        }
        /// <summary>
        /// Register areas: each type is offset into its own block, so HD offset 5 becomes 41088 + 5
        /// = 41093. Any type not listed here, including bit area types, falls through to
        /// ushort.MaxValue.
        /// </summary>
        public static ushort XNetRegConvert(XNetType mobjtype ,int startaddr, ushort length)
        {
            if(mobjtype == XNetType.D)
            {
                return CalculateModbus(startaddr, length, 0, 20479);
            }
            else if (mobjtype == XNetType.ID)
            {
                return CalculateModbus(startaddr, length,20480, 22835);
            }
            else if(mobjtype == XNetType.QD)
            {
                return CalculateModbus(startaddr, length, 24576, 26931);
            }
            else if(mobjtype == XNetType.SD)
            {
                return CalculateModbus(startaddr, length, 28672, 32767);
            }
            else if (mobjtype == XNetType.TD)
            {
                return CalculateModbus(startaddr, length, 32768, 36863);
            }
            else if (mobjtype == XNetType.CD)
            {
                return CalculateModbus(startaddr, length, 36864, 40959);
            }
            else if (mobjtype == XNetType.ETD)
            {
                return CalculateModbus(startaddr, length, 40960, 40999);
            }
            else if (mobjtype == XNetType.HD)
            {
                return CalculateModbus(startaddr, length, 41088, 47231);
            }
            else if (mobjtype == XNetType.HSD)
            {
                return CalculateModbus(startaddr, length, 47232, 48255);
            }
            else if (mobjtype == XNetType.HTD)
            {
                return CalculateModbus(startaddr, length, 48256, 49279);
            }
            else if(mobjtype == XNetType.HCD)
            {
                return CalculateModbus(startaddr, length, 49280, 50303);
            }
            else if (mobjtype == XNetType.HSCD)
            {
                return CalculateModbus(startaddr, length, 50304, 50343);
            }
            else if(mobjtype == XNetType.FD)
            {
                return CalculateModbus(startaddr, length, 50368, 58559);
            }
            else if(mobjtype == XNetType.SFD)
            {
                return CalculateModbus(startaddr, length, 58560, 64559);
            }
            return ushort.MaxValue;
        }
        /// <summary>
        /// Bit areas are numbered separately from register areas: M and D both start at 0, so the
        /// same offset gives the same number in both methods. The result only identifies a location
        /// together with coil-versus-register access. Unlisted types return ushort.MaxValue.
        /// </summary>
        public static ushort XNetBitConvert(XNetType mobjtype, int startaddr, ushort length)
        {
            if (mobjtype == XNetType.M)
            {
                return CalculateModbus(startaddr, length, 0, 20479);
            }
            else if (mobjtype == XNetType.X)
            {
                return CalculateModbus(startaddr, length, 20480, 22799);
            }
            else if (mobjtype == XNetType.Y)
            {
                return CalculateModbus(startaddr, length, 24576, 26895);
            }
            else if (mobjtype == XNetType.S)
            {
                return CalculateModbus(startaddr, length, 28672, 36671);
            }
            else if (mobjtype == XNetType.SM)
            {
                return CalculateModbus(startaddr, length, 36864, 40959);
            }
            else if (mobjtype == XNetType.T)
            {
                return CalculateModbus(startaddr, length, 40960, 45055);
            }
            else if (mobjtype == XNetType.C)
            {
                return CalculateModbus(startaddr, length, 45056, 49151);
            }
            else if (mobjtype == XNetType.ET)
            {
                return CalculateModbus(startaddr, length, 49152, 49191);
            }
            else if (mobjtype == XNetType.SEM)
            {
                return CalculateModbus(startaddr, length, 49280, 49407);
            }
            else if (mobjtype == XNetType.HM)
            {
                return CalculateModbus(startaddr, length, 49408, 55551);
            }
            else if (mobjtype == XNetType.HS)
            {
                return CalculateModbus(startaddr, length, 55552, 56559);
            }
            else if (mobjtype == XNetType.HT)
            {
                return CalculateModbus(startaddr, length, 57600, 58623);
            }
            else if (mobjtype == XNetType.HC)
            {
                return CalculateModbus(startaddr, length, 58624, 59647);
            }
            else if (mobjtype == XNetType.HSC)
            {
                return CalculateModbus(startaddr, length, 59648, 59687);
            }

            return ushort.MaxValue;
        }
    }
}
