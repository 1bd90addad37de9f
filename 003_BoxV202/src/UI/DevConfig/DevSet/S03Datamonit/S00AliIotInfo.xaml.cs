/*
 * Imports the properties of a JSON thing model, read from a chosen .json file or taken from the
 * page's text box, into the shared MqttDoc.Init.ALiTopicList. Both click handlers follow the same
 * path. Each parses the text to a JObject, reads its "properties" array and clears the shared
 * list. It then builds one AliTopic per entry from identifier, name, accessMode and dataType.type.
 * An entry is kept only when its identifier, name and access mode each pass
 * StringFormat.IsChineseName01, and captions and messages follow MLanguage.IsChinese.
 */
using System;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BoxV2_02.Business.ConfigDoc.DevConfig;


namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S00AliIotInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S00AliIotInfo : Page
    {
        public S00AliIotInfo()
        {
            // InitializeComponent must run first, because the named controls used below stay null
            // until it does.
            this.InitializeComponent();

            // The XAML already holds the Chinese captions, so only the non-Chinese case needs them
            // overwritten.
            if (!MLanguage.IsChinese)
            {
                lbTitle.Content = "Alibaba product model information import";
                lbtip.Content = "Complete model Json text：";
                btnInportFile.Content  = "Import Json file";
                btnInportText.Content = "Import Json text";
            }
        }


        private void btnInportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "物模型文件|*.json";
                // ShowDialog returns bool?, so comparing to true treats both cancel and null as no
                // choice, and the list is left untouched.
                if (openFileDialog.ShowDialog()==true)
                {
                    string jsonStr = File.ReadAllText(openFileDialog.FileName);
                    // Invalid JSON throws in the parse, and a top-level array or scalar fails this
                    // cast. A missing "properties" key gives null, and Count() then throws. All of
                    // these reach the outer catch before the list is cleared.
                    JObject jsonObj = (JObject)JsonConvert.DeserializeObject(jsonStr);
                    var jsonTopics = jsonObj["properties"];
                    var JsonCount = jsonTopics.Count();

                    // Clearing comes only after parsing and counting succeed, so bad input keeps
                    // the previously imported list, while a good import replaces it instead of
                    // appending.
                    MqttDoc.Init.ALiTopicList.Clear();
                    for (int i = 0; i < JsonCount; i++)
                    {
                        // An entry lacking any of the four keys, or whose dataType is not an
                        // object, throws here. It is dropped while the loop goes on, so five
                        // properties with one missing "accessMode" give at most four topics.
                        try
                        {
                            AliTopic mAliTopic = new AliTopic();
                            mAliTopic.Identifier = jsonTopics[i]["identifier"].ToString();
                            mAliTopic.ObjName = jsonTopics[i]["name"].ToString();
                            mAliTopic.AccessMode = jsonTopics[i]["accessMode"].ToString();
                            mAliTopic.ObjType = jsonTopics[i]["dataType"]["type"].ToString();
                            if (StringFormat.IsChineseName01(mAliTopic.Identifier))
                            {
                                if (StringFormat.IsChineseName01(mAliTopic.ObjName))
                                {
                                    if (StringFormat.IsChineseName01(mAliTopic.AccessMode))                          
                                    {
                                        MqttDoc.Init.ALiTopicList.Add(mAliTopic);           
                                    }                    
                                }
                            }

                        }
                        catch
                        {
                             
                        }


                    }
                    // The reported count is the list size after the loop, so it counts only
                    // entries that passed all three checks, not JsonCount.
                    if(MLanguage.IsChinese) MsgHint.Show("导入Json文件成功,共有" + MqttDoc.Init.ALiTopicList.Count.ToString() + "条属性信息被成功导入");
                    else MsgHint.Show("Import Json file successfully");

                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文本不正确", "Object model Json text is incorrect")); 
            }


        }

        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
       
            try
            {
                // Same steps as the file import, with the text taken from tbxDevInfo. An empty or
                // non-object text ends in the error message below.
                string jsonStr = tbxDevInfo.Text;
                JObject jsonObj = (JObject)JsonConvert.DeserializeObject(jsonStr);
                var jsonTopics = jsonObj["properties"];
                
                var JsonCount = jsonTopics.Count();
           
                MqttDoc.Init.ALiTopicList.Clear();
                for(int i=0; i< JsonCount; i++)
                {
                    try
                    {
                        AliTopic mAliTopic = new AliTopic();
                        mAliTopic.Identifier = jsonTopics[i]["identifier"].ToString();
                        mAliTopic.ObjName = jsonTopics[i]["name"].ToString();
                        mAliTopic.AccessMode = jsonTopics[i]["accessMode"].ToString();
                        mAliTopic.ObjType = jsonTopics[i]["dataType"]["type"].ToString();
                        if (StringFormat.IsChineseName01(mAliTopic.Identifier))
                        {
                            if (StringFormat.IsChineseName01(mAliTopic.ObjName))
                            {
                                if (StringFormat.IsChineseName01(mAliTopic.AccessMode))                          
                                {
                                    MqttDoc.Init.ALiTopicList.Add(mAliTopic);           
                                }                    
                            }
                        }

                    }
                    catch
                    {

                    }

                  
                }
                if(MLanguage.IsChinese) MsgHint.Show("导入文本成功,共有" + MqttDoc.Init.ALiTopicList.Count.ToString() + "条属性信息被成功导入");
                else MsgHint.Show("Import Json text successfully");
            }
            catch (Exception )
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文本不正确", "Object model Json text is incorrect"));
            }

        }
    }
}
