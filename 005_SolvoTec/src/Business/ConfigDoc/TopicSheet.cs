/*
 * Exports the gateway's monitored commands into the first sheet of an embedded spreadsheet
 * template, and imports them back from a workbook the user picks. Import runs in three passes.
 * ImportTopicList maps header titles to columns and parses each row into an ExcelTopic.
 * CheckTopicProperty then validates each row against the device list and the device protocol's
 * data formats and builds a ComTopic. Finally ImportTopicList sorts the rows into new,
 * already-existing and failed groups. Register addresses are either assigned by AboxObjOffParse or
 * verified by AboxObjOffCheck, both working only against commands accepted earlier in the same
 * import; once the user accepts the failed rows, every device's command group is cleared and
 * refilled.
 */
using NPOI.HSSF.Record;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BasePublicLib.Data;

namespace SolvoTec.Business.ConfigDoc
{
    /// <summary>
    /// Stateless helper: all members are static and every call reads the current configuration
    /// through TopicParam, so nothing carries over between an export and an import.
    /// </summary>
    public class TopicSheet
    {
        /// <summary>
        /// Writes one spreadsheet row per monitored command, starting at row 1 below the template's
        /// header, then saves the whole workbook to filepath.
        /// </summary>
        public static void ExportTopicList(string filepath)
        {
            // Relative pack URI to a template compiled into the application assembly; the first
            // sheet's column layout is the one the import header names must match.
            Uri uri = new Uri("SolvoTec;component/Resource/TemplateFile/指令模板21.xlsx", UriKind.Relative);
            
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
            // GetRow and GetCell below take the template's existing rows and cells, so the
            // template must already hold a row with cells 0 to 16 for every exported command.
            IWorkbook myworkbook = WorkbookFactory.Create(info.Stream);
            ISheet newhsheet = myworkbook.GetSheetAt(0);
            List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
            // ii is the sheet row and ii - 1 the list index, so command 0 lands in row 1 beneath
            // the header.
            for (int ii = 1; ii <= topiclist.Count; ii++)
            {
                ComTopic mytopic = topiclist[ii - 1];
                IRow newrow = newhsheet.GetRow(ii);

                newrow.GetCell(0).SetCellValue(mytopic.Parent.DeviceName);
                newrow.GetCell(1).SetCellValue(mytopic.CmdName);
                newrow.GetCell(2).SetCellValue(mytopic.ObjFormat);
                newrow.GetCell(3).SetCellValue(mytopic.ShowObjName);
                // ShowOffsetNum and ABoxStartAdder are written as numbers, so the import can read
                // them back through NumericCellValue.
                newrow.GetCell(4).SetCellValue(Convert.ToDouble(mytopic.ShowOffsetNum));
                newrow.GetCell(5).SetCellValue(Convert.ToDouble(mytopic.ABoxStartAdder));
               
                // Batch commands store their type with a "[]" suffix; for example "INT16U[]" with
                // MqttNum 8 is written as type "INT16U", mode batch, count 8. This reverses what
                // GetMqttObjType builds on import.
                if (mytopic.MqttType.Contains("[]"))
                {
                    newrow.GetCell(6).SetCellValue(mytopic.MqttType.Replace("[]", ""));
                    newrow.GetCell(7).SetCellValue("批量添加");
                    newrow.GetCell(8).SetCellValue(Convert.ToInt32(mytopic.MqttNum));
                }
                else
                {
                    newrow.GetCell(7).SetCellValue("单个添加");
                    // Single character strings keep their length inside the type name; "Char[16]"
                    // is written as type "Char[]" with count 16, which the import turns back into
                    // the same string.
                    if (mytopic.MqttType.Contains("Char"))
                    {
                        newrow.GetCell(6).SetCellValue("Char[]");
                        newrow.GetCell(8).SetCellValue(Convert.ToInt32(mytopic.MqttType.Replace("Char[", "").Replace("]", "")));
                    }
                    else
                    {
                        newrow.GetCell(6).SetCellValue(mytopic.MqttType);
                        // Any other single-value command always has a count of 1.
                        newrow.GetCell(8).SetCellValue(1); 
                    }
                }
                // Every mode other than "Thrift" is written as the high-performance label,
                // matching the import, which maps anything that is not the response-mode label to
                // "Efficient".
                if(mytopic.PublishMode=="Thrift") newrow.GetCell(9).SetCellValue("应答模式");
                else newrow.GetCell(9).SetCellValue("高性能");
                // An unrecognised trigger mode leaves cell 10 as the template had it.
                if(mytopic.Triggermode=="ValueChange") newrow.GetCell(10).SetCellValue("值改变");
                else if (mytopic.Triggermode == "Condition") newrow.GetCell(10).SetCellValue("满足条件");
                else if (mytopic.Triggermode == "FixTime") newrow.GetCell(10).SetCellValue("固定时间");

                // SizeRelation codes 1 to 5 are written as the same labels the import switch maps
                // back to codes. The default writes code 1's label, which is also what the import
                // stores for triggers that are not condition-based.
                switch (mytopic.SizeRelation)
                {
                    case "1":
                        newrow.GetCell(11).SetCellValue("小于");
                        break;
                    case "2":
                        newrow.GetCell(11).SetCellValue("在范围内");
                        break;
                    case "3":
                        newrow.GetCell(11).SetCellValue("大于");
                        break;
                    case "4":
                        newrow.GetCell(11).SetCellValue("不等于");
                        break;
                    case "5":
                        newrow.GetCell(11).SetCellValue("超出范围");
                        break;
                    default:
                        newrow.GetCell(11).SetCellValue("小于");
                        break;
                }
                
                newrow.GetCell(12).SetCellValue(Convert.ToDouble(mytopic.Minvalue));
                newrow.GetCell(13).SetCellValue(Convert.ToDouble(mytopic.Maxvalue));
                newrow.GetCell(14).SetCellValue(Convert.ToDouble(mytopic.Intervaltime));
               
                // Only a true IsCache gives the yes label; the import treats any other text as
                // false.
                if (mytopic.IsCache == true) newrow.GetCell(15).SetCellValue("是");
                else newrow.GetCell(15).SetCellValue("否");

                newrow.GetCell(16).SetCellValue(mytopic.Note);
            }

            // FileMode.Create overwrites an existing file at filepath. The stream is opened only
            // after every row is filled, so an exception during filling leaves any existing file
            // untouched.
            FileStream file = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite);
            myworkbook.Write(file);
            file.Close();
        }

        /// <summary>
        /// 导入指令
        /// </summary>
        public static bool ImportTopicList(string filepath)
        {
            // WorkbookFactory picks the workbook format from the file content, so both legacy and
            // current spreadsheet files are accepted.
            IWorkbook myworkbook;
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                myworkbook = WorkbookFactory.Create(fs);
            }
            ISheet mysheet = myworkbook.GetSheetAt(0);
            IRow firstrow = mysheet.GetRow(0);
            // Row 0 must hold the header titles; all data is read from row 1 on.
            if (firstrow == null) throw new Exception("首行对应的标题不存在！");

            // -2 marks a column whose header was not found; the checks below treat any negative
            // index as absent.
            int devnamecol = -2;
            int topicnamecol = -2;
            int dataformcol = -2;
            int objnamecol = -2;
            int objoffsetcol = -2;
            int aboxoffsetcol = -2;
            int mqttobjtypecol = -2;
            int addmodecol = -2;
            int mqttnumcol = -2;
            int pubmodecol = -2;
            int triggercol = -2;
            int conditioncol = -2;
            int minvaluecol = -2;
            int maxvaluecol = -2;
            int intervalcol = -2;
            int messagecachecol = -2;
            int notecol = -2;

            bool hasaddmodecol = false;

            // Only string cells are matched, after trimming. If a title appears twice, the later
            // column wins because the loop overwrites the index.
            foreach (ICell cell in firstrow.Cells)
            {
                if (cell.CellType == CellType.String)
                {
                    string tempvalue = cell.StringCellValue.Trim();
                    switch (tempvalue)
                    {
                        case "通信设备":
                            devnamecol = cell.ColumnIndex;
                            break;
                        case "指令名称":
                            topicnamecol = cell.ColumnIndex;
                            break;
                        case "数据规格":
                            dataformcol = cell.ColumnIndex;
                            break;
                        case "数据对象":
                            objnamecol = cell.ColumnIndex;
                            break;
                        case "起始地址":
                            objoffsetcol = cell.ColumnIndex;
                            break;
                        case "Abox地址":
                            aboxoffsetcol = cell.ColumnIndex;
                            break;
                        case "数据类型":
                            mqttobjtypecol = cell.ColumnIndex;
                            break;
                        case "添加方式":
                            addmodecol = cell.ColumnIndex;
                            break;
                        case "数据个数":
                            mqttnumcol = cell.ColumnIndex;
                            break;
                        case "发布模式":
                            pubmodecol = cell.ColumnIndex;
                            break;
                        case "触发方式":
                            triggercol = cell.ColumnIndex;
                            break;
                        case "触发条件":
                            conditioncol = cell.ColumnIndex;
                            break;
                        case "最小值":
                            minvaluecol = cell.ColumnIndex;
                            break;
                        case "最大值":
                            maxvaluecol = cell.ColumnIndex;
                            break;
                        case "发布间隔":
                            intervalcol = cell.ColumnIndex;
                            break;
                        case "消息缓存":
                            messagecachecol = cell.ColumnIndex;
                            break;
                        case "备注":
                            notecol = cell.ColumnIndex;
                            break;
                    }
                }
            }

            if (devnamecol < 0) throw new Exception("缺少列信息“通信设备”!");
            if (topicnamecol < 0) throw new Exception("缺少列信息“指令名称”!");
            if (dataformcol < 0) throw new Exception("缺少列信息“数据规格”!");
            if (objnamecol < 0) throw new Exception("缺少列信息“数据对象”!");
            if (objoffsetcol < 0) throw new Exception("缺少列信息“起始地址”!");
            if (aboxoffsetcol < 0) throw new Exception("缺少列信息“Abox地址”!");
            if (mqttobjtypecol < 0) throw new Exception("缺少列信息“数据类型”!");
            // The add-mode column is the only optional one; without it, batch mode is inferred
            // from the count. Every other header is mandatory, and a single absent header aborts
            // the whole import.
            if (addmodecol >= 0) hasaddmodecol = true;
            if (mqttnumcol < 0) throw new Exception("缺少列信息“数据个数”!");
            if (pubmodecol < 0) throw new Exception("缺少列信息“发布模式”!");
            if (triggercol < 0) throw new Exception("缺少列信息“触发方式”!");
            if (conditioncol < 0) throw new Exception("缺少列信息“触发条件”!");
            if (minvaluecol < 0) throw new Exception("缺少列信息“最小值”!");
            if (maxvaluecol < 0) throw new Exception("缺少列信息“最大值”!");
            if (intervalcol < 0) throw new Exception("缺少列信息“发布间隔”!");
            if (messagecachecol < 0) throw new Exception("缺少列信息“消息缓存”!");
            if (notecol < 0) throw new Exception("缺少列信息“备注”!");

            List<ExcelTopic> excelopics = new List<ExcelTopic>();
            // LastRowNum is the zero-based index of the last row, so the loop includes it.
            for (int ii = 1; ii <= mysheet.LastRowNum; ii++)
            {
                // Any exception in a row, such as a null cell or a string cell read as numeric,
                // becomes the error message of the row already added to excelopics, which then
                // stays in the list without being marked OK.
                try
                {
                    IRow newrow = mysheet.GetRow(ii);
                    int maxcellindex = 0;
                    // Counts non-empty cells; a row with fewer than three is treated as blank and
                    // skipped without being reported.
                    foreach (ICell icell in newrow.Cells)
                    {
                        if (!string.IsNullOrEmpty(icell.ToString())) maxcellindex++;
                    }
                    if (maxcellindex < 3) continue;//至少有3列 

                    ExcelTopic extopic = new ExcelTopic();
                    // Stored as a one-based row number as the user sees it, so sheet row ii = 1 is
                    // reported as row 2.
                    extopic.RowIndex = ii + 1;
                    // The row joins the list before any field is parsed, so a row that fails below
                    // is still reported in the error grid instead of vanishing.
                    excelopics.Add(extopic);


                    if (newrow.GetCell(devnamecol).CellType == CellType.String)
                    {
                        extopic.DevName = newrow.GetCell(devnamecol).StringCellValue;
                    }
                    else if (newrow.GetCell(devnamecol).CellType == CellType.Numeric)
                    {
                        extopic.DevName = newrow.GetCell(devnamecol).NumericCellValue.ToString();
                    }
                    else
                    {
                        extopic.ErrorMsg = "设备名称格式异常！";
                        continue;
                    }

                    if (newrow.GetCell(topicnamecol).CellType == CellType.String)
                    {
                        extopic.TopicName = newrow.GetCell(topicnamecol).StringCellValue;
                    }
                    else if (newrow.GetCell(topicnamecol).CellType == CellType.Numeric)
                    {
                        extopic.TopicName = newrow.GetCell(topicnamecol).NumericCellValue.ToString();
                    }
                    else
                    {
                        extopic.ErrorMsg = "指令名称格式异常！";
                        continue;
                    }

                    extopic.ObjFormat = newrow.GetCell(dataformcol).StringCellValue;
                    extopic.ShowObjName = newrow.GetCell(objnamecol).StringCellValue;
                    extopic.ShowObjOffset = newrow.GetCell(objoffsetcol).NumericCellValue;
                    // An empty address cell becomes -1, which CheckTopicProperty reads as a
                    // request to assign the next free gateway address.
                    if (string.IsNullOrEmpty(newrow.GetCell(aboxoffsetcol).ToString()))
                        extopic.AboxOffset = -1;//自动递增 
                    else extopic.AboxOffset = (int)newrow.GetCell(aboxoffsetcol).NumericCellValue;
                    extopic.MqttType = newrow.GetCell(mqttobjtypecol).StringCellValue;
                    extopic.MqttNum = (int)newrow.GetCell(mqttnumcol).NumericCellValue;

                    // With the add-mode column, only the batch label enables batch mode; any other
                    // value forces a single value and resets the count to 1. Without the column, a
                    // count of 1 means single and any other count means batch.
                    if (hasaddmodecol)
                    {
                        if (newrow.GetCell(addmodecol).StringCellValue == "批量添加")
                            extopic.AddMode = true;
                        else { extopic.AddMode = false; extopic.MqttNum = 1; }
                    }
                    else
                    {
                        if (extopic.MqttNum == 1)
                            extopic.AddMode = false;
                        else
                            extopic.AddMode = true;
                    }
                    // Character strings are always single commands whose count is the string
                    // length; the count is re-read because the single-mode branch above may have
                    // reset it to 1. For example, "Char[]" with count 16 becomes Char[16] in
                    // GetMqttObjType.
                    if (extopic.MqttType == "Char[]")
                    {
                        extopic.AddMode = false;
                        extopic.MqttNum = (int)newrow.GetCell(mqttnumcol).NumericCellValue;
                    }

                    if (newrow.GetCell(pubmodecol).StringCellValue == "应答模式") extopic.PubMode = "Thrift";
                    else extopic.PubMode = "Efficient";
                    // Sheet labels are turned into the internal trigger names used by ComTopic.
                    // Any other label marks the row as failed.
                    if (newrow.GetCell(triggercol).StringCellValue == "值改变")
                        extopic.Trigger = "ValueChange";
                    else if (newrow.GetCell(triggercol).StringCellValue == "满足条件")
                        extopic.Trigger = "Condition";
                    else if (newrow.GetCell(triggercol).StringCellValue == "固定时间")
                        extopic.Trigger = "FixTime";
                    else { extopic.ErrorMsg = "触发方式取值异常！"; continue; }

                    // Single-value response-mode commands cannot use fixed-time triggers, and
                    // batch high-performance commands cannot use condition triggers.
                    // CheckTopicProperty later tightens both rules to ignore the other setting.
                    if (extopic.AddMode == false && extopic.PubMode == "Thrift" && extopic.Trigger == "FixTime")
                    { extopic.ErrorMsg = "添加方式与发布模式匹配异常！"; continue; }
                    if (extopic.AddMode == true && extopic.PubMode == "Efficient" && extopic.Trigger == "Condition")
                    { extopic.ErrorMsg = "添加方式与发布模式匹配异常！"; continue; }

                    // Condition labels map to codes 1 to 5, the inverse of the export switch. An
                    // unknown label sets ErrorMsg but does not continue, so the bounds are still
                    // read and the row stays not-OK.
                    if (extopic.Trigger == "Condition")
                    {
                        switch (newrow.GetCell(conditioncol).StringCellValue)
                        {
                            case "小于":
                                extopic.Condition = "1";
                                break;
                            case "在范围内":
                                extopic.Condition = "2";
                                break;
                            case "大于":
                                extopic.Condition = "3";
                                break;
                            case "不等于":
                                extopic.Condition = "4";
                                break;
                            case "超出范围":
                                extopic.Condition = "5";
                                break;
                            default:
                                extopic.ErrorMsg = "触发条件取值异常！";
                                break;
                        }

                        extopic.MinValue = newrow.GetCell(minvaluecol).NumericCellValue;
                        extopic.MaxValue = newrow.GetCell(maxvaluecol).NumericCellValue;
                    }
                    else
                    {
                        // Triggers that are not condition-based ignore the bound columns and store
                        // code 1 with zero bounds, so later checks such as min <= max never fail
                        // for them.
                        extopic.Condition = "1";
                        extopic.MinValue = 0;
                        extopic.MaxValue = 0;
                    }
                    extopic.Interval = (int)newrow.GetCell(intervalcol).NumericCellValue;
                    // ToString is compared, so the cache flag is true only when the cell reads
                    // exactly the yes label, whatever its cell type.
                    if (newrow.GetCell(messagecachecol).ToString() == "是") extopic.MsgCache = true;
                    else extopic.MsgCache = false;
                    extopic.Note = newrow.GetCell(notecol).ToString();

                    // Only a row that reached this point with no ErrorMsg is marked OK; every
                    // other row keeps the ErrorType it was created with.
                    if (String.IsNullOrEmpty(extopic.ErrorMsg)) extopic.ErrorType = ExcelCmdError.OK;
                }
                catch (System.Exception e)
                {
                    if (excelopics.Count > 0 && excelopics[excelopics.Count - 1].RowIndex == ii + 1)
                        excelopics[excelopics.Count - 1].ErrorMsg = e.Message;
                }
            }

            // Works on the same ExcelTopic objects in place, filling ObjName, offsets and
            // ABoxTopic, and changing ErrorType to FormatError, OverrideName or AlreadyName.
            CheckTopicProperty(excelopics);

            // The list holds failed rows too, so this fires only when no row had at least three
            // non-empty cells.
            if (excelopics.Count < 1) throw new Exception("满足条件的指令不存在！");

            List<ExcelTopic> newerrortopics = new List<ExcelTopic>();
            List<ExcelTopic> overridetopics = new List<ExcelTopic>();
            List<ExcelTopic> rightopics = new List<ExcelTopic>();
            // OK rows are new commands, and AlreadyName rows replace an existing command under the
            // same device and name. Everything else, including in-file duplicates marked
            // OverrideName, goes to the error list and is left out of the import.
            foreach (ExcelTopic mytopic in excelopics)
            {
                if (mytopic.ErrorType == ExcelCmdError.OK) rightopics.Add(mytopic);
                else if (mytopic.ErrorType == ExcelCmdError.AlreadyName) overridetopics.Add(mytopic);
                else newerrortopics.Add(mytopic);
            }

            if (newerrortopics.Count > 0)
            {
                 // The user sees the failed rows before anything changes. Cancel aborts with the
                 // configuration untouched; accepting drops those rows and imports the rest.
                 var rs = UI.DevConfig.DevSetUI.N02DATAMonit.S03TotalTopic.ErrorMsgGrid.Show(newerrortopics);
                if (rs == UI.DevConfig.DevSetUI.N02DATAMonit.S03TotalTopic.MsgResult.CanCel) return false;
            }

            List<ComDevice> totaldev= AboxInfo.Init.TopicParam.GetTotalDevice();
            Dictionary<string, ComDevice> myDict = new Dictionary<string, ComDevice>();
            // Every device's command group is cleared, not only devices named in the file, so the
            // import replaces the whole configuration. Dictionary.Add throws if two devices share
            // a name.
            foreach (ComDevice dev in totaldev)
            {
                myDict.Add(dev.DeviceName, dev);
                dev.MonitorTopicGroup.Clear();
            }
            foreach (ExcelTopic topic in overridetopics)
            {
                // The device exists because CheckTopicProperty matched it by name. These commands
                // keep the CmdID copied from the command they replace.
                myDict[topic.DevName].MonitTopicAdd(topic.ABoxTopic);
            }
            foreach (ExcelTopic topic in rightopics)
            {
                // New commands take a freshly created ID, given only now so that rows dropped
                // earlier consume none.
                topic.ABoxTopic.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                myDict[topic.DevName].MonitTopicAdd(topic.ABoxTopic);
            }
            MsgHint.Show(MLanguage.Switch("导入指令文件成功，启动数据监控后生效！", "The topic file is imported successfully, and it will take effect after starting the data monitoring!"));
            return true;
        }

        //对象偏移地址检查
        private static void CheckMaxValueRange(PlcObject plcobj, ExcelTopic topic)
        {
            // The object range must satisfy ValueMin <= start and start + ObjNumber - 1 <=
            // ValueMax. With ValueMin 0 and ValueMax 100, a start of 95 with ObjNumber 10 ends at
            // 104 and is rejected.
            if (topic.ObjOffset < plcobj.ValueMin) throw new Exception("数据对象起始地址超过范围");
            if (topic.ObjOffset+topic.ObjNumber-1 > plcobj.ValueMax) throw new Exception("数据对象结束地址超过范围");
        }
        //获取Plc对象十进制的值
        private static double GetPlcObjOff(PlcObject plcobj, ExcelTopic topic)
        {
            // PrtolNode.SysConvert turns the displayed offset into a number using the object's
            // display base (ViewPower); an empty result is treated as a failed conversion.
            string viewvalue = PrtolNode.SysConvert(topic.ShowObjOffset.ToString(), plcobj.ViewPower);
            if (string.IsNullOrEmpty(viewvalue))
            {
                throw new Exception("起始地址解析失败！");
            }
            string startobj = plcobj.StartValue.Trim();
            // A blank start value counts as zero, so the object's addresses begin at ValueMin.
            if (string.IsNullOrEmpty(startobj)) startobj = "0";
            if (startobj == "0")
            {
                return Convert.ToDouble(viewvalue) + Convert.ToDouble(plcobj.ValueMin);
            }
            else
            {
                // When the object's displayed numbering begins at a non-zero value, that start is
                // converted the same way and subtracted. For example, a view value of 20, a start
                // of 16 and a ValueMin of 0 give 4. Int64 conversion throws on a fractional view
                // value.
                string startstr= PrtolNode.SysConvert(startobj, plcobj.ViewPower);
                long startnum =Convert.ToInt64(viewvalue) - Convert.ToInt64(startstr);
                long result = startnum + Convert.ToInt64(plcobj.ValueMin);
                return Convert.ToDouble(result);
            }
        }

        //Excel主题属性转换到系统参数  对应字符串
        private static void CheckTopicProperty(List<ExcelTopic> topiclist)
        {
            // Snapshots of the current configuration; existing commands are used only for name
            // matching and CmdID reuse, never for address collisions.
            List<ComDevice> alldevice = AboxInfo.Init.TopicParam.GetTotalDevice();
            List<ComTopic> alltopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
            // Holds the commands accepted so far in this import. Address assignment and overlap
            // checks work only against this list, because the import replaces the existing
            // commands.
            List<ComTopic> newtopictemp = new List<ComTopic>();

            Dictionary<string, ComTopic> devicetopic = new Dictionary<string, ComTopic>();
            foreach (ComTopic mytopic in alltopic)
            {
                // Key is device name + "~~" + command name. Add throws if the existing
                // configuration already holds the same pair twice.
                devicetopic.Add(mytopic.Parent.DeviceName + "~~" + mytopic.CmdName, mytopic);
            }

            foreach (ExcelTopic mytopic in topiclist)
            {
                // Rows that failed parsing are skipped here and keep their status.
                if (mytopic.ErrorType != ExcelCmdError.OK) continue;
                try
                {
                    ComDevice device = null;
                    foreach (ComDevice mydev in alldevice)
                    {
                        if (mydev.DeviceName == mytopic.DevName)
                        {
                            device = mydev;
                            break;
                        }
                    }
                    if (device == null) throw new Exception("通信设备名称不匹配");

                    if (string.IsNullOrEmpty(mytopic.TopicName)) throw new Exception(MLanguage.Switch("指令名称为空", ""));
                    if (!StringFormat.IsChineseName03(mytopic.TopicName)) throw new Exception("指令名称有非法字符");
                    // The length limit is in bytes as measured by StringFormat.GetByteLength, not
                    // in characters.
                    if (StringFormat.GetByteLength(mytopic.TopicName) > 20) throw new Exception("指令名称过长");

                    //数据格式匹配
                    PlcObjFormat objformat = null;
                    // Data formats come from the device's protocol file; the row's format name
                    // must match one of them exactly.
                    PlcComProtocol plcprotocol = PlcComm.Init.GetPlcComProtocol(device.ProtocolFileName);
                    foreach (PlcObjFormat format in plcprotocol.DataFormat)
                    {
                        if (format.FormatName == mytopic.ObjFormat)
                        {
                            objformat = format;
                            break;
                        }
                    }
                    if (objformat == null) throw new Exception("数据规格不匹配");

                    //数据对象匹配
                    PlcObject plcobj = null;
                    // A name such as "DB5" (DB followed by digits) selects the format's data-block
                    // object and keeps the displayed offset as is. Any other name is looked up by
                    // ObjectName and mapped to MapObjectName, with the offset converted through
                    // GetPlcObjOff.
                    if (mytopic.ShowObjName.Contains("DB") && StringFormat.IsNumber(mytopic.ShowObjName.Replace("DB", "")))
                    {
                        plcobj = objformat.GetContainDB();
                        mytopic.ObjName = mytopic.ShowObjName;
                        mytopic.ObjOffset = mytopic.ShowObjOffset;
                    }
                    else
                    {
                        foreach (PlcObject obj in objformat.PlcObjectList)
                        {
                            if (obj.ObjectName == mytopic.ShowObjName)
                            {
                                plcobj = obj;
                                mytopic.ObjName = plcobj.MapObjectName;//内部使用
                                mytopic.ObjOffset = GetPlcObjOff(plcobj,mytopic);
                                break;
                            }
                        }
                    }
                    if (plcobj == null) throw new Exception("数据对象不匹配");
                    // ShowDecOffset is the displayed offset in decimal. A base of "10" is taken as
                    // is; other bases go through SysConvert. A negative result is rejected below.
                    if (plcobj.ViewPower == "10")
                    {
                        mytopic.ShowDecOffset = mytopic.ShowObjOffset;
                    }
                    else
                    {
                        mytopic.ShowDecOffset = Convert.ToDouble(PrtolNode.SysConvert(mytopic.ShowObjOffset.ToString(), plcobj.ViewPower));
                    }

                    // Only this fixed set of type names is accepted, matching the names the export
                    // writes into the type column.
                    if (mytopic.MqttType != "BOOL" && mytopic.MqttType != "INT8U" && mytopic.MqttType != "INT8S" && mytopic.MqttType != "INT16U" && mytopic.MqttType != "INT16S" &&
                       mytopic.MqttType != "INT32U" && mytopic.MqttType != "INT32S" && mytopic.MqttType != "INT64S" &&
                       mytopic.MqttType != "Float" && mytopic.MqttType != "Double" && mytopic.MqttType != "Char[]")
                        throw new Exception("数据类型不规范");

                    if (mytopic.MqttNum < 1) throw new Exception("数据个数不规范");
                    if (0 > mytopic.ShowDecOffset) throw new Exception("数据对象起始地址超范围");

                    // A ValueMax of 0 skips both the lower and upper range checks for the object.
                    if (plcobj.ValueMax != 0) CheckMaxValueRange(plcobj, mytopic);
                

                    // The chosen type must fit the register width: Bit needs BOOL, Word rejects
                    // 8-bit types, and DWord rejects 8- and 16-bit types.
                    if (mytopic.ObjFormat == "Bit" && mytopic.MqttType != "BOOL")
                        throw new Exception("数据规格与数据类型不匹配");
                    if (mytopic.ObjFormat == "Word")
                        if (mytopic.MqttType == "INT8U" || mytopic.MqttType == "INT8S")
                            throw new Exception("数据规格与数据类型不匹配");
                    if (mytopic.ObjFormat == "DWord")
                        if (mytopic.MqttType == "INT8U" || mytopic.MqttType == "INT8S" || mytopic.MqttType == "INT16U" || mytopic.MqttType == "INT16S")
                            throw new Exception("数据规格与数据类型不匹配");


                    // Fixed-time triggers are refused for response-mode commands, and condition
                    // triggers for batch commands, regardless of the other setting checked during
                    // parsing.
                    if (mytopic.PubMode == "Thrift" && mytopic.Trigger == "FixTime")
                        throw new Exception("发布模式与触发方式不匹配");
                    if (mytopic.AddMode == true && mytopic.Trigger == "Condition")
                        throw new Exception("批量添加时不允许配置满足条件触发");
                    if (mytopic.Trigger == "Condition" && mytopic.MinValue > mytopic.MaxValue)
                        throw new Exception("最大值小于最小值");
                    if (mytopic.Interval < 1) throw new Exception("发布间隔取值不规范");

                    
                    // Protocols whose file name contains SIEMENS in any case get a stricter type
                    // check: Word allows only 16-bit integers, and DWord allows only 32-bit
                    // integers or Float. Character strings and Bit formats are exempt.
                    if (plcprotocol.FileName.ToUpper().Contains("SIEMENS") && mytopic.MqttType!= "Char[]")
                    {
                        if (mytopic.ObjFormat == "Word")
                        {
                            if (mytopic.MqttType != "INT16U"  && mytopic.MqttType != "INT16S")
                            {
                                throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                            }
                        }
                        else if(mytopic.ObjFormat == "DWord")
                        {
                            if (mytopic.MqttType != "INT32U" && mytopic.MqttType != "INT32S" && mytopic.MqttType != "Float")
                            {
                                throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                            }
                        }
                    }
                    

                    // Runs after every other check and before the command joins newtopictemp, so a
                    // rejected row never reserves a gateway address.
                    if (mytopic.AboxOffset == -1) mytopic.AboxOffset = AboxObjOffParse(newtopictemp, mytopic);//自动计算
                    else AboxObjOffCheck(newtopictemp, mytopic); //手动填写

                    ComTopic newtopic = new ComTopic();

                    newtopic.CmdName = mytopic.TopicName;
                    // Commands on read-only objects become "RO"; all others are "RW".
                    if (plcobj.ReadOnly) newtopic.CmdType = "RO"; else newtopic.CmdType = "RW";
                    newtopic.ObjFormat = mytopic.ObjFormat;
                    newtopic.ObjName = mytopic.ObjName;
                    // Display form is object name, hyphen, displayed offset, for example "D-100".
                    newtopic.ShowObj = mytopic.ShowObjName + "-" + mytopic.ShowObjOffset.ToString();
                    //固定长度处理,默认都是为"0" 或 "0.0"
                    string strplcoff = mytopic.ObjOffset.ToString();
                    // Objects with an Increment of 0.1 need a fractional offset, so a whole offset
                    // 12 is stored as "12.0" and the display text gains ".0". Objects with any
                    // other increment reject dotted offsets.
                    if (plcobj.Increment == 0.1)
                    {
                        if (strplcoff.Contains("."))
                        {
                            newtopic.ObjOffset = strplcoff;
                        }
                        else
                        {
                            newtopic.ObjOffset = strplcoff + ".0";
                            newtopic.ShowObj += ".0";
                        }
                    }
                    else
                    {
                        if (strplcoff.Contains(".")) throw new Exception("起始地址不符合协议规范！");
                        newtopic.ObjOffset = strplcoff;
                    }

                    // Bit commands use the gateway's M area and every other format uses the D
                    // area; the two areas are allocated independently.
                    if (mytopic.ObjFormat == "Bit") newtopic.ABoxObj = "M"; else newtopic.ABoxObj = "D";
                    newtopic.ABoxOffset = mytopic.AboxOffset.ToString();
                    newtopic.MqttType = GetMqttObjType(mytopic);
                    newtopic.MqttNum = mytopic.MqttNum.ToString();
                    newtopic.PublishMode = mytopic.PubMode; 
                    newtopic.Triggermode = mytopic.Trigger;
                    newtopic.SizeRelation = mytopic.Condition;
                    newtopic.Intervaltime = mytopic.Interval.ToString();
                    newtopic.Maxvalue = mytopic.MaxValue.ToString();
                    newtopic.Minvalue = mytopic.MinValue.ToString();
                    newtopic.IsCache = mytopic.MsgCache;
                    newtopic.Note = mytopic.Note;

                    // Registering the command here lets later rows see its addresses during
                    // assignment and overlap checks.
                    newtopictemp.Add(newtopic);
                    mytopic.ABoxTopic = newtopic;
                }
                catch (Exception ex)
                {
                    // Any failed check marks the row FormatError and stores the exception text
                    // shown in the error grid.
                    mytopic.ErrorType = ExcelCmdError.FormatError;
                    mytopic.ErrorMsg = ex.Message;
                }
            }

            //检查Excel新增的同一个通信设备的指令名是否重复
            List<string> devtopicnames = new List<string>();
            // Runs only after all rows are built. The first row with a given name on a device
            // stays OK, and every later duplicate becomes OverrideName even though its addresses
            // were already reserved.
            foreach (ExcelTopic mytopic in topiclist)
            {
                if (mytopic.ErrorType == ExcelCmdError.OK)
                {
                    if (devtopicnames.Contains(mytopic.TopicName + "~~" + mytopic.DevName))
                    {
                        mytopic.ErrorType = ExcelCmdError.OverrideName; 
                        continue;
                    }
                    else
                    {
                        devtopicnames.Add(mytopic.TopicName + "~~" + mytopic.DevName);
                    }

                    // Matches against the existing configuration using the same device~~name order
                    // as devicetopic. A match becomes AlreadyName and inherits the old CmdID, so
                    // the replacement keeps its identity.
                    if (devicetopic.ContainsKey(mytopic.DevName + "~~" + mytopic.TopicName))
                    {
                        mytopic.ErrorType = ExcelCmdError.AlreadyName;
                        mytopic.ABoxTopic.CmdID = devicetopic[mytopic.DevName + "~~" + mytopic.TopicName].CmdID;
                    }
                }
            }
        }

        //获取Mqtt类型信息 
        private static string GetMqttObjType(ExcelTopic extopic)
        {
            // Builds the stored type string. Batch "INT16U" gives "INT16U[]", a 16-character
            // string gives "Char[16]", and single "INT32S" stays "INT32S". The export splits these
            // back apart.
            if (extopic.AddMode) return extopic.MqttType + "[]";
            else
            {
                if (extopic.MqttType == "Char[]") return "Char[" + extopic.MqttNum + "]";
                else return extopic.MqttType;
            }
        }

        //ABox对象地址解析 

        private static int AboxObjOffParse(List<ComTopic> totaltopic, ExcelTopic extopic)
        {
            // Chooses a start address in the M area for Bit rows or the D area otherwise. It tries
            // first just past the highest end address used, then the first gap large enough;
            // addresses below 10 are never handed out.
            int resoffset;
            try
            {
                // With no accepted commands yet, the first address is 10.
                if (totaltopic.Count > 0)
                {
                    int maxbitoffset = 0;
                    if (extopic.ObjFormat == "Bit")
                    {
                        foreach (ComTopic mytopic in totaltopic)
                        {
                            if (mytopic.ABoxObj == "M")
                            {
                                // Tracks the highest end address among accepted M-area commands of
                                // any device, since all devices share the gateway's address space.
                                if (mytopic.ABoxEndAdder > maxbitoffset)
                                {
                                    maxbitoffset = mytopic.ABoxEndAdder;
                                }
                            }
                        }
                        // When nothing ends above 9, this area starts at 10.
                        if (maxbitoffset <= 9)
                        {
                            resoffset = 10;
                        }
                        else
                        {
                            // This probe only measures how far a command of this type and count
                            // would reach if placed right after the current maximum.
                            ComTopic desctopic = new ComTopic();
                            desctopic.ABoxObj = "M";
                            desctopic.ObjFormat = "Bit";
                            desctopic.MqttType = GetMqttObjType(extopic);
                            desctopic.MqttNum = extopic.MqttNum.ToString();
                            desctopic.ABoxOffset = (maxbitoffset + 1).ToString();
                            // If the probe would pass the configured maximum address, the code
                            // searches instead for a gap between accepted commands.
                            if (desctopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> sorttopic = new List<ComTopic>();
                                ComTopic topictemp = new ComTopic();
                                topictemp.ABoxObj = "M";
                                topictemp.ObjFormat = "Bit";
                                // The placeholder ends at 9, so the first gap it opens starts at
                                // 10, never lower.
                                topictemp.ABoxOffset = "9";
                                topictemp.MqttType = "BOOL";
                                topictemp.MqttNum = "1";
                                sorttopic.Add(topictemp);
                                foreach (ComTopic mytopic in totaltopic)
                                {
                                    if (mytopic.ABoxObj == "M")
                                    {
                                        ComTopic tempcom = new ComTopic();
                                        tempcom.ABoxObj = mytopic.ABoxObj;
                                        tempcom.ObjFormat = mytopic.ObjFormat;
                                        tempcom.ABoxOffset = mytopic.ABoxOffset;
                                        tempcom.MqttType = mytopic.MqttType;
                                        tempcom.MqttNum = mytopic.MqttNum;
                                        sorttopic.Add(tempcom);
                                    }
                                }
                                // Sorted with ComTopic's own comparison. Copies are sorted so the
                                // shared list keeps its order.
                                sorttopic.Sort();
                                for (int i = 0; i < sorttopic.Count - 1; i++)
                                {
                                    // The gap is the next start minus this end. For example, an
                                    // end of 9 and a next start of 30 give 21; if NumABox is 5, 21
                                    // > 5 and address 10 is returned.
                                    int wordnum = sorttopic[i + 1].ABoxStartAdder - sorttopic[i].ABoxEndAdder;
                                    if (wordnum > desctopic.NumABox)
                                    {
                                        return sorttopic[i].ABoxEndAdder + 1;
                                    }
                                }
                                // This message, like every other error here, is replaced by the
                                // generic address error in the catch below.
                                throw new System.Exception("Abox对象空间不足"); 
                            }
                            else
                            {
                                resoffset = maxbitoffset + 1;
                            }
                        }
                    }
                    else
                    {
                        // Same search as the Bit branch, over the D area.
                        foreach (ComTopic mytopic in totaltopic)
                        {
                            if (mytopic.ABoxObj == "D")
                            {
                                if (mytopic.ABoxEndAdder > maxbitoffset)
                                {
                                    maxbitoffset = mytopic.ABoxEndAdder;
                                }
                            }
                        }
                        if (maxbitoffset <= 9)
                        {
                            resoffset = 10;
                        }
                        else
                        {
                            ComTopic desctopic = new ComTopic();
                            desctopic.ABoxObj = "D";
                            desctopic.ObjFormat = extopic.ObjFormat; 
                            desctopic.MqttType = GetMqttObjType(extopic);
                            desctopic.MqttNum = extopic.MqttNum.ToString();
                            desctopic.ABoxOffset = (maxbitoffset + 1).ToString();

                            if (desctopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> sorttopic = new List<ComTopic>();
                                ComTopic topictemp = new ComTopic();
                                topictemp.ABoxObj = "D";
                                topictemp.ObjFormat = "Word";
                                // The placeholder ends at 9 so that D-area gap searching also
                                // starts no lower than 10.
                                topictemp.ABoxOffset = "9";
                                topictemp.MqttType = "INT16U";
                                topictemp.MqttNum = "1";

                                sorttopic.Add(topictemp);

                                foreach (ComTopic mytopic in totaltopic)
                                {
                                    if (mytopic.ABoxObj == "D")
                                    {
                                        ComTopic tempcom = new ComTopic();
                                        tempcom.ABoxObj = mytopic.ABoxObj;
                                        tempcom.ObjFormat = mytopic.ObjFormat;
                                        tempcom.ABoxOffset = mytopic.ABoxOffset;
                                        tempcom.MqttType = mytopic.MqttType;
                                        tempcom.MqttNum = mytopic.MqttNum;
                                        sorttopic.Add(tempcom);
                                    }
                                }

                                sorttopic.Sort();
                                for (int ii = 0; ii < sorttopic.Count - 1; ii++)
                                {
                                    int wordnum = sorttopic[ii + 1].ABoxStartAdder - sorttopic[ii].ABoxEndAdder;
                                    if (wordnum > desctopic.NumABox)
                                    {
                                        return sorttopic[ii].ABoxEndAdder + 1;
                                    }
                                }
                                throw new System.Exception("Abox对象空间不足");
                            }
                            else
                            {
                                resoffset = maxbitoffset + 1;
                            }
                        }
                    }
                }
                else
                {
                    // Any exception inside, including running out of space, is reported only as
                    // this generic address error, which CheckTopicProperty stores as the row
                    // message.
                    resoffset = 10;
                }
            }
            catch (Exception)
            {
                throw new Exception("ABox地址处理错误");
            }
            return resoffset;
        }

        //ABox对象地址检查
        private static void AboxObjOffCheck(List<ComTopic> totaltopic, ExcelTopic extopic)
        {
            // This range check sits outside the try, so its message reaches the row without the
            // prefix added below.
            if (extopic.AboxOffset < 0 || extopic.AboxOffset > 99999) throw new Exception("ABox地址不符合规范");
            try
            {
                // With no accepted commands, any address in range is taken as is.
                if (totaltopic.Count > 0)
                {
                    
                    if (extopic.ObjFormat == "Bit")
                    {
                        // The probe measures the start and end addresses the requested command
                        // would occupy.
                        ComTopic desctopic = new ComTopic();
                        desctopic.ObjFormat = extopic.ObjFormat;
                        desctopic.MqttType = GetMqttObjType(extopic);
                        desctopic.MqttNum = extopic.MqttNum.ToString();
                        desctopic.ABoxOffset = extopic.AboxOffset.ToString();

                        foreach (ComTopic mytopic in totaltopic)
                        {
                            // Entries with a set Parent matching this row's device and command
                            // name are not compared with it.
                            if (mytopic.Parent != null && mytopic.Parent.DeviceName == extopic.DevName && mytopic.CmdName == extopic.TopicName)
                                continue;
                            if (mytopic.ABoxObj == "M")
                            {
                                // A conflict is found when the new start or the new end falls
                                // inside an existing M-area range, or the new range holds its start. For example, an existing range
                                // of 10 to 19 rejects a new command at 15 and one ending at 12.
                                if (mytopic.ABoxStartAdder <= desctopic.ABoxStartAdder && desctopic.ABoxStartAdder <= mytopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                if (desctopic.ABoxStartAdder <= mytopic.ABoxStartAdder && mytopic.ABoxStartAdder <= desctopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                if (mytopic.ABoxStartAdder <= desctopic.ABoxEndAdder && desctopic.ABoxEndAdder <= mytopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                            }
                        }
                    }
                    else
                    {
                        ComTopic desctopic = new ComTopic();
                        desctopic.ObjFormat = extopic.ObjFormat;
                        desctopic.MqttType = GetMqttObjType(extopic);
                        desctopic.MqttNum = extopic.MqttNum.ToString();
                        desctopic.ABoxOffset = extopic.AboxOffset.ToString();
                        foreach (ComTopic mytopic in totaltopic)
                        {
                            if (mytopic.Parent != null && mytopic.Parent.DeviceName == extopic.DevName && mytopic.CmdName == extopic.TopicName)
                                continue;
                            // Same overlap test as the Bit branch, against D-area commands only.
                            if (mytopic.ABoxObj == "D")
                            {
                                if (mytopic.ABoxStartAdder <= desctopic.ABoxStartAdder && desctopic.ABoxStartAdder <= mytopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                if (desctopic.ABoxStartAdder <= mytopic.ABoxStartAdder && mytopic.ABoxStartAdder <= desctopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                if (mytopic.ABoxStartAdder <= desctopic.ABoxEndAdder && desctopic.ABoxEndAdder <= mytopic.ABoxEndAdder)
                                {
                                    throw new System.Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception exp)
            {
                // Every overlap or conversion failure gets the bilingual data-processing prefix
                // followed by the original message.
                throw new Exception(MLanguage.Switch("数据处理错误：", "Data processing error: ") + exp.Message);
            }
        }
    }
}
