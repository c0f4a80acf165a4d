/*
 * Declares the single logging call the validator writes through; level defaults to Debug and the
 * exception is optional.
 */
using System;

namespace XbrlConverter.XbrlCsv
{
    /// <summary>
    /// Logging service interface
    /// </summary>
    public interface ILogService
        {
            void Write(object message, LogLevelEnum level = LogLevelEnum.Debug, Exception exception = null);
        }
}
