/*
 * Describes one cloud property topic by identifier, name, data type and access mode, and validates
 * the type and the mode as they are set.
 */
using System;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class AliTopic
    {
        private string _identifier;

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        private string _objtype;
        public string ObjType
        {
            get { return _objtype; }
            set
            {
                // Matching ignores case and stores the lowercase form, so "Float" becomes "float".
                // Any other text throws, and a null value throws from ToLower.
                switch (value.ToLower())
                {
                    case "int":
                        _objtype = "int";
                        break;
                    case "float":
                        _objtype = "float";
                        break;
                    case "double":
                        _objtype = "double";
                        break;
                    case "bool":
                        _objtype = "bool";
                        break;
                    default:
                        throw new Exception("数据类型不符合规范");
                }
            }
        }

        private string _objname;

        /// <summary>
        /// name
        /// </summary>
        public string ObjName
        {
            get { return _objname; }
            set { _objname = value; }
        }

        private string _accessmode;//"accessMode":"请求访问方式，r=只读  rw=可读可写"
        public string AccessMode
        {
            get { return _accessmode; }
            set
            {
                // Accepts only the exact lowercase strings r and rw. Anything else, including "R",
                // throws before the field changes.
                if (value != "r" && value != "rw") throw new Exception("数据类型不符合规范");
                _accessmode = value;
            }
        }
    }
}
