/*
 * Builds user-written C function bodies into a shared library for an ARM Linux target by splicing
 * them into template sources and running a cross compiler through the bundled bash.
 * CompileFunction checks one body on its own: it wraps the body between the head and tail of
 * boxedgefun.c, compiles the result as func.c and shifts the compiler's line numbers back onto the
 * body. CompileLibFile first checks every function that way and then fills the six-part
 * boxedgemode.c template with generated timer declarations, function definitions, timer
 * countdowns, timer setup, merged condition checks and cycle calls. It then compiles boxedge.c and
 * returns the library's bytes. Paths are relative to the working directory, and the generated
 * files are overwritten on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using BasePublicLib;
using System.IO;

namespace BoxV2_02_Aiot.Business.ConfigDoc.EdgeCompute
{
    public class CrossCompile
    {
        /// <summary>
        /// Both paths are relative, so they resolve against the process working directory.
        /// </summary>
        public static string ToolPath = @"modules\cygwin\bin\";
        public static string CompilePath = @"modules\cygwin\home\peltaro\";
        static string _funccompilehead;
        /// <summary>
        /// Read lazily from boxedgefun.c on first access and cached; the same read fills
        /// FuncCompileEnd, so the tail stays null until this property has been read once.
        /// </summary>
        public static string FuncCompileHead
        {
            get
            {
                if (string.IsNullOrEmpty(_funccompilehead))
                {
                    string filecontent = System.IO.File.ReadAllText(CompilePath + "boxedgefun.c", Encoding.UTF8);
                    var contensplit = StringFormat.Split(filecontent, "//-------用户函数自定义内容，不可修改此分割注释---------- ");
                    // Text before the marker comment becomes the head, and text after it becomes
                    // the tail.
                    _funccompilehead = contensplit[0];
                    FuncCompileEnd = contensplit[1];
                }
                return _funccompilehead;
            }
            set { _funccompilehead = value; }
        }
        public static string FuncCompileEnd{get;set;}

        /// <summary>
        /// Compared by value in CompileCheckAllFun, so any other returned text counts as a failed
        /// function.
        /// </summary>
        static string SuccessfulMsg = "compile successful！";
        //函数编辑时进行函数编译检查
        public static string CompileFunction(string funcontent, string funcname)
        {
            //生成文件写入内容
            string writepath = CompilePath + "func.c";
            // The head is evaluated before the tail in this expression, which is what loads the
            // tail on first use.
            System.IO.File.WriteAllText(writepath, FuncCompileHead + funcontent+FuncCompileEnd);
            string tool = ToolPath + "bash.exe";
            string param1 = @"--login -i -c ";
            string param2 = @"cd /home/peltaro";
            // The library built here only serves to collect diagnostics; this class never reads
            // funtemp.so afterwards.
            string param3 = @"arm-mystrlyc-linuxeabihf-gcc func.c -fPIC -shared -o funtemp.so";
            // Both commands sit in one quoted -c argument, so the login shell changes to the
            // compile folder and then runs the compiler.
            string param = $"{param1}\"{param2};{param3};\"";
            // ToolPath is passed as sourceFile, so CmdProcess runs bash from the tool folder.
            CmdProcess cmdprocess = new CmdProcess(tool, param, ToolPath);
            cmdprocess.Start();
            string compilemsg = cmdprocess.GetResult();
            // Any text left on the error stream, warnings included, is treated as a failure.
            if (string.IsNullOrEmpty(compilemsg)) return SuccessfulMsg;
            // The body's line count bounds which compiler line numbers are mapped back onto it.
            string[] lines = funcontent.Replace("\r\n", "\n").Split('\n');
            return ConvertErrorMessage(compilemsg, funcname, lines.Length);
        }

        //将编译的提示转为对应的提示
        static string ConvertErrorMessage(string compilemsg, string funcname, int contentlen)
        {
            // The template's placeholder function name is replaced so that messages name the
            // user's function.
            var newcompilemsg = compilemsg.Replace("myfunCompaile_CheckGrammar", funcname);
            var msgcontens = newcompilemsg.Replace("\r\n", "\n").Split('\n');
            StringBuilder sb = new StringBuilder();
            foreach (var c in msgcontens)
            {
                string singmsg = ProcessSingleMsg(c, contentlen);
                if (!string.IsNullOrEmpty(singmsg)) sb.AppendLine(singmsg);
            }
            return sb.ToString();
        }
        //处理每一行
        static string ProcessSingleMsg(string sourmsg, int contentlen)
        {
            if (string.IsNullOrEmpty(sourmsg)) return "";
            // A line counts as a located diagnostic when its second and third colon-separated
            // fields are numbers, as in file:line:column: message; other lines pass through
            // unchanged.
            var splits = sourmsg.Split(':');
            if (splits.Length > 3 && StringFormat.IsNumber(splits[1]) && StringFormat.IsNumber(splits[2]))
            {
                Int32 rowindex = Convert.ToInt32(splits[1]);
                if (rowindex > 40 + contentlen)
                {
                    return splits[0] + ":" + string.Join(":", splits, 3, splits.Length - 3);
                }
                else return splits[0] + ":" + (rowindex - 40).ToString() + ":" + splits[2] + ":" + string.Join(":", splits, 3, splits.Length - 3);
            }
            else return sourmsg;
        }
        /// <summary>
        /// Stops at the first function that fails and throws a message naming it; the compiler's
        /// own text is not included.
        /// </summary>
        public static void CompileCheckAllFun(ObservableCollection<EdgeFunction> functions) {
            foreach (var func in functions)
            {
                var msglist = CompileFunction(func.Content,func.FuncName);
                if (msglist!= SuccessfulMsg)
                {
                    string msg = "函数:" + func.FuncName+" 编译报错，请检查相关语法！\r\n";
                    throw new Exception(msg);
                }
            }
        }
        //创建定时器定义区域内容
        static string CreatTimerDefinition(ObservableCollection<EdgeFunction> functions) {
            // One timer struct per Clock trigger, named edgetimer plus the function name plus the
            // trigger's index in its list, so trigger 2 of Pump becomes edgetimerPump2;
            // CreatTimerInit and CreatTimerTriggerTask rebuild the same name to reach the same
            // variable.
            StringBuilder sb = new StringBuilder();
            foreach (var func in functions)
            {
                foreach(var trigger in func.Triggers)
                {
                    if (trigger.Type=="Clock")
                    {
                        string name = "edgetimer" + func.FuncName + func.Triggers.IndexOf(trigger).ToString();
                        sb.Append("struct edgetimers "+ name + ";\r\n");
                    }
                }
            }
            return sb.ToString();
        }
        //创建用户函数定义内容
        static string CreatUserFuncContent(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var func in functions)
            {
                // Functions with no trigger are left out, since no generated call would reach
                // them.
                if (func.Triggers.Count < 1) continue;
                sb.Append("void Myfunc_" + func.FuncName + "()\r\n{\r\n" + func.Content + "\r\n}\r\n");
            }
            return sb.ToString();
        }
        //初始化定时器函数
        static string CreatTimerInit(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var func in functions)
            {
                string funname = "Myfunc_" + func.FuncName;
                foreach (var trigger in func.Triggers)
                {
                    if (trigger.Type == "Clock")
                    {
                        string name = "edgetimer" + func.FuncName + func.Triggers.IndexOf(trigger).ToString();
                        // interval and triggertime both start at Time, so with Time 5 the handler
                        // first runs on the fifth pass through the countdown block and then on
                        // every fifth pass.
                        string initcodestr = name + ".interval = " + trigger.Time.ToString() + ";\r\n" + name + ".triggertime = " + trigger.Time.ToString() + ";\r\n" + 
                            name + ".handler = "+ funname + ";\r\n";
                        sb.Append(initcodestr);
                    }
                }
            }
            return sb.ToString();
        }
        //创建定时器触发函数
        static string CreatTimerTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var func in functions)
            {
                foreach (var trigger in func.Triggers)
                {
                    if (trigger.Type == "Clock")
                    {
                        string name = "edgetimer" + func.FuncName + func.Triggers.IndexOf(trigger).ToString();
                        // Each pass decrements the counter; at zero the counter is reloaded from
                        // triggertime before the handler is called.
                        string initcodestr =name+".interval--;\r\n" + "if(" + name + ".interval == 0 )\r\n{\r\n"+
                            name+".interval = " + name + ".triggertime;\r\n" + name + ".handler();\r\n}\r\n";
                        sb.Append(initcodestr);
                    }
                }
            }
            return sb.ToString();
        }
        //创建循环触发的函数调用，每个函数只调用一次
        static string CreatCycleTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var func in functions)
            {
                string funname = "Myfunc_" + func.FuncName;
                foreach (var trigger in func.Triggers)
                {
                    if (trigger.Type == "Cycle")
                    {
                        sb.Append(funname + "();\r\n");
                        // Leaving the loop on the first Cycle trigger keeps a function with
                        // several of them to one call per pass.
                        break;
                    }
                }
            }
            return sb.ToString();
        }
        static string GetCompareObjName(TriggerMode trigger) {
            // Picks the C array view for the area and value type, so area D with INT32S at offset
            // 10 becomes DD[10]; SD offers only INT16U, INT32U and Float.
            if (trigger.ObjType == "SD")
            {
                if (trigger.ValueType == "INT16U") return "SD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "INT32U") return "DSD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "Float") return "FSD[" + trigger.ObjOffest.ToString() + "]";
            }
            if (trigger.ObjType == "D")
            {
                if (trigger.ValueType == "INT16U") return "UD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "INT16S") return "D[" + trigger.ObjOffest.ToString() + "]";
                
                if (trigger.ValueType == "INT32U") return "UDD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "INT32S") return "DD[" + trigger.ObjOffest.ToString() + "]";

                if (trigger.ValueType == "INT64S") return "LDD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "Float") return "FD[" + trigger.ObjOffest.ToString() + "]";
                if (trigger.ValueType == "Double") return "LFD[" + trigger.ObjOffest.ToString() + "]";
            }
            // Any other combination stops the build with this exception.
            throw new Exception("触发对象数据类型取值异常！");
        }
        //针对Condition类型的函数，生成相应的条件、函数调用语句
        static string CreatConditonFuncStr(TriggerMode trigger,List<string> funcnamelist) {
            string reuslt = "";
            string funcshell = "";//所有的函数调用
            // All merged functions are called inside the single if block, in the order they were
            // added.
            foreach(var fun in funcnamelist)
            {
                funcshell = funcshell +"\r\n"+fun + "();";
            }
            if (trigger.ObjType == "M")
            {
                // For area M, codes 1 and 2 test RisingorFallingJudge of the offset for 1 or 0,
                // and codes 3 and 4 test the M bit itself; a code not handled for the area leaves
                // the result empty, so that trigger emits nothing.
                if (trigger.Condition == "1")
                {
                    reuslt = "if(RisingorFallingJudge(" + trigger.ObjOffest.ToString() + ") == 1)\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "2")
                {
                    reuslt = "if(RisingorFallingJudge(" + trigger.ObjOffest.ToString() + ") == 0)\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "3")
                {
                    reuslt = "if(M[" + trigger.ObjOffest.ToString() + "] == 1)\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "4")
                {
                    reuslt = "if(M[" + trigger.ObjOffest.ToString() + "] == 0)\r\n{" + funcshell + "\r\n}\r\n";
                }
            }
            else
            {
                string compareobj = GetCompareObjName(trigger);
                // Codes 5 to 9 mean below, inside the closed range, above, equal to neither bound,
                // and outside the range; the bound texts are pasted in as written, so code 6 on
                // DD[10] with 0 and 100 gives if(0 <= DD[10] && DD[10] <= 100).
                if (trigger.Condition == "5")
                {
                    reuslt = "if(" + compareobj + " < " + trigger.MinValueFun + ")\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "6")
                {
                    reuslt = "if(" + trigger.MinValueFun + " <= " + compareobj + " && " + compareobj + " <= " + trigger.MaxValueFun + ")\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "7")
                {
                    reuslt = "if(" + compareobj + " > " + trigger.MaxValueFun + ")\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "8")
                {
                    reuslt = "if(" + trigger.MinValueFun + " != " + compareobj + " && " + compareobj + " != " + trigger.MaxValueFun + ")\r\n{" + funcshell + "\r\n}\r\n";
                }
                if (trigger.Condition == "9")
                {
                    reuslt = "if(" + trigger.MinValueFun + " > " + compareobj + " || " + compareobj + " > " + trigger.MaxValueFun + ")\r\n{" + funcshell + "\r\n}\r\n";
                }
            }            
            return reuslt;
        }
        //比较两个条件的对象类型、条件类型及比较的值是否相同
        static bool CompareCondition(TriggerMode trigger, TriggerMode newtrigger) {
            // Triggers match on area, offset, value type and condition; BOOL ignores the limits,
            // code 7 ignores MinValue and code 5 ignores MaxValue, because those generated checks
            // use only one bound.
            if (trigger.ObjType != newtrigger.ObjType) return false;
            if (trigger.ObjOffest != newtrigger.ObjOffest) return false;
            if (trigger.ValueType != newtrigger.ValueType) return false;
            if (trigger.Condition != newtrigger.Condition) return false;
            if (trigger.ValueType == "BOOL") return true;
            if(trigger.Condition!="7") if (trigger.MinValue != newtrigger.MinValue) return false;
            if (trigger.Condition != "5") if (trigger.MaxValue != newtrigger.MaxValue) return false;
            return true;
        }
        //比较所有的Condition触发条件，对触发条件相同的函数进行合并
        static void CompareTriggerCondition(Dictionary<TriggerMode,List<string>> triggerdic,TriggerMode newtrigger ,string funname) {
            try
            {
                // The first matching key takes the function; otherwise the trigger becomes a new
                // key with its own list, so functions sharing a condition end up in one if block.
                foreach (var key in triggerdic)
                {
                    TriggerMode conditon = key.Key;
                    if (CompareCondition(conditon, newtrigger))
                    {
                        key.Value.Add(funname);
                        return;
                    }
                }
                List<string> list = new List<string>();
                list.Add(funname);
                triggerdic.Add(newtrigger, list);
            }
            catch(Exception ex)
            {
                throw new Exception("函数触发条件处理异常！");
            }
        }
        //创建条件触发函数
        static string CreatConditionTriggerTask(ObservableCollection<EdgeFunction> functions)
        {
            StringBuilder sb = new StringBuilder();
            // Merging relies on CompareCondition, not on dictionary key lookup.
            Dictionary<TriggerMode, List<string>> triggerdic = new Dictionary<TriggerMode, List<string>>();
            foreach (var func in functions)
            {
                string funname = "Myfunc_" + func.FuncName;
                foreach (var trigger in func.Triggers)
                {
                    if(trigger.Type== "Condition")
                    {
                        CompareTriggerCondition(triggerdic,trigger, funname);
                    }
                }
            }
            foreach(var item in triggerdic)
            {
                sb.Append(CreatConditonFuncStr(item.Key, item.Value));
            }
            return sb.ToString();
        }

        public static byte[] CompileLibFile(ObservableCollection<EdgeFunction> functions)
        {
            //编译所有函数进行函数编译检查合法性校验,报错的话，就直接跳出来
            CompileCheckAllFun(functions);
            //没有报错的话，则进行函数的整合
            string logcontent = System.IO.File.ReadAllText(CompilePath + "boxedgemode.c");
            // The template is used as six parts split by five markers; generated text goes between
            // them in this order: function-level code, timer countdowns, timer setup, condition
            // checks, cycle calls.
            string[] temparry = StringFormat.Split(logcontent, "//（自定义内容区）");
            string timerdefineStr = CreatTimerDefinition(functions);
            string userfuncStr = CreatUserFuncContent(functions);
            string timertrigestr = CreatTimerTriggerTask(functions);
            string timerinitstr = CreatTimerInit(functions);
            string conditiontrigestr = CreatConditionTriggerTask(functions);

            string cycletrigestr = CreatCycleTriggerTask(functions);
            StringBuilder sbtotal = new StringBuilder();
            sbtotal.Append(temparry[0]);
            sbtotal.Append(timerdefineStr);
            sbtotal.Append(userfuncStr);
            sbtotal.Append(temparry[1]);
            sbtotal.Append(timertrigestr);
            sbtotal.Append(temparry[2]);
            sbtotal.Append(timerinitstr);
            sbtotal.Append(temparry[3]);
            sbtotal.Append(conditiontrigestr);
            sbtotal.Append(temparry[4]);
            sbtotal.Append(cycletrigestr);
            sbtotal.Append(temparry[5]);

            // boxedge.c is overwritten on every build.
            System.IO.File.WriteAllText(CompilePath + "boxedge.c", sbtotal.ToString());
            string tool = ToolPath + "bash.exe";
            string param1 = @"--login -i -c ";
            string param2 = @"cd /home/peltaro";
            string param3 = @"arm-mystrlyc-linuxeabihf-gcc boxedge.c -fPIC -shared -o libedgecomputer.so";
            string param = $"{param1}\"{param2};{param3};\"";
            CmdProcess cmdprocess = new CmdProcess(tool, param,ToolPath);
            cmdprocess.Start();
            string compileresult = cmdprocess.GetResult();
            // Unlike CompileFunction, this throws the raw compiler text without line remapping.
            if (!string.IsNullOrEmpty(compileresult)) throw new Exception(compileresult);
            //读取编译生成的库文件内容
            return System.IO.File.ReadAllBytes(CompilePath + "libedgecomputer.so");
        }
    }
}
