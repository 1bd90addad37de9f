/*
 * Keeps the settings of two serial ports, Serial0 and Serial1: baud rate, data bit, check bit and
 * stop bit, all as unchecked strings. LoadJsonInfo copies the eight values from the section's
 * Serial0 and Serial1 objects, and SaveConfigInfo swaps in a section rebuilt by CreatConfigJson
 * with the same layout.
 */
using Newtonsoft.Json.Linq;

namespace SolvoTec.Business.ConfigDoc
{
    public class SerialTrans
    {
        /// <summary>
        /// None of the eight setters validates anything, so whatever text the document or the user
        /// supplies is saved back unchanged.
        /// </summary>
        private string _com0baudrate;
        public string Com0BaudRate
        {
            get{return _com0baudrate;}
            set{_com0baudrate = value;}
        }

        private string _com0databit;
        public string Com0DataBit
        {
            get { return _com0databit; }
            set { _com0databit = value; }
        }

        private string _com0checkbit;
        public string Com0CheckBit
        {
            get { return _com0checkbit; }
            set { _com0checkbit = value; }
        }

        private string _com0stopbit;
        public string Com0StopBit
        {
            get { return _com0stopbit; }
            set { _com0stopbit = value; }
        }

        private string _com1baudrate;
        public string Com1BaudRate
        {
            get { return _com1baudrate; }
            set { _com1baudrate = value; }
        }

        private string _com1databit;
        public string Com1DataBit
        {
            get { return _com1databit; }
            set { _com1databit = value; }
        }

        private string _com1checkbit;
        public string Com1CheckBit
        {
            get { return _com1checkbit; }
            set { _com1checkbit = value; }
        }

        private string _com1stopbit;
        public string Com1StopBit
        {
            get { return _com1stopbit; }
            set { _com1stopbit = value; }
        }

        /// <summary>
        /// Both Serial0 and Serial1 must hold all four keys; a missing key throws
        /// NullReferenceException after the earlier properties have already been overwritten. A
        /// JSON number such as 9600 is read as the text "9600".
        /// </summary>
        public void LoadJsonInfo(JObject jsobj)
        {
            Com0BaudRate = jsobj["Serial0"]["BaudRate"].ToString();
            Com0DataBit = jsobj["Serial0"]["DataBit"].ToString();
            Com0CheckBit = jsobj["Serial0"]["CheckBit"].ToString();
            Com0StopBit = jsobj["Serial0"]["StopBit"].ToString();
            Com1BaudRate = jsobj["Serial1"]["BaudRate"].ToString();
            Com1DataBit = jsobj["Serial1"]["DataBit"].ToString();
            Com1CheckBit = jsobj["Serial1"]["CheckBit"].ToString();
            Com1StopBit = jsobj["Serial1"]["StopBit"].ToString();

        }

        /// <summary>
        /// jsobj must be the value of a named property in the parent document; it is emptied and
        /// replaced there by a new object, so the old reference is detached and should not be
        /// reused.
        /// </summary>
        public void SaveConfigInfo(JObject jsobj)
        {
            //修改Json文档  先删除原有配置，再写入新的配置
            JProperty jp = jsobj.Parent as JProperty;
            (jp.Value as JObject).RemoveAll();
            jp.Value = CreatConfigJson();
        }

        /// <summary>
        /// Values are written as JSON strings even when the document held numbers, so a 9600 loaded
        /// from a number is saved back as "9600"; null properties become JSON null.
        /// </summary>
        private JObject CreatConfigJson()
        {
            JProperty Serial0_BaudRate = new JProperty("BaudRate", Com0BaudRate);
            JProperty Serial0_DataBit = new JProperty("DataBit", Com0DataBit);
            JProperty Serial0_CheckBit = new JProperty("CheckBit", Com0CheckBit);
            JProperty Serial0_StopBit = new JProperty("StopBit", Com0StopBit);
            JProperty Serial1_BaudRate = new JProperty("BaudRate", Com1BaudRate);
            JProperty Serial1_DataBit = new JProperty("DataBit", Com1DataBit);
            JProperty Serial1_CheckBit = new JProperty("CheckBit", Com1CheckBit);
            JProperty Serial1_StopBit = new JProperty("StopBit", Com1StopBit);
            JProperty Serial0 = new JProperty("Serial0", new JObject());
            JProperty Serial1 = new JProperty("Serial1", new JObject());
            JObject vJsonObj = new JObject();
            // The containers are added before they are filled; the later Add calls still reach the
            // document, because the same objects are referenced.
            vJsonObj.Add(Serial0);
            vJsonObj.Add(Serial1);
            (Serial0.Value as JObject).Add(Serial0_BaudRate);   
            (Serial0.Value as JObject).Add(Serial0_DataBit);   
            (Serial0.Value as JObject).Add(Serial0_CheckBit);   
            (Serial0.Value as JObject).Add(Serial0_StopBit);   
            (Serial1.Value as JObject).Add(Serial1_BaudRate);   
            (Serial1.Value as JObject).Add(Serial1_DataBit);   
            (Serial1.Value as JObject).Add(Serial1_CheckBit);   
            (Serial1.Value as JObject).Add(Serial1_StopBit);   
            return vJsonObj;
        }
    }
}
