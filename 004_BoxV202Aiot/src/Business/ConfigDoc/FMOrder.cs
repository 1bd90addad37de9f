/*
 * Plain holder for a read request: a variable type name, a start address, and a buffer for the
 * returned register words that starts as 100 zeroed words and can be replaced.
 */
using BasePublicLib;
using Newtonsoft.Json;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    class FMOrder
    {
        private string _ObjType = string.Empty;
        private int _StartAddr = 0;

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
