/*
 * Carries an object type text, a start address and a 100-element ushort buffer, each with a
 * default, so none of them starts as null.
 */
namespace BoxV2_02.Business.ConfigDoc.Config21
{
    public class TMOrder21
    {
        public TMOrder21()
        {

        }
        public string ObjType { get => _ObjType; set => _ObjType = value; }
        public int StartAddr { get => _StartAddr; set => _StartAddr = value; }
        public ushort[] ReadValue { get => _ReadValue; set => _ReadValue = value; }

        private string _ObjType = string.Empty;
        private int _StartAddr = 0;
        private ushort[] _ReadValue = new ushort[100];

    }
}
