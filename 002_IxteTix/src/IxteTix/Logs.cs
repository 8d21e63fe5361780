/*
 * Static wrappers around two log4net loggers named loginfo and logerror. Each overload checks
 * whether its level is enabled before writing.
 */
using System;

namespace IxteTix
{
    public class Logs
    {
        private static readonly log4net.ILog loginfo = log4net.LogManager.GetLogger("loginfo");

        private static readonly log4net.ILog logerror = log4net.LogManager.GetLogger("logerror");


        public static void WriteLog(string info)

        {
            if (loginfo.IsInfoEnabled)

            {
                loginfo.Info(info);
            }
        }

        /// <summary>
        /// Exceptions go to logerror at Error level.
        /// </summary>
        public static void WriteLog(string info, Exception se)

        {
            if (logerror.IsErrorEnabled)

            {
                logerror.Error(info, se);
            }
        }

        public static void WriteLog(string info, string se)

        {
            if (loginfo.IsInfoEnabled)

            {
                // The two-string overload joins its texts with "-------" and writes them at Info
                // level.
                loginfo.Info(info + "-------" + se);
            }

        }
    }
}
