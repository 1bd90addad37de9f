/*
 * One row of the all-commands monitor: a TMObject with the command's MQTT type and the number of
 * box words it reads (NumABox), which MonitorTotal21 turns into one read task.
 */
using SolvoTec.Business.ConfigDoc.DevConfig;

namespace SolvoTec.Business.ConfigDoc
{
    public class TMObj21 : TMObject
    {
        public string MqttType { get; set; }

        public int NumABox { get; set; }
    }
}
