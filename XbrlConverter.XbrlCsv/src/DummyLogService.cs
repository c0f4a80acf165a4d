/*
 * An ILogService that drops every message; the validator's LogService getter falls back to it when
 * nothing is set.
 */
using System;

namespace XbrlConverter.XbrlCsv
{
    public class DummyLogService : ILogService
    {
        public void Write(object message, LogLevelEnum level = LogLevelEnum.Debug, Exception exception = null)
        {
        }
    }
}
