/*
 * Imports a cloud IoT data model into the device's topic settings, either from a chosen .json file
 * or from the text box. Both button handlers parse the JSON into a JObject and pass it to one
 * shared import routine. That routine walks the "properties" array and keeps entries whose
 * identifier, name and access mode pass the name check. From the kept entries it builds a topic
 * list and a trimmed JSON model, and both overwrite the shared settings, replacing any earlier
 * import.
 */
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S10AliIotInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S10AliIotInfo : Page
    {
        public S10AliIotInfo()
        {
            InitializeComponent();

            // The markup already holds the Chinese labels, so only English needs replacing here.
            if (!MLanguage.IsChinese)
            {
                lbTitle.Content = "Alibaba product model information import";
                lbtip.Content = "Complete model Json text：";
                btnInportFile.Content = "Import Json file";
                btnInportText.Content = "Import Json text";
            }
        }

        #region 从文件中导入
        private void btnInportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "物模型文件|*.json";
                if (openFileDialog.ShowDialog() == true)
                {
                    string sfilestr = System.IO.File.ReadAllText(openFileDialog.FileName);
                    // A top-level JSON array or plain value makes this cast throw, and a parse
                    // error throws too; both are reported by the catch below.
                    var jobjInfo = (JObject)JsonConvert.DeserializeObject(sfilestr);
                    InportIotModle(jobjInfo);
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文件不正确", "Object model Json file is incorrect"));
            }
        }
        #endregion

        #region 从Json文本中导入
        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sfilestr = tbxDevInfo.Text;
                var jobjInfo = (JObject)JsonConvert.DeserializeObject(sfilestr);
                InportIotModle(jobjInfo);
            }
            catch (Exception)
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文本不正确", "Object model Json text is incorrect"));
            }
        }
        #endregion

        private void InportIotModle(JObject jobjInfo)
        {
            // A missing or non-array "properties" leaves jary null, so Count throws; the caller's
            // catch shows its error message and the settings stay unchanged.
            var jary = jobjInfo["properties"] as JArray;
            int iproDataCount = jary.Count;
            // The stored model has the shape {"propertyList":{"properties":[...]}}, and each entry
            // keeps only identifier, name, accessMode and dataType.type.
            var Raryinfo = new JArray();
            var Robj = new JProperty("properties", Raryinfo);
            var Robjss = new JProperty("propertyList", new JObject(Robj));

            List<AliTopic> listAliTopicLis = new List<AliTopic>();
            for (int i = 0; i < iproDataCount; i++)
            {
                // A property missing any field, such as dataType, throws before either add and is
                // skipped silently, so neither output gets a partial entry.
                try
                {
                    if (!StringFormat.IsChineseName01(jary[i]["identifier"].ToString())) continue;
                    if (!StringFormat.IsChineseName01(jary[i]["name"].ToString())) continue;
                    if (!StringFormat.IsChineseName01(jary[i]["accessMode"].ToString())) continue;
                    var js1 = new JProperty("identifier", jary[i]["identifier"]);
                    var js2 = new JProperty("name", jary[i]["name"]);
                    var js3 = new JProperty("accessMode", jary[i]["accessMode"]);
                    var jposs1 = new JProperty("type", jary[i]["dataType"]["type"].ToString());
                    var jposs2 = new JProperty("dataType", new JObject(jposs1));
                    JObject jobj = new JObject();
                    jobj.Add(js1);
                    jobj.Add(js2);
                    jobj.Add(js3);
                    jobj.Add(jposs2);
                    Raryinfo.Add(jobj);

                    AliTopic aliTopic = new AliTopic();
                    aliTopic.Identifier = jary[i]["identifier"].ToString();
                    aliTopic.ObjName = jary[i]["name"].ToString();
                    aliTopic.AccessMode = jary[i]["accessMode"].ToString();
                    aliTopic.ObjType = jary[i]["dataType"]["type"].ToString();
                    listAliTopicLis.Add(aliTopic);
                }
                catch
                {

                }
            }
            // Both outputs use the same filter, so the count shown equals the topic list size; for
            // example, 10 properties with 2 rejected give 8 in each.
            AboxInfo.Init.TopicParam.ALiTopicList = listAliTopicLis;
            AboxInfo.Init.TopicParam.AliIotModle.Value = new JObject(Robjss);
            if (MLanguage.IsChinese) MsgHint.Show("导入成功,共有" + Raryinfo.Count.ToString() + "条属性信息被成功导入");
            else MsgHint.Show("Import successfully");
        }


    }
}
