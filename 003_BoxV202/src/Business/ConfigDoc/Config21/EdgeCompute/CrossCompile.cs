/*
 * Checks user-written C functions by compiling each one on its own inside a template, then
 * rewrites the compiler's error positions so they point into the user's text. It then builds one
 * combined C source that adds timer, cycle and condition dispatch code, cross-compiles it into a
 * shared library and returns the library's bytes. All work goes through files in CompilePath and a
 * bash process started from ToolPath, so every compile overwrites the same files. CompileLibFile
 * is the full build: it runs CompileCheckAllFun first, then the Creat generators, and splices
 * their output between the marker-separated segments of a template.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace BoxV2_02.Business.ConfigDoc.Config21.EdgeCompute
{
    public class CrossCompile
    {
        /// <summary>
        /// Cached head segment of boxedgefun.c. A null or empty value makes the getter read the
        /// file again.
        /// </summary>
        private static string _funccompilehead;
        public static string FuncCompileHead
        {
            get
            {
                // The first read splits the template on the separator comment. The part before it
                // becomes the head, and the part after it is stored into FuncCompileEnd as a side
                // effect, so FuncCompileEnd stays unset until this getter has run once.
                if (string.IsNullOrEmpty(_funccompilehead))
                {
                    string srctext = System.IO.File.ReadAllText(CompilePath + "boxedgefun.c", Encoding.UTF8);
                    string[] srcs = StringFormat.Split(srctext, "//-------用户函数自定义内容，不可修改此分割注释---------- ");
                    _funccompilehead = srcs[0];
                    FuncCompileEnd = srcs[1];
                }
                return _funccompilehead;
            }  set
            {
                _funccompilehead = value;
            } 
        }

        /// <summary>
        /// Tail placed after the user's code. It is filled by the FuncCompileHead getter and is
        /// never read from disk on its own.
        /// </summary>
        public static string FuncCompileEnd { get; set; }

        /// <summary>
        /// These are relative paths, so they resolve against the process's current directory.
        /// </summary>
        public static string ToolPath = "modules\\cygwin\\bin\\";

        public static string CompilePath = "modules\\cygwin\\home\\peltaro\\";
        private static string SuccessfulMsg = "compile successful！";
        public static string CompileFunction(string funcontent,string funcname)
        {
            //写入临时文件func.c中
            string funcode = FuncCompileHead + funcontent + FuncCompileEnd;
            // FuncCompileHead is read before FuncCompileEnd when funcode is built, so the head
            // getter has already loaded the tail by the time it is used.
            string funcpath = CompilePath + "func.c";
            System.IO.File.WriteAllText(funcpath, funcode);
            //调用编译命令
            string doscmd1 = ToolPath + "bash.exe";
            string doscmd2 = @"--login -i -c ";
            string doscmd3 = @"cd /home/peltaro";
            
            string doscmd4 = @"mipsel-linux-gcc func.c -fPIC -shared -o funtemp.so";
            // Produces --login -i -c "cd ...;mipsel-linux-gcc ...;" so that bash runs both
            // commands in one login shell. The funtemp.so output is only a by-product of the
            // check.
            string args = string.Format("{0}\"{1};{2};\"", doscmd2, doscmd3, doscmd4);
            CmdProcess process1 = new CmdProcess(doscmd1, args, ToolPath);
            process1.Start();

            string tempmsg = process1.GetResult();
            // Any text returned by the process counts as failure. Only an empty result yields
            // SuccessfulMsg.
            if (string.IsNullOrEmpty(tempmsg)) return SuccessfulMsg;

            // The line count of the user's text, taken after CRLF normalisation, bounds which
            // error lines are mapped back. For example, a 10-line body gives contentlen 10.
            string[] contentsrc = funcontent.Replace("\r\n","\n").Split('\n');
            //区分编译错误所对应的程序
           return ConvertErrorMessage(tempmsg, funcname, contentsrc.Length);

        }

        /// <summary>
        /// 编译错误消息显示行号验证通过，可修改文字内容为用户函数名
        /// </summary>
        private static string ConvertErrorMessage(string compilemsg, string funcname,int contentlen)
        {
            // Every mention of myfunCompaile_CheckGrammar becomes the user's function name. Each
            // output line is then rewritten on its own and empty results are dropped, so any
            // returned text ends with a line break.
            string tempcompilemsg = compilemsg.Replace("myfunCompaile_CheckGrammar", funcname);
            string[] errsrc = tempcompilemsg.Replace("\r\n", "\n").Split('\n');
            StringBuilder builder = new StringBuilder();
            foreach (string s in errsrc)
            {
                string tempmsg = ProcessSingleMsg(s, contentlen);
                if (!string.IsNullOrEmpty(tempmsg))
                {
                    builder.AppendLine(tempmsg);
                }
            }
            return builder.ToString();
        }

        //转换方法：输入字符串按冒号分割，获取行号，超过头部与内容行数之和则去掉行列号，否则行号减去头部行数
        private static string ProcessSingleMsg(string sourmsg, int contentlen)
        {
            if (string.IsNullOrEmpty(sourmsg)) return "";
            string[] srcs = sourmsg.Split(':');
            // Only lines shaped like file:line:column:text qualify. For example, "func.c:45:7:
            // error: x" splits into five parts, and parts 45 and 7 are numeric.
            if(srcs.Length>3 && StringFormat.IsNumber(srcs[1]) && StringFormat.IsNumber(srcs[2]))
            {
                int messageoffset = Convert.ToInt32(srcs[1]);
                if(messageoffset > 40+contentlen)
                {
                    return srcs[0] + ":" + string.Join(":", srcs, 3, srcs.Length - 3);
                }
                return srcs[0] + ":" + (messageoffset - 40).ToString() + ":" + srcs[2] + ":" + string.Join(":", srcs, 3, srcs.Length - 3);
            }
            return sourmsg;
        }

        /// <summary>
        /// 逐条编译自定义函数，发现错误则抛出异常
        /// </summary>
        public static void CompileCheckAllFun(ObservableCollection<EdgeFunction> functions)
        {
            // Stops at the first failing function. The compiler text is discarded and only the
            // function name reaches the exception. An empty collection passes without error.
            foreach(var function in functions)
            {
                string compilemsg = CompileFunction(function.Content, function.FuncName);
                if (compilemsg != SuccessfulMsg)
                {
                    string resultmsg = "函数:" + function.FuncName + " 编译报错，请检查相关语法！\r\n";
                    throw new Exception(resultmsg);
                }
            }
        }

        //创建定时器触发对象库
        private static string CreatTimerDefinition(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                foreach(var trigger in function.Triggers)
                {
                    if (trigger.Type == "Clock")
                    {
                        // The name is edgetimer plus the function name plus the trigger's index in
                        // Triggers; for example, Pump with a Clock trigger at index 2 gives
                        // edgetimerPump2. CreatTimerInit and CreatTimerTriggerTask rebuild the
                        // same name, so all three must stay in step for the generated C to
                        // compile.
                        string timername = "edgetimer" + function.FuncName + function.Triggers.IndexOf(trigger).ToString();
                        builder.Append("struct edgetimers "+ timername + ";\r\n");
                    }
                }
            }
            return builder.ToString();
        }

        //创建用户函数库
        private static string CreatUserFuncContent(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                // Functions without triggers are left out. The other generators only reference
                // Myfunc_ names through triggers, so no generated call points at an omitted
                // function.
                if (function.Triggers.Count < 1) continue;
                builder.Append("void Myfunc_" + function.FuncName + "()\r\n{\r\n" + function.Content + "\r\n}\r\n");
            }
            return builder.ToString();
        }

        private static string CreatTimerInit(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                string functionpointer = "Myfunc_" + function.FuncName;
                foreach (var trigger in function.Triggers)
                {
                    if (trigger.Type == "Clock")
                    {
                        string timername = "edgetimer" + function.FuncName + function.Triggers.IndexOf(trigger).ToString();
                        // interval is the countdown and triggertime is the reload value. Both
                        // start at trigger.Time, which is inserted as text.
                        string content = timername + ".interval = " + trigger.Time + ";\r\n" + timername + ".triggertime = "+trigger.Time + ";\r\n" + timername + ".handler = "+functionpointer + ";\r\n";
                        builder.Append(content);
                    }
                }
            }
            return builder.ToString();
        }

        //创建定时触发任务
        private static string CreatTimerTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                foreach (var trigger in function.Triggers)
                {
                    if (trigger.Type == "Clock")
                    {
                        string timername = "edgetimer" + function.FuncName + function.Triggers.IndexOf(trigger).ToString();
                        // Each run of this task lowers the countdown by one. With Time 5 the
                        // handler fires on every fifth run, right after the countdown is reloaded.
                        string content = timername + ".interval--;\r\n" + "if(" + timername + ".interval == 0 )\r\n{\r\n" + timername + ".interval = "+timername + ".triggertime;\r\n" + timername +".handler();\r\n}\r\n";
                        builder.Append(content);
                    }
                }
            }
            return builder.ToString();
        }


        //创建周期触发任务
        private static string CreatCycleTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                string functionpointer = "Myfunc_" + function.FuncName;
                foreach (var trigger in function.Triggers)
                {
                    //只允许一个周期内设置一次
                    if (trigger.Type == "Cycle")
                    {
                        // The break keeps one call per function per cycle, even when several Cycle
                        // triggers exist.
                        builder.Append(functionpointer + "();\r\n");
                        break;
                    }
                }
            }
            return builder.ToString();
        }


        //创建条件触发参数名
        private static string GetCompareObjName(TriggerMode trigger)
        {
            // Picks the C array from the object type and value type; for example, D with INT32S at
            // offset 10 gives DD[10]. Any other pairing, including SD with a signed type, throws.
            if(trigger.ObjType == "SD")
            {
                if (trigger.ValueType == "INT16U")
                    return "SD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "INT32U")
                    return "DSD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "Float")
                    return "FSD[" + trigger.ObjOffest + "]";
            }
            else if(trigger.ObjType == "D")
            {
                if (trigger.ValueType == "INT16U")
                    return "UD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "INT16S")
                    return "D[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "INT32U")
                    return "UDD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "INT32S")
                    return "DD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "INT64S")
                    return "LDD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "Float")
                    return "FD[" + trigger.ObjOffest + "]";
                if (trigger.ValueType == "Double")
                    return "LFD[" + trigger.ObjOffest + "]";
            }
            throw new Exception("触发对象数据类型取值异常！");
        }

        //创建条件触发函数字符串
        private static string CreatConditonFuncStr(string funcname,TriggerMode trigger)
        {
            string funcstr = "";

            // M objects use conditions 1 to 4. The generated code compares RisingorFallingJudge's
            // result with 1 for condition 1 and with 0 for condition 2. An unmatched condition
            // code leaves funcstr empty, so no check is emitted.
            if (trigger.ObjType == "M")
            {
                if (trigger.Condition == "1")
                {
                    funcstr = "if(RisingorFallingJudge(" + trigger.ObjOffest + ") == 1)\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "2")
                {
                    funcstr = "if(RisingorFallingJudge(" + trigger.ObjOffest + ") == 0)\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "3")
                {
                    funcstr = "if(M[" + trigger.ObjOffest + "] == 1)\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "4")
                {
                    funcstr = "if(M[" + trigger.ObjOffest + "] == 0)\r\n{" + funcname + "();\r\n}\r\n";
                }
            }
            else
            {
                // This runs before the condition is checked, so an invalid type throws even when
                // the condition code matches nothing. Conditions: 5 is below MinValue, 6 is inside
                // the inclusive range, 7 is above MaxValue, 8 equals neither bound, 9 is outside
                // the range. For example, condition 6 with D INT16S at offset 3, Min 0 and Max 100
                // gives if(0 <= D[3] && D[3] <= 100).
                string compareobjname = GetCompareObjName(trigger);
                if (trigger.Condition == "5")
                {
                    funcstr = "if(" + compareobjname + " < " + trigger.MinValue + ")\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "6")
                {
                    funcstr = "if(" + trigger.MinValue + " <= " + compareobjname + " && " + compareobjname + " <= " + trigger.MaxValue + ")\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "7")
                {
                    funcstr = "if(" + compareobjname + " > " + trigger.MaxValue + ")\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "8")
                {
                    funcstr = "if(" + trigger.MinValue + " != " + compareobjname + " && " + compareobjname + " != " + trigger.MaxValue + ")\r\n{" + funcname + "();\r\n}\r\n";
                }
                if (trigger.Condition == "9")
                {
                    funcstr = "if(" + trigger.MinValue + " > " + compareobjname + " || " + compareobjname + " > " + trigger.MaxValue + ")\r\n{" + funcname + "();\r\n}\r\n";
                }
            }


            return funcstr;
        }

        //创建条件触发函数任务增加判断条件
        private static string CreatConditionTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var function in functions)
            {
                string functionpointer = "Myfunc_" + function.FuncName;
                foreach (var trigger in function.Triggers)
                {
                    if (trigger.Type == "Condition")
                    {
                        builder.Append(CreatConditonFuncStr(functionpointer,trigger));
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 将自定义的内容覆盖生成的文件，并写入交叉编译程序中
        /// </summary>
        public static byte[] CompileLibFile(ObservableCollection<EdgeFunction> functions)
        {
            // Checking first means a faulty function throws before boxedge.c is written.
            CompileCheckAllFun(functions);
            string totalcontent = System.IO.File.ReadAllText(CompilePath + "boxedgemode.c");
            // The template must split into at least six segments on the marker. Fewer segments
            // throw IndexOutOfRangeException at the Append calls below.
            string[] contentsrc = StringFormat.Split(totalcontent,"//（自定义内容区）");
            string timerdefinecontent = CreatTimerDefinition(functions);
            string usefuncontent = CreatUserFuncContent(functions);
            string timetriggercontent = CreatTimerTriggerTask(functions);
            string timerinitcontent = CreatTimerInit(functions);
            string conditiontriggercontent = CreatConditionTriggerTask(functions);
            string cycletriggercontent = CreatCycleTriggerTask(functions);

            // Timer declarations and user functions go after the first segment. The countdown
            // task, timer setup, condition checks and cycle calls then each fill the gap between
            // consecutive segments.
            StringBuilder overcontent = new StringBuilder();
            overcontent.Append(contentsrc[0]);
            overcontent.Append(timerdefinecontent);
            overcontent.Append(usefuncontent);
            overcontent.Append(contentsrc[1]);
            overcontent.Append(timetriggercontent);
            overcontent.Append(contentsrc[2]);
            overcontent.Append(timerinitcontent);
            overcontent.Append(contentsrc[3]);
            overcontent.Append(conditiontriggercontent);
            overcontent.Append(contentsrc[4]);
            overcontent.Append(cycletriggercontent);
            overcontent.Append(contentsrc[5]);
            //写入交叉编译文件
            System.IO.File.WriteAllText(CompilePath + "boxedge.c", overcontent.ToString());

            //放真正执行的编译
            string doscmd1 = ToolPath + "bash.exe";
            string doscmd2 = @"--login -i -c ";
            string doscmd3 = @"cd /home/peltaro";

            string doscmd4 = @"mipsel-linux-gcc boxedge.c -fPIC -shared -o libedgecomputer.so";
            string args = string.Format("{0}\"{1};{2};\"", doscmd2, doscmd3, doscmd4);
            CmdProcess process1 = new CmdProcess(doscmd1, args, ToolPath);
            process1.Start();

            string tempmsg = process1.GetResult();
            // Unlike CompileFunction, any compiler output here aborts the build, with that text as
            // the exception message.
            if (!string.IsNullOrEmpty(tempmsg)) throw new Exception(tempmsg);

            //读取交叉编译的库文件并返回
            return System.IO.File.ReadAllBytes(CompilePath + "libedgecomputer.so");
        }

    }
}
