/*
 * Moves a gateway's monitored data-publishing commands between the in-memory device model and a
 * 17-column spreadsheet, in both directions. Export fills the rows of an embedded template and
 * turns internal codes such as "Thrift", "ValueChange" and array-typed data types into the sheet's
 * Chinese labels and separate type and count columns. Import does the reverse: it finds columns by
 * their header text and parses each row into an ExcelTopic21. CheckTopicProperty then validates
 * the row against its device's protocol and builds a ComTopic, assigning or checking a gateway
 * address through AboxObjOffParse or AboxObjOffCheck. Only after the user accepts any errors does
 * import clear every device's monitored commands and reload them from the sheet.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// All members are static and keep no state of their own; devices and commands are read from
    /// TopicParam, and import writes its result back onto those devices.
    /// </summary>
    public class TopicSheet21
    {
        private static DevTopic TopicParam { get { return AboxInfo21.Init.TopicParam; } }
        /// <summary>
        /// 导出Excel数据
        /// </summary>
        public static void ExportTopicList(string filepath)
        {

           // The template is read from the application's WPF resources through this relative pack
           // path, so it must be built into the assembly at that location.
           Uri fileUri = new Uri("BoxV2_02;component/Resource/TemplateFile/指令模板21.xlsx", UriKind.Relative);
            System.Windows.Resources.StreamResourceInfo resInfo = System.Windows.Application.GetResourceStream(fileUri);

            IWorkbook workbook = WorkbookFactory.Create(resInfo.Stream);
            ISheet sheet1 = workbook.GetSheetAt(0);
            // Row 0 of the template holds the headers, and row i receives command i-1, so the
            // template must already contain that many rows, each with cells 0 to 16.
            List<ComTopic> totaltopic = TopicParam.GetTotalMonitorTopic();
            for (int i = 1; i <= totaltopic.Count; i++)
            {
                ComTopic comtopic = totaltopic[i - 1];
                IRow row = sheet1.GetRow(i);
                // This column order must match the header texts that ImportTopicList searches for,
                // so a file written here can be imported again.
                row.GetCell(0).SetCellValue(comtopic.Parent.DeviceName);
                row.GetCell(1).SetCellValue(comtopic.CmdName);
                row.GetCell(2).SetCellValue(comtopic.ObjFormat);
                row.GetCell(3).SetCellValue(comtopic.ShowObjName);
                row.GetCell(4).SetCellValue(Convert.ToDouble(comtopic.ShowOffsetNum));
                row.GetCell(5).SetCellValue(comtopic.ABoxStartAdder);
                // Array types are split into a base type and a count: "INT16U[]" with MqttNum 8 is
                // written as INT16U, 批量添加, 8. GetMqttObjType rebuilds the combined form on import.
                if (comtopic.MqttType.Contains("[]"))
                {
                    row.GetCell(6).SetCellValue(comtopic.MqttType.Replace("[]", ""));
                    row.GetCell(7).SetCellValue("批量添加");
                    row.GetCell(8).SetCellValue(Convert.ToInt32(comtopic.MqttNum));
                }
                else
                {
                    row.GetCell(7).SetCellValue("单个添加");
                    // Strings carry their length inside the type, so "Char[16]" is written as
                    // Char[], single add, count 16; every other scalar type gets count 1.
                    if (comtopic.MqttType.Contains("Char"))
                    {
                        row.GetCell(6).SetCellValue("Char[]");
                        row.GetCell(8).SetCellValue(Convert.ToInt32(comtopic.MqttType.Replace("Char[", "").Replace("]", "")));
                    }
                    else
                    {
                        row.GetCell(6).SetCellValue(comtopic.MqttType);
                        row.GetCell(8).SetCellValue(1);
                    }
                }
                // Only "Thrift" becomes 应答模式 and every other mode is written as 高性能; import reads
                // anything other than 应答模式 back as "Efficient".
                if (comtopic.PublishMode == "Thrift")
                    row.GetCell(9).SetCellValue("应答模式");
                else
                    row.GetCell(9).SetCellValue("高性能");
                // A trigger mode other than these three leaves column 10 with whatever the
                // template holds.
                if (comtopic.Triggermode == "ValueChange")
                    row.GetCell(10).SetCellValue("值改变");
                else if (comtopic.Triggermode == "Condition")
                    row.GetCell(10).SetCellValue("满足条件");
                else if (comtopic.Triggermode == "FixTime")
                    row.GetCell(10).SetCellValue("固定时间");
                // SizeRelation codes 1 to 5 become the condition labels that import maps back to
                // the same codes; an unknown code is written as 小于, the label for code 1.
                switch (comtopic.SizeRelation)
                {
                    case "1":
                        row.GetCell(11).SetCellValue("小于");
                        break;
                    case "2":
                        row.GetCell(11).SetCellValue("在范围内");
                        break;
                    case "3":
                        row.GetCell(11).SetCellValue("大于");
                        break;
                    case "4":
                        row.GetCell(11).SetCellValue("不等于");
                        break;
                    case "5":
                        row.GetCell(11).SetCellValue("超出范围");
                        break;
                    default:
                        row.GetCell(11).SetCellValue("小于");
                        break;
                }
                // Min, max and interval are stored on ComTopic as strings and converted here, so a
                // non-numeric value throws and ends the export before any file is written.
                row.GetCell(12).SetCellValue(Convert.ToDouble(comtopic.Minvalue));
                row.GetCell(13).SetCellValue(Convert.ToDouble(comtopic.Maxvalue));
                row.GetCell(14).SetCellValue(Convert.ToDouble(comtopic.Intervaltime));
                if (comtopic.IsCache)
                    row.GetCell(15).SetCellValue("是");
                else
                    row.GetCell(15).SetCellValue("否");
                row.GetCell(16).SetCellValue(comtopic.Note);

            }
            //生成文件
            FileStream file = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite);
            // The target file is created or truncated only after every row is filled, so a failing
            // row leaves an existing file untouched.
            workbook.Write(file);
            file.Close();

        }
        /// <summary>
        /// 导入Excel数据
        /// </summary>
        public static bool ImportTopicList(string filepath)
        {
            // Returns false only when the user cancels in the error dialog; structural problems,
            // such as a missing header row, a missing required column or no usable rows, throw
            // instead.
            IWorkbook workbook;
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            ISheet sheet1 = workbook.GetSheetAt(0);
            IRow firstRow = sheet1.GetRow(0);
            if (firstRow == null)
                throw new Exception("首行对应的标题不存在！");

            // -2 marks a header that was not found. Each index is taken from the header cell's own
            // ColumnIndex, so columns may appear in any order and unknown columns are ignored.
            int devindex = -2;
            int topicindex = -2;
            int objformatindex = -2;
            int showobjindex = -2;
            int showoffindex = -2;
            int aboxoffindex = -2;
            int mqtttypeindex = -2;
            int addmodeindex = -2;
            int mqttnumindex = -2;
            int pubmodeindex = -2;
            int triggerindex = -2;
            int conditionindex = -2;
            int minvalueindex = -2;
            int maxvalueindex = -2;
            int intervalindex = -2;
            int cacheindex = -2;
            int noteindex = -2;
            bool findaddtype = false;
            for (int i = 0; i < firstRow.Cells.Count; i++)
            {
                ICell cell = firstRow.Cells[i];
                // Non-text header cells are skipped, and a header that appears twice keeps the
                // index of its later occurrence.
                if (cell.CellType != CellType.String) continue;
                string strvalue = cell.StringCellValue.Trim();
                if (strvalue == "通信设备") devindex = cell.ColumnIndex;
                else if (strvalue == "指令名称") topicindex = cell.ColumnIndex;
                else if (strvalue == "数据规格") objformatindex = cell.ColumnIndex;
                else if (strvalue == "数据对象") showobjindex = cell.ColumnIndex;
                else if (strvalue == "起始地址") showoffindex = cell.ColumnIndex;
                else if (strvalue == "Abox地址") aboxoffindex = cell.ColumnIndex;
                else if (strvalue == "数据类型") mqtttypeindex = cell.ColumnIndex;
                else if (strvalue == "添加方式") addmodeindex = cell.ColumnIndex;
                else if (strvalue == "数据个数") mqttnumindex = cell.ColumnIndex;
                else if (strvalue == "发布模式") pubmodeindex = cell.ColumnIndex;
                else if (strvalue == "触发方式") triggerindex = cell.ColumnIndex;
                else if (strvalue == "触发条件") conditionindex = cell.ColumnIndex;
                else if (strvalue == "最小值") minvalueindex = cell.ColumnIndex;
                else if (strvalue == "最大值") maxvalueindex = cell.ColumnIndex;
                else if (strvalue == "发布间隔") intervalindex = cell.ColumnIndex;
                else if (strvalue == "消息缓存") cacheindex = cell.ColumnIndex;
                else if (strvalue == "备注") noteindex = cell.ColumnIndex;
            }
            if (devindex < 0) throw new Exception("缺少列信息“通信设备”!");
            if (topicindex < 0) throw new Exception("缺少列信息“指令名称”!");
            if (objformatindex < 0) throw new Exception("缺少列信息“数据规格”!");
            if (showobjindex < 0) throw new Exception("缺少列信息“数据对象”!");
            if (showoffindex < 0) throw new Exception("缺少列信息“起始地址”!");
            if (aboxoffindex < 0) throw new Exception("缺少列信息“Abox地址”!");
            if (mqtttypeindex < 0) throw new Exception("缺少列信息“数据类型”!");
            // The add-mode column is the only optional one; without it, the mode is inferred from
            // the data count further down.
            if (addmodeindex >= 0) findaddtype = true;
            if (mqttnumindex < 0) throw new Exception("缺少列信息“数据个数”!");
            if (pubmodeindex < 0) throw new Exception("缺少列信息“发布模式”!");
            if (triggerindex < 0) throw new Exception("缺少列信息“触发方式”!");
            if (conditionindex < 0) throw new Exception("缺少列信息“触发条件”!");
            if (minvalueindex < 0) throw new Exception("缺少列信息“最小值”!");
            if (maxvalueindex < 0) throw new Exception("缺少列信息“最大值”!");
            if (intervalindex < 0) throw new Exception("缺少列信息“发布间隔”!");
            if (cacheindex < 0) throw new Exception("缺少列信息“消息缓存”!");
            if (noteindex < 0) throw new Exception("缺少列信息“备注”!");

            //检查格式是否有问题
            List<ExcelTopic21> totaltopic = new List<ExcelTopic21>();
            // LastRowNum is zero-based, so this walks every row after the header, including the
            // last one.
            for (int i = 1; i <= sheet1.LastRowNum; i++)
            {
                // A row that throws while it is read, for example because a cell holds text where
                // a number is expected, stops at that point; an entry already added stays in the
                // list with the fields it had so far and the exception's message as its ErrorMsg.
                ExcelTopic21 extopic = null;
                try
                {
                    IRow currentrow = sheet1.GetRow(i);
                    // Rows with fewer than three non-empty cells are treated as blank and are
                    // dropped without creating any error entry.
                    int notemptycounter = 0;
                    foreach (ICell cell in currentrow.Cells)
                    {
                        if (!string.IsNullOrEmpty(cell.ToString())) notemptycounter += 1;
                    }
                    if (notemptycounter < 3) continue;
                    //校验每行数据
                    extopic = new ExcelTopic21
                    {
                        RowIndex = i+1
                    };
                    // The entry is added before any parsing, so a row rejected by a later continue
                    // still reaches the error list with its ErrorMsg and its 1-based sheet row
                    // number.
                    totaltopic.Add(extopic);

                    //通信设备取值，文本或者数字
                    if (currentrow.GetCell(devindex).CellType == CellType.String)
                        extopic.DevName = currentrow.GetCell(devindex).StringCellValue;
                    else if (currentrow.GetCell(devindex).CellType == CellType.Numeric)
                        extopic.DevName = currentrow.GetCell(devindex).NumericCellValue.ToString();
                    else
                    {
                        extopic.ErrorMsg = "设备名称格式异常！";
                        continue;
                    }
                    // As with the device name, a numeric cell is accepted and turned into text, so
                    // a command named 12 is read as "12".
                    if (currentrow.GetCell(topicindex).CellType == CellType.String)
                        extopic.TopicName = currentrow.GetCell(topicindex).StringCellValue;
                    else if (currentrow.GetCell(topicindex).CellType == CellType.Numeric)
                        extopic.TopicName = currentrow.GetCell(topicindex).NumericCellValue.ToString();
                    else
                    {
                        extopic.ErrorMsg = "指令名称格式异常！";
                        continue;
                    }
                    //数据规格
                    extopic.ObjFormat = currentrow.GetCell(objformatindex).StringCellValue;
                    extopic.ShowObjName = currentrow.GetCell(showobjindex).StringCellValue;
                    // ShowObjOffset stays a double so that a fractional address such as 12.3
                    // survives until the Increment check in CheckTopicProperty.
                    extopic.ShowObjOffset = currentrow.GetCell(showoffindex).NumericCellValue;
                    // An empty gateway-address cell is stored as -1, which CheckTopicProperty
                    // takes as a request to allocate the address automatically.
                    if (string.IsNullOrEmpty(currentrow.GetCell(aboxoffindex).ToString()))
                        extopic.AboxOffset = -1;
                    else
                        extopic.AboxOffset = (int)currentrow.GetCell(aboxoffindex).NumericCellValue;
                    extopic.MqttType = currentrow.GetCell(mqtttypeindex).StringCellValue;
                    // The cast truncates, so a count of 3.7 becomes 3.
                    extopic.MqttNum = (int)currentrow.GetCell(mqttnumindex).NumericCellValue;
                    // When the column is present, any text other than 批量添加 means single add and
                    // forces the count to 1. Without the column, a count of 1 means single add and
                    // any other count means batch add.
                    if (findaddtype)
                    {
                        if (currentrow.GetCell(addmodeindex).StringCellValue == "批量添加")
                            extopic.AddMode = true;
                        else
                        {
                            extopic.AddMode = false;
                            extopic.MqttNum = 1;
                        }
                    }
                    else
                    {
                        if (extopic.MqttNum == 1) extopic.AddMode = false;
                        else extopic.AddMode = true;
                    }
                    // Char[] is always single add. Its count is read again from the sheet because
                    // the branch above may have reset it to 1; for strings, the count is the
                    // character length.
                    if (extopic.MqttType == "Char[]")
                    {
                        extopic.AddMode = false;
                        extopic.MqttNum = (int)currentrow.GetCell(mqttnumindex).NumericCellValue;
                    }

                    // Any publish-mode text other than 应答模式, including an empty cell, becomes
                    // "Efficient".
                    if (currentrow.GetCell(pubmodeindex).StringCellValue == "应答模式")
                        extopic.PubMode = "Thrift";
                    else
                        extopic.PubMode = "Efficient";
                    if (currentrow.GetCell(triggerindex).StringCellValue == "值改变")
                        extopic.Trigger = "ValueChange";
                    else if (currentrow.GetCell(triggerindex).StringCellValue == "满足条件")
                        extopic.Trigger = "Condition";
                    else if (currentrow.GetCell(triggerindex).StringCellValue == "固定时间")
                        extopic.Trigger = "FixTime";
                    else
                    {
                        extopic.ErrorMsg = "触发方式取值异常！";
                        continue;
                    }

                    //check valie
                    if (!extopic.AddMode && extopic.PubMode == "Thrift" && extopic.Trigger == "FixTime")
                    {
                        extopic.ErrorMsg = "添加方式与发布模式匹配异常！";
                        continue;
                    }
                    if (extopic.AddMode && extopic.PubMode == "Efficient" && extopic.Trigger == "Condition")
                    {
                        extopic.ErrorMsg = "添加方式与发布模式匹配异常！";
                        continue;
                    }
                    if (extopic.Trigger == "Condition")
                    {
                        // The labels map to the same codes the export writes. An unknown label
                        // sets ErrorMsg but, unlike the earlier checks, does not skip the rest of
                        // the row, so min, max and the remaining fields are still read.
                        switch (currentrow.GetCell(conditionindex).StringCellValue)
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
                        // Bounds are read only for condition triggers; a text cell in either
                        // column throws here, and the catch below ends the row.
                        extopic.MinValue = (double)currentrow.GetCell(minvalueindex).NumericCellValue;
                        extopic.MaxValue = (double)currentrow.GetCell(maxvalueindex).NumericCellValue;
                    }
                    else
                    {
                        // For non-condition triggers, code 1 and zero bounds are stored whatever
                        // the sheet holds in those columns.
                        extopic.Condition = "1";
                        extopic.MinValue = 0;
                        extopic.MaxValue = 0;
                    }

                    // The interval is truncated to an int, so 0.5 becomes 0, which
                    // CheckTopicProperty rejects.
                    extopic.Interval = (int)currentrow.GetCell(intervalindex).NumericCellValue;
                    // Only the exact text 是 enables caching; any other value, including a blank
                    // cell, disables it.
                    if (currentrow.GetCell(cacheindex).ToString() == "是")
                        extopic.MsgCache = true;
                    else
                        extopic.MsgCache = false;
                    extopic.Note = currentrow.GetCell(noteindex).ToString();
                    // ErrorType becomes OK only if no step set ErrorMsg; otherwise it keeps the
                    // value it had when the entry was created.
                    if (string.IsNullOrEmpty(extopic.ErrorMsg))
                        extopic.ErrorType = ExcelCmdError.OK;
                }
                catch (Exception e)
                {
                    if (extopic != null)
                        extopic.ErrorMsg = e.Message;
                }
            }
            //检查每条数据项是否合法
            CheckTopicProperty(totaltopic);

            // The count includes rows rejected while parsing, so this throws only when no row had
            // at least three filled cells.
            if (totaltopic.Count < 1) throw new Exception("满足条件的指令不存在！");
            List<ExcelTopic21> errextopics = new List<ExcelTopic21>();
            List<ExcelTopic21> pastextopics = new List<ExcelTopic21>();
            List<ExcelTopic21> oktopics = new List<ExcelTopic21>();
            // Entries are split three ways. OK entries become new commands. AlreadyName entries
            // keep the ID of the existing command with the same device and name. Everything else,
            // such as parse errors, FormatError and OverrideName duplicates, is shown to the user
            // and left out.
            foreach (ExcelTopic21 topic in totaltopic)
            {
                if (topic.ErrorType == ExcelCmdError.OK)
                    oktopics.Add(topic);
                else if (topic.ErrorType == ExcelCmdError.AlreadyName)
                    pastextopics.Add(topic);
                else
                    errextopics.Add(topic);
            }
            //如果存在异常对象，显示异常对象，选择是否继续
            if(errextopics.Count>0)
            {
                // Cancelling here returns before any device is touched, so the current
                // configuration stays as it is.
                UI.DevConfig.DevSet21.N02DATAMonit.S03TotalTopic.MsgResult showmsg =
                    UI.DevConfig.DevSet21.N02DATAMonit.S03TotalTopic.ErrorMsgGrid.Show(errextopics);
                if (showmsg == UI.DevConfig.DevSet21.N02DATAMonit.S03TotalTopic.MsgResult.CanCel)
                    return false;
            }

            //复制当前数据
            List<ComDevice> totaldev = TopicParam.GetTotalDevice();
            // Device names are used as keys, so two devices with the same name make Add throw.
            // Clearing every MonitorTopicGroup means the import replaces all monitored commands,
            // including those whose rows were rejected or absent from the sheet.
            Dictionary<string, ComDevice> devdic = new Dictionary<string, ComDevice>();
            foreach (ComDevice dev in totaldev)
            {
                devdic.Add(dev.DeviceName, dev);
                dev.MonitorTopicGroup.Clear();
            }
            //存在指令直接使用原始指令编号
            foreach (ExcelTopic21 topic in pastextopics)
            {
                // These entries reuse the CmdID of the existing command with the same device and
                // name, which CheckTopicProperty copied onto the new ComTopic.
                devdic[topic.DevName].MonitTopicAdd(topic.ABoxTopic);
            }
            //插入新指令
            foreach (ExcelTopic21 topic in oktopics)
            {
                // New commands get fresh IDs from TopicParam, one at a time in sheet order.
                topic.ABoxTopic.CmdID = TopicParam.CreateNewTopicCmdId();
                devdic[topic.DevName].MonitTopicAdd(topic.ABoxTopic);
            }

            MsgHint.Show(MLanguage.Switch("导入指令文件成功，启动数据监控后生效！", 
                "The topic file is imported successfully, and it will take effect after starting the data monitoring!"));
            return true;
        }
        /// <summary>
        /// 最大点位检查
        /// </summary>
        private static void CheckMaxValueRange(PlcObject plcobj,ExcelTopic21 topic)
        {
            // ObjOffset is the protocol-side address, either produced by GetPlcObjOff or copied
            // unchanged for DB objects. Example: with ValueMin 0 and ValueMax 99, offset 95 with
            // ObjNumber 5 ends at 99 and passes, while ObjNumber 6 ends at 100 and throws.
            if (topic.ObjOffset < plcobj.ValueMin)
                throw new Exception("数据对象起始地址超过范围");
            if (topic.ObjOffset + topic.ObjNumber - 1 > plcobj.ValueMax)
                throw new Exception("数据对象结束地址超过范围");
        }
        private static double GetPlcObjOff(PlcObject plcobj,ExcelTopic21 topic)
        {
            // Converts the sheet's start address using the object's display base, then shifts it
            // so that the object's StartValue lines up with ValueMin.
            string showoff = PrtolNode.SysConvert(topic.ShowObjOffset.ToString(), plcobj.ViewPower);
            if(string.IsNullOrEmpty(showoff))
            {
                throw new Exception("起始地址解析失败！");
            }
            string startvalue = plcobj.StartValue.Trim();
            if (string.IsNullOrEmpty(startvalue)) startvalue = "0";
            // A blank StartValue counts as 0. Example: a converted offset of "20" with ValueMin
            // 100 gives 120.
            if(startvalue == "0")
            {
                return Convert.ToDouble(showoff) + Convert.ToDouble(plcobj.ValueMin);
            }
            else
            {
                // Example: with StartValue converting to "10", offset "20" and ValueMin 100, the
                // result is 20 - 10 + 100 = 110. Convert.ToInt64 throws if either converted string
                // is not a whole number.
                string showoffstart = PrtolNode.SysConvert(startvalue, plcobj.ViewPower);
                long showoffdelta = Convert.ToInt64(showoff) - Convert.ToInt64(showoffstart);
                long resultstart = showoffdelta + Convert.ToInt64(plcobj.ValueMin);
                return Convert.ToDouble(resultstart);
            }

        }

        /// <summary>
        /// Validates each parsed entry against its device's protocol, builds the ComTopic it will
        /// become, and then marks duplicates. Failures are caught per entry and stored as
        /// FormatError with the exception text, so one bad row never stops the others.
        /// </summary>
        private static void CheckTopicProperty(List<ExcelTopic21> topiclist)
        {
            List<ComDevice> totaldev = TopicParam.GetTotalDevice();
            //导入Excel之前指令的值，用这些值作为已知条件检查，检查完整之后再放回去
            List<ComTopic> comtopic=TopicParam.GetTotalMonitorTopic();
            // totalTopic starts empty and collects the ComTopic of each entry accepted so far, so
            // address allocation and overlap checks compare only against earlier rows of this same
            // import.
            List<ComTopic> totalTopic = new List<ComTopic>();
            Dictionary<string, ComTopic> topicsdic = new Dictionary<string, ComTopic>();
            foreach (ComTopic topic in comtopic)
            {
                // Existing commands are keyed as device~~command so that the final pass can
                // recognise rows naming an existing command; a repeated key among them makes Add
                // throw.
                topicsdic.Add(topic.Parent.DeviceName+ "~~" + topic.CmdName, topic);
            }
            foreach (ExcelTopic21 topic in topiclist)
            {
                // Only entries whose ErrorType is OK after parsing are checked here; all other entries
                // keep the state they had after parsing.
                if (topic.ErrorType != ExcelCmdError.OK) continue;
                try
                {
                    ComDevice thisdev = null;
                    foreach (ComDevice dev in totaldev)
                    {
                        if (dev.DeviceName == topic.DevName)
                        {
                            thisdev = dev;
                            break;
                        }
                    }
                    if (thisdev == null) throw new Exception("通信设备名称不匹配");
                    if (string.IsNullOrEmpty(topic.TopicName)) throw new Exception(MLanguage.Switch("指令名称为空",""));
                    if (!StringFormat.IsChineseName03(topic.TopicName)) throw new Exception("指令名称有非法字符");
                    // The limit applies to GetByteLength, not to the character count.
                    if (StringFormat.GetByteLength(topic.TopicName) > 20) throw new Exception("指令名称过长");
                    //通讯协议
                    PlcObjFormat plcobjformat = null;
                    // The sheet's data format must match one of the format names in the protocol
                    // loaded from the device's protocol file.
                    PlcComProtocol plccomprotoco = PlcComm.Init.GetPlcComProtocol(thisdev.ProtocolFileName);
                    foreach (PlcObjFormat format in plccomprotoco.DataFormat)
                    {
                        if (format.FormatName == topic.ObjFormat)
                        {
                            plcobjformat = format;
                            break;
                        }
                    }
                    if (plcobjformat == null) throw new Exception("数据规格不匹配");
                    //正式数据发生改变
                    PlcObject objsource = null;
                    // A name made of DB followed by digits, such as DB12, is kept as written and
                    // uses the protocol's DB object with its offset unchanged. Any other name must
                    // equal an ObjectName; it is replaced by that object's MapObjectName, and its
                    // offset is shifted by GetPlcObjOff.
                    if (topic.ShowObjName.Contains("DB") && StringFormat.IsNumber(topic.ShowObjName.Replace("DB", "")))
                    {
                        objsource = plcobjformat.GetContainDB();
                        topic.ObjName = topic.ShowObjName;
                        topic.ObjOffset = topic.ShowObjOffset;
                    }
                    else
                    {
                        foreach (PlcObject obj in plcobjformat.PlcObjectList)
                        {
                            if (obj.ObjectName == topic.ShowObjName)
                            {
                                objsource = obj;
                                topic.ObjName = objsource.MapObjectName;
                                topic.ObjOffset = GetPlcObjOff(objsource, topic);
                                break;
                            }
                        }
                    }
                    if (objsource == null) throw new Exception("数据对象不匹配");
                    //如果是用户自定义的进制信息，需要把显示偏移量转换为十进制
                    if (objsource.ViewPower == "10")
                    {
                        // Base 10 needs no conversion; other bases go through SysConvert to
                        // produce ShowDecOffset.
                        topic.ShowDecOffset = topic.ShowObjOffset;
                    }
                    else
                    {
                        topic.ShowDecOffset = Convert.ToDouble(PrtolNode.SysConvert(topic.ShowObjOffset.ToString(), objsource.ViewPower));
                    }

                    //数据类型
                    if (topic.MqttType != "BOOL" && topic.MqttType != "INT8U" && topic.MqttType != "INT8S" 
                        && topic.MqttType != "INT16U" && topic.MqttType != "INT16S" && topic.MqttType != "INT32U" 
                        && topic.MqttType != "INT32S" && topic.MqttType != "INT64S" && topic.MqttType != "Float" 
                        && topic.MqttType != "Double" && topic.MqttType != "Char[]") throw new Exception("数据类型不规范");
                    if (topic.MqttNum < 1) throw new Exception("数据个数不规范");
                    // A negative decimal start is always rejected. The finer range check that
                    // follows runs only when the object's ValueMax is non-zero.
                    if (0 > topic.ShowDecOffset ) throw new Exception("数据对象起始地址超范围");
                    //如果是最大值配置，那么需要校验插入值的范围
                    if (objsource.ValueMax != 0) CheckMaxValueRange(objsource, topic);
                    //数据规格和数据类型的关联
                    if (topic.ObjFormat == "Bit" && topic.MqttType != "BOOL") throw new Exception("数据规格与数据类型不匹配");
                    // Types must fit the format's width: Bit takes only BOOL, Word excludes the
                    // 8-bit types, and DWord excludes the 8-bit and 16-bit types.
                    if (topic.ObjFormat == "Word")
                    {
                        if (topic.MqttType == "INT8U" || topic.MqttType == "INT8S")
                        throw new Exception("数据规格与数据类型不匹配");
                    }
                    if (topic.ObjFormat == "DWord")
                    {
                        if (topic.MqttType == "INT8U" || topic.MqttType == "INT8S" || topic.MqttType == "INT16U" || topic.MqttType == "INT16S")
                            throw new Exception("数据规格与数据类型不匹配");
                    }
                    // Answer mode can never use a fixed-time trigger, batch add can never use a
                    // condition trigger, and a condition needs MinValue to be no greater than
                    // MaxValue.
                    if (topic.PubMode == "Thrift" && topic.Trigger == "FixTime") throw new Exception("发布模式与触发方式不匹配");
                    if (topic.AddMode && topic.Trigger == "Condition") throw new Exception("批量添加时不允许配置满足条件触发");
                    if (topic.Trigger == "Condition" && topic.MinValue > topic.MaxValue) throw new Exception("最大值小于最小值");
                    if (topic.Interval < 1) throw new Exception("发布间隔取值不规范");
                    //如果为西门子设备，特殊类型需要修正
                    if(plccomprotoco.FileName.ToUpper().Contains("SIEMENS") && topic.MqttType!= "Char[]")
                    {
                        // For protocol files whose name contains SIEMENS in any case, Word must be
                        // a 16-bit integer and DWord must be a 32-bit integer or Float; Char[] is
                        // exempt from this check.
                        if(topic.ObjFormat == "Word")
                        {
                            if(topic.MqttType!= "INT16U" && topic.MqttType !="INT16S")
                            {
                                throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!",
                                    "Siemens device data types do not match"));
                            }
                        }
                        else if(topic.ObjFormat== "DWord")
                        {
                            if(topic.MqttType != "INT32U" && topic.MqttType != "INT32S" && topic.MqttType!= "Float")
                            {
                                throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!",
                                    "Siemens device data types do not match"));
                            }
                        }
                    }
                    //不自动分配情况下评估地址可用性
                    //自动分配情况下，评估可用性，计算地址
                    if (topic.AboxOffset == -1)
                        topic.AboxOffset = AboxObjOffParse(totalTopic, topic);
                    else
                        AboxObjOffCheck(totalTopic, topic);
                    //创建指令
                    ComTopic newtopic = new ComTopic();
                    // By this point AboxOffset holds either an address allocated after the earlier
                    // rows of this import or a user-given address already checked against them.
                    newtopic.CmdName = topic.TopicName;
                    // Read-only protocol objects produce RO commands; all others produce RW
                    // commands.
                    if (objsource.ReadOnly) newtopic.CmdType = "RO";
                    else newtopic.CmdType = "RW";

                    newtopic.ObjFormat = topic.ObjFormat;
                    newtopic.ObjName = topic.ObjName;
                    newtopic.ShowObj = topic.ShowObjName + "-" + topic.ShowObjOffset.ToString();
                    string resumoffset = topic.ObjOffset.ToString();
                    // For objects whose Increment is 0.1, offsets keep one decimal place: 12
                    // becomes "12.0" and the display name M-12 becomes M-12.0, while 12.3 is kept
                    // as it is. For all other objects, a fractional offset throws.
                    if (objsource.Increment == 0.1)
                    {
                        if (resumoffset.Contains("."))
                        {
                            newtopic.ObjOffset = resumoffset;
                        }
                        else
                        {
                            newtopic.ObjOffset = resumoffset + ".0";
                            newtopic.ShowObj += ".0";
                        }
                    }
                    else
                    {
                        if (resumoffset.Contains(".")) throw new Exception("起始地址不符合协议规范！");
                        newtopic.ObjOffset = resumoffset;
                    }

                    // Bit commands go to the gateway's M area and all others to the D area; the
                    // address helpers search only the matching area.
                    if (topic.ObjFormat == "Bit")
                        newtopic.ABoxObj = "M";
                    else
                        newtopic.ABoxObj = "D";
                    newtopic.ABoxOffset = topic.AboxOffset.ToString();
                    // MqttType is rebuilt in the stored form that the export later splits into
                    // type and count.
                    newtopic.MqttType = GetMqttObjType(topic);
                    newtopic.MqttNum = topic.MqttNum.ToString();
                    newtopic.PublishMode = topic.PubMode;
                    newtopic.Triggermode = topic.Trigger;
                    newtopic.SizeRelation = topic.Condition;
                    newtopic.Intervaltime = topic.Interval.ToString();
                    newtopic.Maxvalue = topic.MaxValue.ToString();
                    newtopic.Minvalue = topic.MinValue.ToString();
                    newtopic.IsCache = topic.MsgCache;
                    newtopic.Note = topic.Note;
                    newtopic.ALiID = "";
                    // The command is added before the next entry is checked, so its address range
                    // blocks later allocations and overlaps.
                    totalTopic.Add(newtopic);
                    // ImportTopicList later attaches ABoxTopic to the device, so only entries that
                    // reach this line have one.
                    topic.ABoxTopic = newtopic;
                }
                catch (Exception e)
                {
                    // Any failure above, including address errors, turns the entry into a
                    // FormatError whose message is shown in the error dialog.
                    topic.ErrorType = ExcelCmdError.FormatError;
                    topic.ErrorMsg =e.Message;
                }
            }


            // Among OK entries, the first row for a device and command pair wins, and later rows
            // for the same pair become OverrideName. An OK row naming an existing command becomes
            // AlreadyName and takes that command's CmdID.
            List<string> excelnames = new List<string>();
            foreach (ExcelTopic21 topic in topiclist)
            {
                if(topic.ErrorType == ExcelCmdError.OK)
                {
                    if (excelnames.Contains(topic.TopicName + "~~" + topic.DevName)) 
                    {
                        topic.ErrorType = ExcelCmdError.OverrideName;
                        continue;
                    }
                    excelnames.Add(topic.TopicName + "~~" + topic.DevName);

                    if (topicsdic.ContainsKey(topic.DevName + "~~" + topic.TopicName))
                    {
                        topic.ErrorType = ExcelCmdError.AlreadyName;
                        topic.ABoxTopic.CmdID = topicsdic[topic.DevName + "~~" + topic.TopicName].CmdID;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the export split: batch INT16U gives "INT16U[]", single Char[] with count 16
        /// gives "Char[16]", and a single scalar keeps its plain name.
        /// </summary>
        private static string GetMqttObjType(ExcelTopic21 extopic)
        {
            if (extopic.AddMode) return extopic.MqttType + "[]";
            else
            {
                if (extopic.MqttType == "Char[]") return "Char[" + extopic.MqttNum.ToString() + "]";
                else
                    return extopic.MqttType;
            }
        }
        //解析Abox地址，以集合中已有对象为依据（不检查可用性直接返回）
        private static int AboxObjOffParse(List<ComTopic> totaltopic,ExcelTopic21 extopic)
        {
            // Finds a start address in the M area for Bit commands, or the D area otherwise, based
            // on the commands in totaltopic. The first address handed out is 10, returned when the
            // list is empty or nothing in the area ends beyond 9.
            int currentoffset;
            try
            {
                if (totaltopic.Count > 0)
                {
                    if (extopic.ObjFormat == "Bit")
                    {
                        int maxvalue = 0;
                        foreach(ComTopic comtopic in totaltopic)
                        {
                            if (comtopic.ABoxObj == "M" && comtopic.ABoxEndAdder > maxvalue)
                            {
                                maxvalue = comtopic.ABoxEndAdder;
                            }
                        }
                        // Example: if the highest D end address is 25, the candidate start is 26.
                        // It is used directly unless the new command would end past
                        // LoadParam.Init.ABoxMaxAddr.
                        if(maxvalue <= 9)
                        {
                            currentoffset = 10;
                        }
                        else
                        {
                            // A temporary ComTopic lets ABoxEndAdder and NumABox work out how many
                            // addresses the new command would occupy from the candidate start.
                            ComTopic tmptopic = new ComTopic();
                            tmptopic.ABoxObj = "M";
                            tmptopic.ObjFormat = "Bit";
                            tmptopic.MqttType = GetMqttObjType(extopic);
                            tmptopic.MqttNum = extopic.MqttNum.ToString();
                            tmptopic.ABoxOffset = (maxvalue + 1).ToString();
                            if(tmptopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                // When appending would overflow, the area is searched for a gap.
                                // Copies of the existing commands plus a one-address entry at 9
                                // are sorted by ComTopic's own ordering, and the first neighbour
                                // pair whose distance exceeds the command's size gives a start
                                // just after the lower one. Example: one ends at 30 and the next
                                // starts at 40, so blank is 10, and a size of 5 returns 31.
                                List<ComTopic> tmptopics = new List<ComTopic>();
                                ComTopic headtopic = new ComTopic();
                                headtopic.ABoxObj = "M";
                                headtopic.ObjFormat = "Bit";
                                headtopic.ABoxOffset = "9";
                                headtopic.MqttType = "BOOL";
                                headtopic.MqttNum = "1";
                                tmptopics.Add(headtopic);
                                foreach(ComTopic otop in totaltopic)
                                {
                                    if(otop.ABoxObj == "M")
                                    {
                                        ComTopic newtop = new ComTopic();
                                        newtop.ABoxObj = otop.ABoxObj;
                                        newtop.ObjFormat = otop.ObjFormat;
                                        newtop.ABoxOffset = otop.ABoxOffset;
                                        newtop.MqttType = otop.MqttType;
                                        newtop.MqttNum = otop.MqttNum;
                                        tmptopics.Add(newtop);
                                    }
                                }
                                tmptopics.Sort();
                                for(int i=0;i<tmptopics.Count-1;i++)
                                {
                                    int blank = tmptopics[i + 1].ABoxStartAdder - tmptopics[i].ABoxEndAdder;
                                    if(blank > tmptopic.NumABox)
                                    {
                                        currentoffset = tmptopics[i].ABoxEndAdder + 1;
                                        return currentoffset;
                                    }
                                }
                                // When no gap is found, this error is raised and then replaced by
                                // the generic message in the catch below.
                                throw new Exception("Abox对象空间不足");
                            }
                            else
                            {
                                currentoffset = maxvalue + 1;
                            }
                        }

                    }
                    else
                    {
                        // The D branch mirrors the M branch, but its entry at 9 is a Word INT16U
                        // and the temporary command keeps the row's own format for the size
                        // calculation.
                        int maxvalue = 0;
                        foreach (ComTopic comtopic in totaltopic)
                        {
                            if (comtopic.ABoxObj == "D" && comtopic.ABoxEndAdder > maxvalue)
                            {
                                maxvalue = comtopic.ABoxEndAdder;
                            }
                        }
                        if (maxvalue <= 9)
                        {
                            currentoffset = 10;
                        }
                        else
                        {
                            ComTopic tmptopic = new ComTopic();
                            tmptopic.ABoxObj = "D";
                            tmptopic.ObjFormat = extopic.ObjFormat;
                            tmptopic.MqttType = GetMqttObjType(extopic);
                            tmptopic.MqttNum = extopic.MqttNum.ToString();
                            tmptopic.ABoxOffset = (maxvalue + 1).ToString();
                            if (tmptopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> tmptopics = new List<ComTopic>();
                                ComTopic headtopic = new ComTopic();
                                headtopic.ABoxObj = "D";
                                headtopic.ObjFormat = "Word";
                                headtopic.ABoxOffset = "9";
                                headtopic.MqttType = "INT16U";
                                headtopic.MqttNum = "1";
                                tmptopics.Add(headtopic);
                                foreach (ComTopic otop in totaltopic)
                                {
                                    if (otop.ABoxObj == "D")
                                    {
                                        ComTopic newtop = new ComTopic();
                                        newtop.ABoxObj = otop.ABoxObj;
                                        newtop.ObjFormat = otop.ObjFormat;
                                        newtop.ABoxOffset = otop.ABoxOffset;
                                        newtop.MqttType = otop.MqttType;
                                        newtop.MqttNum = otop.MqttNum;
                                        tmptopics.Add(newtop);
                                    }
                                }
                                tmptopics.Sort();
                                for (int i = 0; i < tmptopics.Count - 1; i++)
                                {
                                    int blank = tmptopics[i + 1].ABoxStartAdder - tmptopics[i].ABoxEndAdder;
                                    if (blank > tmptopic.NumABox)
                                    {
                                        currentoffset = tmptopics[i].ABoxEndAdder + 1;
                                        return currentoffset;
                                    }
                                }
                                throw new Exception("Abox对象空间不足");
                            }
                            else
                            {
                                currentoffset = maxvalue + 1;
                            }
                        }
                    }
                }
                else
                    currentoffset = 10;
            }
            catch (Exception)
            {
                // Every failure in this method, including lack of space, surfaces with this one
                // message, which CheckTopicProperty stores as FormatError.
                throw new Exception("ABox地址处理错误");
            }
            return currentoffset;
        }
        //当指定ABox地址时，检查是否合法
        private static void AboxObjOffCheck(List<ComTopic> totaltopic,ExcelTopic21 extopic)
        {
            // A user-given address must lie between 0 and 99999 before any overlap check; an empty
            // totaltopic leaves nothing to collide with.
            if (extopic.AboxOffset < 0 || extopic.AboxOffset > 99999) throw new Exception("ABox地址不符合规范");
            try
            {
                if(totaltopic.Count > 0)
                {
                    if (extopic.ObjFormat == "Bit")
                    {
                        // The new command's address range comes from a temporary ComTopic built
                        // from its format, type, count and start.
                        ComTopic extop = new ComTopic();
                        extop.ObjFormat = extopic.ObjFormat;
                        extop.MqttType = GetMqttObjType(extopic);
                        extop.MqttNum = extopic.MqttNum.ToString();
                        extop.ABoxOffset = extopic.AboxOffset.ToString();
                        foreach(ComTopic topic in totaltopic)
                        {
                            // A command with the same device and name is skipped so that it is not
                            // compared with itself.
                            if (topic.Parent != null 
                                && topic.Parent.DeviceName == extopic.DevName 
                                && topic.CmdName == extopic.TopicName) continue;
                            else if (topic.ABoxObj == "M")
                            {
                                // Three tests apply: the new start falls inside an existing range,
                                // the new end does, or the new range encloses an existing start.
                                // Example: with an existing range 20 to 29, a new range 25 to 34
                                // fails on its start and 15 to 22 fails on its end.
                                if(topic.ABoxStartAdder <= extop.ABoxStartAdder && extop.ABoxStartAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                else if (extop.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= extop.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                else if (topic.ABoxStartAdder <= extop.ABoxEndAdder && extop.ABoxEndAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same overlap test as the M branch, applied to commands in the D area.
                        ComTopic extop = new ComTopic();
                        extop.ObjFormat = extopic.ObjFormat;
                        extop.MqttType = GetMqttObjType(extopic);
                        extop.MqttNum = extopic.MqttNum.ToString();
                        extop.ABoxOffset = extopic.AboxOffset.ToString();
                        foreach (ComTopic topic in totaltopic)
                        {
                            if (topic.Parent != null
                                && topic.Parent.DeviceName == extopic.DevName
                                && topic.CmdName == extopic.TopicName) continue;
                            else if (topic.ABoxObj == "D")
                            {
                                if (topic.ABoxStartAdder <= extop.ABoxStartAdder && extop.ABoxStartAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                else if (extop.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= extop.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                                else if (topic.ABoxStartAdder <= extop.ABoxEndAdder && extop.ABoxEndAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception("ABox地址已被其它指令占用，请重新填写");
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception error)
            {
                // The inner message is kept after a localised prefix, so the error dialog still
                // shows the specific reason.
                throw new Exception(MLanguage.Switch("数据处理错误：", "Data processing error: ") + error.Message);
            }
        }
    }
}
