/*
 * Holds one scanned wireless network and sorts networks strongest first; setting Signal also
 * recomputes the four strength flags.
 */
using System;

namespace BoxV2_02_Aiot.UI.MsgWin
{
	public class WiFiScan : IComparable<WiFiScan>
	{
		private int _signal;

		public int CompareTo(WiFiScan other)
		{
			if (other == null)
			{
				return 1;
			}
			// The operands are swapped so sorting puts higher signals first, e.g. -40 before -70.
			return other.Signal.CompareTo(Signal);
		}

		public string ESSID { get; set; }

		public bool IsSignal4 { get; set; }

		public bool IsSignal3 { get; set; }

		public bool IsSignal2 { get; set; }

		public bool IsSignal1 { get; set; }

		public string Address { get; set; }

		public int Channel { get; set; }

		public int Signal
		{
			get
			{
				return _signal;
			}
			set
			{
				IsSignal1 = false;
				IsSignal2 = false;
				IsSignal3 = false;
				IsSignal4 = false;
				// At most one flag ends up true: -50 sets IsSignal3, and values at or below -200
				// leave all four false.
				if (value > -45)
				{
					IsSignal4 = true;
				}
				else if (value > -60)
				{
					IsSignal3 = true;
				}
				else if (value > -70)
				{
					IsSignal2 = true;
				}
				else if (value > -200)
				{
					IsSignal1 = true;
				}
				_signal = value;
			}
		}

		public string Encryption { get; set; }
	}
}
