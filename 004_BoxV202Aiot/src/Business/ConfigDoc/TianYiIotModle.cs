/*
 * The TianYi thing model as the pages show it: the monitor topics sorted into the four service
 * kinds (data report, event report, command issue, command response) and, for each kind, how many
 * distinct services the model has. DevTopic.GetTianYiIotInfoObj fills it.
 */
using System.Collections.Generic;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class TianYiIotModle
    {
        public List<ComTopic> DataReportObjs = new List<ComTopic>();
        public List<ComTopic> EventReportObjs = new List<ComTopic>();
        public List<ComTopic> CmdIssueObjs = new List<ComTopic>();
        public List<ComTopic> CmdResponseObjs = new List<ComTopic>();

        public int DataReportServeNum { get; set; }
        public int EventReportServeNum { get; set; }
        public int CommandServeNum { get; set; }
        public int CommandResponseServeNum { get; set; }

        /// <summary>
        /// The home page checks this count before it opens a topic list.
        /// </summary>
        public int DataReportNum { get { return DataReportServeNum; } }
    }
}
