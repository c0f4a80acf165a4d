/*
 * Wraps a failure while reading an XBRL instance, and always needs both a message and a cause.
 */
using System;

namespace XbrlAssertionNet.Exceptions;

public class XbrlInstanceReadingException : Exception
{
    public XbrlInstanceReadingException(string message, Exception cause) : base(message, cause)
    {
    }
}
