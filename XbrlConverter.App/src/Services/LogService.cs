/*
 * Sends messages to one log4net logger named after LogService. The logger is kept in a static
 * field, so every instance writes through the same logger.
 */
using System;
using System.Diagnostics;
using log4net;
using System.Reflection;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Singeton like loger Service
    /// </summary>
    public class LogService : ILogService
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// level defaults to Debug and selects the matching log4net method; exception may be null.
        /// A level outside the five cases writes nothing.
        /// </summary>
        public void Write(object message, LogLevelEnum level = LogLevelEnum.Debug, Exception exception = null)
        {
            switch (level)
            {
                case LogLevelEnum.Info:
                    log.Info(message, exception);
                    break;
                case LogLevelEnum.Debug:
                    log.Debug(message, exception);
                    break;
                case LogLevelEnum.Warn:
                    log.Warn(message, exception);
                    break;
                case LogLevelEnum.Error:
                    log.Error(message, exception);
                    break;
                case LogLevelEnum.Fatal:
                    log.Fatal(message, exception);
                    break;

            }
        }

    }
}
