/*
 * Imports a cloud thing model's property list into the shared topic settings, reading the JSON
 * from a chosen .json file or from the page's text box. Both button handlers parse the text into a
 * JObject and pass it to InportIotModle. InportIotModle keeps each property whose identifier, name
 * and access mode all pass StringFormat.IsChineseName01. From the kept properties it builds a
 * reduced model and replaces both AboxInfo21.Init.TopicParam.ALiTopicList and AliIotModle.Value
 * with the result. Any parse or structure failure ends in a single error hint.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System.IO;
using Microsoft.Win32;
using BoxV2_02.Business.ConfigDoc;
namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// Row model where only ObjRegValue raises PropertyChanged; the other properties are plain
    /// auto-properties, so a binding does not see their later changes.
    /// </summary>
    class SysInfoObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ObjRegValue, written only through UpdateProperty so that each real
        /// change raises PropertyChanged.
        /// </summary>
        private string _objregvalue;
        public string ObjName { set; get; }
        public string ObjRegist { set; get; }
        public string ObjRemark { set; get; }
        public string ObjRegValue
        {
            set { UpdateProperty(ref _objregvalue, value); }
            get { return _objregvalue; }
        }
        public string ObjTipNote { set; get; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Assigns and notifies only when Equals reports a different value, so setting ObjRegValue
        /// to its current text raises nothing; CallerMemberName supplies the calling setter's name,
        /// here "ObjRegValue".
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {

            if (Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }

    }

    public partial class S10AliIotInfo : Page
    {
        public S10AliIotInfo()
        {
            InitializeComponent();
            // The XAML already holds the Chinese texts, so only the non-Chinese case has to
            // replace the labels.
            if (!MLanguage.IsChinese)
            {
                lbTitle.Content = "Alibaba product model information import";
                lbtip.Content = "Complete model Json text：";
                btnInportFile.Content = "Import Json file";
                btnInportText.Content = "Import Json text";
            }
        }

        private void btnInportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Filter = "物模型文件|*.json";
                bool? result = fileDialog.ShowDialog();
                if (true == result)
                {
                    string str = File.ReadAllText(fileDialog.FileName);
                    // Malformed text fails inside DeserializeObject and a top-level JSON array
                    // fails this cast; both reach the catch below, as does any exception thrown
                    // during the import.
                    JObject jObject01 = (JObject)JsonConvert.DeserializeObject(str);
                    InportIotModle(jObject01);
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文件不正确", "Object model Json file is incorrect"));
            }

        }
        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = tbxDevInfo.Text;
                // Same parse and cast as the file import; text that is the JSON null gives a null
                // object, which then fails inside InportIotModle and reaches the same hint.
                JObject jObject01 = (JObject)JsonConvert.DeserializeObject(str);
                InportIotModle(jObject01);
            }
            catch (Exception)
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文本不正确", "Object model Json text is incorrect"));
            }

        }
        private void InportIotModle(JObject jobjInfo)
        {
            // When "properties" is missing or is not an array, this gives null and the Count
            // access throws to the caller's catch before any setting is touched.
            JArray jarr = jobjInfo["properties"] as JArray;
            int propertyCount = jarr.Count;
            JArray PropertyArr = new JArray();
            // PropertyArr is wrapped here and only filled by the loop; it has no parent yet, so
            // Json.NET attaches it rather than copying it, and later additions appear in the
            // {"propertyList":{"properties":[...]}} result.
            JProperty jtPropertyJson = new JProperty("properties", PropertyArr);
            JProperty jpPropertyList = new JProperty("propertyList", new JObject(jtPropertyJson));
            List<AliTopic> ALiObjTopicList = new List<AliTopic>();

            for (int i = 0; i < propertyCount; i++)
            {
                // Each entry has its own try: an entry that lacks dataType.type or one of the
                // three fields throws and is skipped while the rest still import, so 5 properties
                // with one lacking dataType import 4.
                try
                {
                    if (StringFormat.IsChineseName01(jarr[i]["identifier"].ToString())
                        && StringFormat.IsChineseName01(jarr[i]["name"].ToString())
                        && StringFormat.IsChineseName01(jarr[i]["accessMode"].ToString()))
                    {
                        JProperty jpIdentifier = new JProperty("identifier", jarr[i]["identifier"]);
                        JProperty jpName = new JProperty("name", jarr[i]["name"]);
                        JProperty jpAccessMode = new JProperty("accessMode", jarr[i]["accessMode"]);
                        // Only dataType.type is carried over; any other content of dataType is
                        // dropped.
                        JProperty jpcType = new JProperty("type", jarr[i]["dataType"]["type"].ToString());
                        JProperty jpdataType = new JProperty("dataType", new JObject(jpcType));
                        JObject jSingleObj = new JObject();
                        jSingleObj.Add(jpIdentifier);
                        jSingleObj.Add(jpName);
                        jSingleObj.Add(jpAccessMode);
                        jSingleObj.Add(jpdataType);
                        PropertyArr.Add(jSingleObj);

                        // The same four values go into an AliTopic, so the topic list and the JSON
                        // model hold matching entries in the same order.
                        AliTopic aTopic01 = new AliTopic();
                        aTopic01.Identifier = jarr[i]["identifier"].ToString();
                        aTopic01.ObjName = jarr[i]["name"].ToString();
                        aTopic01.AccessMode = jarr[i]["accessMode"].ToString();
                        aTopic01.ObjType = jarr[i]["dataType"]["type"].ToString();
                        ALiObjTopicList.Add(aTopic01);
                    }
                }
                catch { }

            }
            // Both settings are replaced outright rather than merged, even when no entry
            // qualified; in that case the model holds an empty properties array.
            AboxInfo21.Init.TopicParam.ALiTopicList = ALiObjTopicList;
            AboxInfo21.Init.TopicParam.AliIotModle.Value = new JObject(jpPropertyList);

            // Only the Chinese message reports how many properties were imported.
            if (MLanguage.IsChinese)
                MsgHint.Show("导入成功," + "共有" + PropertyArr.Count.ToString() + "条属性信息被成功导入");
            else
                MsgHint.Show("Import successfully");
        }

    }
}
