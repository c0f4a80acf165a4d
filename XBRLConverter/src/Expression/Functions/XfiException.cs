/*
 * Internal exception type whose two constructors pass a message, and optionally an inner
 * exception, unchanged to Exception.
 */
using System;

namespace XBRLConverter.Expression.Functions
{
    internal class XfiException : Exception
    {
        public XfiException(string Message)
            : base(Message)
        {
        }

        public XfiException(string Message, Exception Inner)
            : base(Message, Inner)
        {
        }
    }
}
