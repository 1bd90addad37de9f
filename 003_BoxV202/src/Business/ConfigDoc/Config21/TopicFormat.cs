/*
 * The rule a command name must keep before it is stored: present, only the characters
 * StringFormat.IsChineseName03 allows, at most 20 bytes as GetByteLength counts them, and not a
 * bare number. A name that breaks it throws with the reason.
 */
using System;

namespace BoxV2_02.Business.ConfigDoc.Config21
{
    public static class TopicFormat
    {
        public static void CheckTopicName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Exception(MLanguage.Switch("指令名称不能为空", "The command name cannot be empty"));
            if (!StringFormat.IsChineseName03(name)) throw new Exception(MLanguage.Switch("指令名称有非法字符", "The command name contains illegal characters"));
            if (StringFormat.GetByteLength(name) > 20) throw new Exception(MLanguage.Switch("指令名称长度不能超过20个字节", "The command name cannot be longer than 20 bytes"));
            if (StringFormat.IsNumber(name)) throw new Exception(MLanguage.Switch("指令名称不能是纯数字", "The command name cannot be a number only"));
        }
    }
}
