/*
 * Holds one read request: a register type, a start address and a buffer for the words read back.
 */
namespace SolvoTec.Business.ConfigDoc.DevConfig
{
    class TMOrder
    {
        private string _ObjType = string.Empty;
        private int _StartAddr = 0;
        /// <summary>
        /// Starts as 100 zeroed words; the setter can replace it with an array of any length.
        /// </summary>
        private ushort[] _ReadValue = new ushort[100];

        public string ObjType
        {
            get { return _ObjType; }
            set { _ObjType = value; }
        }

        public int StartAddr
        {
            get { return _StartAddr; }
            set { _StartAddr = value; }
        }
        public ushort[] ReadValue
        {
            get { return _ReadValue; }
            set { _ReadValue = value; }
        }

    }
}
