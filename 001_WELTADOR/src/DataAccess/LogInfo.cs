/*
 * Carries one operation log entry as public strings; the four-argument constructor stamps the
 * current local time and an empty remark.
 */
using System;

namespace DataAccess
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class LogInfo
    {
        public string type;     //日志类型
        public string info;     //日志内容
        public string w_user;   //操作人
        public string c_user;   //复核人
        public string time;     //时间
        public string remark;

        public LogInfo()
        {
        }

        public LogInfo(string type, string info, string w_user, string c_user)
        {
            this.type = type;
            this.info = info;
            this.w_user = w_user;
            this.c_user = c_user;
            // Local time on a 24-hour clock, formatted as year-month-day followed by
            // hour-minute-second.
            this.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this.remark = "";
        }
    }
}
