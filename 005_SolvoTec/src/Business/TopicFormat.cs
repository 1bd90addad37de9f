/*
 * Checks a command (topic) name the way the Excel import does: not empty, only the allowed
 * characters, at most 20 bytes. Throws with the reason otherwise.
 */
using System;

namespace SolvoTec.Business
{
    public static class TopicFormat
    {
        public static void CheckTopicName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Exception(MLanguage.Switch("指令名称为空", "Command name is empty"));
            if (!StringFormat.IsChineseName03(name)) throw new Exception(MLanguage.Switch("指令名称有非法字符", "Command name has illegal characters"));
            if (StringFormat.GetByteLength(name) > 20) throw new Exception(MLanguage.Switch("指令名称过长", "Command name is too long"));
        }
    }
}
