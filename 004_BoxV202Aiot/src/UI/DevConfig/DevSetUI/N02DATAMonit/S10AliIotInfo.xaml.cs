/*
 * Turns a product property model into two results: a list of AliTopic entries, and a trimmed JSON
 * model that keeps only identifier, name, accessMode and dataType.type for each property. The
 * model is read either from a chosen .json file or from the page's text box. Both click handlers
 * parse the text into a JObject and pass it to InportIotModle. Any parse or cast failure, or any
 * exception from the import itself, ends in one localized error hint. The results replace
 * AboxInfo.Init.TopicParam.ALiTopicList and AliIotModle.Value as a whole, so each import discards
 * the one before it.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.Config21;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S10AliIotInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S10AliIotInfo : Page
    {
        public S10AliIotInfo()
        {
            InitializeComponent();
            //如果不是中文，把所有的文字添加英文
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
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "物模型文件|*.json";
                if (openFile.ShowDialog() == true)
                {
                    string jsonStr = File.ReadAllText(openFile.FileName);
                    // The cast fails when the JSON root is an array or a scalar, so such text
                    // reaches the same error hint as unreadable text.
                    JObject jsonDoc = (JObject)JsonConvert.DeserializeObject(jsonStr);
                    InportIotModle(jsonDoc);
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文件不正确", "Object model Json file is incorrect"));
            }
        }
        /// <summary>
        /// 导入文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string jsonStr = tbxDevInfo.Text;
                JObject jsonDoc = (JObject)JsonConvert.DeserializeObject(jsonStr);
                InportIotModle(jsonDoc);
            }
            catch (Exception)
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文本不正确","Object model Json text is incorrect"));
            }
        }
        /// <summary>
        /// 导入阿里物联网模型
        /// </summary>
        private void InportIotModle(JObject jobjInfo)
        {
            // A missing or non-array "properties" leaves jarryIotobj null, and reading Count then
            // throws to the caller's catch, so the whole import is rejected rather than saved
            // empty.
            JArray jarryIotobj = jobjInfo["properties"] as JArray;
            int count = jarryIotobj.Count;
            JArray jarryIotobjtmp = new JArray();
            JProperty jpropPro = new JProperty("properties", jarryIotobjtmp);
            // The output takes the shape {"propertyList":{"properties":[...]}}, and the loop below
            // fills jarryIotobjtmp one entry at a time.
            JProperty jpropGobj = new JProperty("propertyList", new JObject(jpropPro));

            List<AliTopic> aliTopicList = new List<AliTopic>();
            for (int i = 0; i < count; i++)
            {
                // Each property is checked and copied inside its own try, so an entry lacking
                // identifier, name, accessMode or dataType.type (ToString on the null index then
                // throws) is dropped quietly while the rest still import.
                try
                {
                    //数据检查
                    if (!StringFormat.IsChineseName01(jarryIotobj[i]["identifier"].ToString())) continue;
                    if (!StringFormat.IsChineseName01(jarryIotobj[i]["name"].ToString())) continue;
                    if (!StringFormat.IsChineseName01(jarryIotobj[i]["accessMode"].ToString())) continue;

                    // Only entries that pass all three StringFormat.IsChineseName01 checks reach
                    // this point; e.g. with three properties where the second fails,
                    // jarryIotobjtmp and aliTopicList both end with two items, in the same order.
                    JProperty jpropItenfier = new JProperty("identifier", jarryIotobj[i]["identifier"]);
                    JProperty jpropName = new JProperty("name", jarryIotobj[i]["name"]);
                    JProperty jpropAccmode = new JProperty("accessMode", jarryIotobj[i]["accessMode"]);
                    // type is stored as a plain string, so the new dataType object holds only that
                    // one field and drops every other field under the source dataType.
                    JProperty jpropType = new JProperty("type", jarryIotobj[i]["dataType"]["type"].ToString());
                    JProperty jpropdtpye = new JProperty("dataType", new JObject(jpropType));
                    JObject jobjProperty = new JObject();
                    jobjProperty.Add(jpropItenfier);
                    jobjProperty.Add(jpropName);
                    jobjProperty.Add(jpropAccmode);
                    jobjProperty.Add(jpropdtpye);

                    jarryIotobjtmp.Add(jobjProperty);
                    // The AliTopic repeats the same four values that were just written to the JSON
                    // entry, keeping the list and the model in step.
                    AliTopic ali = new AliTopic();
                    ali.Identifier = jarryIotobj[i]["identifier"].ToString();
                    ali.ObjName = jarryIotobj[i]["name"].ToString();
                    ali.AccessMode = jarryIotobj[i]["accessMode"].ToString();
                    ali.ObjType = jarryIotobj[i]["dataType"]["type"].ToString();
                    aliTopicList.Add(ali);
                }
                catch
                {
                    //没有设置好
                }
            }

            //将属性信息结果传递到AboxInfo
            AboxInfo.Init.TopicParam.ALiTopicList=aliTopicList;
            // This runs even when every entry was skipped, so an import with no valid properties
            // still replaces the stored list and model with empty ones.
            AboxInfo.Init.TopicParam.AliIotModle.Value = new JObject(jpropGobj);//物模型Value
            // The Chinese message reports jarryIotobjtmp.Count, the number of properties kept
            // rather than the number read, and the English message gives no count.
            if(MLanguage.IsChinese)
            MsgHint.Show("导入成功,共有" + jarryIotobjtmp.Count + "条属性信息被成功导入");
            else MsgHint.Show("Import successfully");
        }
    }
}
