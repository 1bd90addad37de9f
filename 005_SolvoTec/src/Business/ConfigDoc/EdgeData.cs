/*
 * Holds the edge-computing function list and converts it to and from a version-1 JSON layout. The
 * layout nests FuncList under EdgeData, Data and FuncList, next to a Version field. Loading, from
 * either a given JObject or the gateway file read through Init.ReadFile, always goes through
 * ParseEdgeDataJsonV1 before IsLoad is set. Saving builds the same layout. WriteEdgeConfig then
 * writes that JSON and a library byte array through Init.WriteFile. FunctionList is cleared and
 * refilled in place rather than replaced, because each EdgeFunction keeps a reference to it to
 * compute its SerialNo.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using static SolvoTec.Business.Communication.DevCom.FileTransfer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvoTec.Business.ConfigDoc
{
    public class EdgeData
    {
        /// <summary>
        /// 加载标记
        /// </summary>
        public bool IsLoad = false;

        /// <summary>
        /// 所有函数列表
        /// </summary>
        public ObservableCollection<EdgeFunction> FunctionList = new ObservableCollection<EdgeFunction>();

        /// <summary>
        /// 解析版本1的配置json文件
        /// </summary>
        /// <param name="jbeginfo"></param>
        private void ParseEdgeDataJsonV1(JObject jbeginfo)
        {
            // A null object or a missing EdgeData node empties the list instead of failing, so it
            // loads as "no functions".
            if (jbeginfo == null || jbeginfo["EdgeData"] == null)
            {
                FunctionList.Clear();
                return;
            }

            //读取文件头数据
            var vtag = jbeginfo["EdgeData"]["Version"].ToString();
            // Any version other than "1" throws. A missing Version node throws
            // NullReferenceException before this check is reached.
            if (vtag != "1")
                throw new Exception("边缘计算配置信息版本不匹配！");

            // If FuncList or Triggers is missing, the loop over null throws after the Clear. Any
            // failure mid-loop likewise leaves only the functions already added.
            JArray jfuncerr = jbeginfo["EdgeData"]["Data"]["FuncList"] as JArray;
            FunctionList.Clear();
            foreach (JObject item in jfuncerr)
            {
                // Passing FunctionList lets the function compute SerialNo as its index once it is
                // added at the end of the loop.
                EdgeFunction f = new EdgeFunction(FunctionList);
                f.FuncName = item["FuncName"].ToString();
                // DateTime.Parse uses the current culture, matching the culture-dependent ToString
                // used when saving.
                f.ModifyTime = DateTime.Parse(item["DateTime"].ToString());
                f.Author = item["Author"].ToString();
                f.Remake = item["Remake"].ToString();
                f.Content = item["Content"].ToString();

                JArray jtlist = item["Triggers"] as JArray;
                foreach (var titem in jtlist)
                {
                    TriggerMode t = new TriggerMode();
                    t.Type = titem["Type"].ToString();
                    // A missing Time or ObjOffest key yields a null token, which Convert.ToInt32
                    // turns into 0. A missing string key instead throws on ToString.
                    t.Time = Convert.ToInt32(titem["Time"]);
                    t.Condition = titem["Condition"].ToString();
                    t.ObjType = titem["ObjType"].ToString();
                    t.ObjOffest = Convert.ToInt32(titem["ObjOffest"]);
                    t.ValueType = titem["ValueType"].ToString();
                    t.MinValue = titem["MinValue"].ToString();
                    t.MaxValue = titem["MaxValue"].ToString();

                    f.Triggers.Add(t);
                }

                FunctionList.Add(f);
            }
        }

        #region 加载边缘计算配置信息
        public void LoadEdgeConfig(JObject jbedge)
        {
            ParseEdgeDataJsonV1(jbedge);
            // IsLoad is set only after parsing succeeds. A throw leaves the previous flag as it
            // was.
            IsLoad = true;
        }

        /// <summary>
        /// 读取边缘计算配置信息
        /// </summary>
        public void ReadEdgeConfig()
        {
            // The file is decoded as UTF-8, the same encoding WriteEdgeConfig uses.
            byte[] jons = Init.ReadFile("peltaro/edgecomputer/configdata.json");
            string scont = UTF8Encoding.UTF8.GetString(jons);
            Newtonsoft.Json.Linq.JObject jbedge = Newtonsoft.Json.Linq.JObject.Parse(scont);
            ParseEdgeDataJsonV1(jbedge);
            IsLoad = true;
        }
        #endregion 加载边缘计算配置信息

        #region 保存边缘计算配置信息
        /// <summary>
        /// 保存边缘计算配置json数据信息到内存对象,版本1
        /// </summary>
        /// <returns></returns>
        public JObject SaveEdgeDataToJsonV1()
        {
            JObject jbedgecont = new JObject();
            JProperty pbedge = new JProperty("EdgeData", jbedgecont);
            JObject jbedge = new JObject(pbedge);

            #region 头数据
            JProperty p_namever = new JProperty("Version", "1");
            jbedgecont.Add(p_namever);
            #endregion 头数据

            #region 主数据
            // Data and FuncList are created with null values and filled in afterwards, which keeps
            // the nesting EdgeData, Data, FuncList.
            JProperty p_fdata = new JProperty("Data", null);
            jbedgecont.Add(p_fdata);

            JProperty pdfuncs = new JProperty("FuncList", null);
            JObject jdfuncs = new JObject(pdfuncs);
            p_fdata.Value = jdfuncs;
            JArray jfuncerr = new JArray();
            pdfuncs.Value = jfuncerr;
            foreach (var item in FunctionList)
            {
                JProperty p_name = new JProperty("FuncName", item.FuncName);                
                JProperty p_mdate = new JProperty("DateTime", item.ModifyTime.ToString());
                JProperty p_author = new JProperty("Author", item.Author);
                JProperty p_remark = new JProperty("Remake", item.Remake);
                JProperty p_gncont = new JProperty("Content", item.Content);
                JArray jtriggers = new JArray();
                JProperty p_trigger = new JProperty("Triggers", jtriggers);
                JObject jfucc = new JObject(p_name);
                jfucc.Add(p_mdate);
                jfucc.Add(p_author);
                jfucc.Add(p_remark);
                jfucc.Add(p_gncont);
                jfucc.Add(p_trigger);
                jfuncerr.Add(jfucc);

                //保存该功能的所有触发模式
                foreach (var titem in item.Triggers)
                {
                    JProperty p_type = new JProperty("Type", titem.Type);
                    // Time and ObjOffest are saved as JSON numbers and everything else as strings.
                    // The key spellings such as "Remake" and "ObjOffest" must match the parser
                    // exactly.
                    JProperty p_time = new JProperty("Time", titem.Time);
                    JProperty p_condition = new JProperty("Condition", titem.Condition);
                    JProperty p_objtype = new JProperty("ObjType", titem.ObjType);
                    JProperty p_objoffest = new JProperty("ObjOffest", titem.ObjOffest);
                    JProperty p_valuetype = new JProperty("ValueType", titem.ValueType);
                    JProperty p_minvalue = new JProperty("MinValue", titem.MinValue);
                    JProperty p_maxvalue = new JProperty("MaxValue", titem.MaxValue);
                    JObject jt = new JObject(p_type);
                    jt.Add(p_time);
                    jt.Add(p_condition);
                    jt.Add(p_objtype);
                    jt.Add(p_objoffest);
                    jt.Add(p_valuetype);
                    jt.Add(p_minvalue);
                    jt.Add(p_maxvalue);
                    jtriggers.Add(jt);
                }
            }
            #endregion

            return jbedge;
        }

        public void WriteEdgeConfig(byte[] libytes)
        {
            // The JSON is written before the library bytes. If the second write fails, the
            // configuration file has already been replaced.
            JObject jbjson = SaveEdgeDataToJsonV1();

            string sjbeg = jbjson.ToString();
            byte[] jbedges = UTF8Encoding.UTF8.GetBytes(sjbeg);
            Init.WriteFile("peltaro/edgecomputer/configdata.json", jbedges);
            Init.WriteFile("peltaro/edgecomputer/libedgecomputer.so", libytes);
        }
        #endregion 保存边缘计算配置信息

    }    
}
