/*
 * Sends messages to the log4net logger named "log", configured from log4net.config, and prefixes
 * each message with the file, method and line of the caller.
 */
using System;
using System.Text;
using System.Diagnostics;
using log4net;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace UIRPACore.Logger
{
    public static class Log
    {
        /// <summary>
        /// Looked up on every call by name, so each level method writes to the same logger.
        /// </summary>
        private static ILog iLog
        {
            get
            { 
                return log4net.LogManager.GetLogger("log");
            }
        }

        public static void Debug(object arg)
        {
            iLog.Debug(AddDebugInfo() + arg);
        }

        public static void Info(object arg)
        {
            iLog.Info(AddDebugInfo() + arg);
        }

        public static void Warn(object arg)
        {
            iLog.Warn(AddDebugInfo() + arg);
        }

        public static void Error(object arg)
        {
            iLog.Error(AddDebugInfo() + arg);
        }


        public static void Fatal(object arg)
        {
            iLog.Fatal(AddDebugInfo() + arg);
        }

        /// <summary>
        /// Frame 0 is this method, frame 1 the Log level method and frame 2 its caller. When Run
        /// logs an error, the reported method is therefore Run. Without debug symbols, the file
        /// name is empty and the line is 0.
        /// </summary>
        private static string AddDebugInfo()
        {
            try
            {
                StackTrace st = new StackTrace(true);
                StackFrame[] frames = st.GetFrames();
                StringBuilder sb = new StringBuilder();
                if (frames != null)
                {
                    sb.Append(" FileName:" + frames[2].GetFileName());
                    sb.Append(" Method:" + frames[2].GetMethod().Name);
                    sb.Append(" LineNumber::" + frames[2].GetFileLineNumber());
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                // The exception is printed and then rethrown, so the logging call itself fails.
                Console.WriteLine(e);
                throw;
            }
        }
    }

}
