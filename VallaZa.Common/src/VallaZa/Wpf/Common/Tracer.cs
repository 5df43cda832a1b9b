using NLog;

namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// Trace-level log lines, written through NLog.
    /// </summary>
    public static class Tracer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static void Write(string category, string message)
        {
            logger.Trace("{0}: {1}", category, message);
        }
    }
}
