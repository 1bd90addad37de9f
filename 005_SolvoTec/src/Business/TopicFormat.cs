/*
 * The naming rule a command name must meet before the box takes it: letters, digits, underscores,
 * braces and Chinese characters only, at most 20 bytes. CheckTopicName throws with the reason.
 */
using System;

namespace SolvoTec.Business
{
    public static class TopicFormat
    {
        public static void CheckTopicName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
            if (!StringFormat.IsChineseName03(name))
                throw new Exception(MLanguage.Switch("指令名称只允许数字、花括号、字母和汉字", "Only Numbers, letters and characters are allowed in order names"));
            if (StringFormat.GetByteLength(name) > 20)
                throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
        }
    }
}
