/*
 * Hands a feedback report (built by the Suggestion window) to the server: it is stored on the
 * file cloud of the signed-in user as one file named after the time it was sent.
 */
using System;

namespace BoxUser.Business
{
    public static class SuggesReport
    {
        public static void ReportBytes(byte[] report)
        {
            if (UserDoc.Init.FileCloudObj == null)
                throw new Exception(MLanguage.Switch("未登录用户，无法提交反馈", "Not signed in, the feedback cannot be sent"));
            string timestamp;
            string name = "Suggestion_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            if (!UserDoc.Init.FileCloudObj.PushFile(name, report, out timestamp))
                throw new Exception(MLanguage.Switch("反馈提交失败", "Sending the feedback failed"));
        }
    }
}
