/*
 * Exception for xfi function errors, built with a message alone or with an inner exception.
 */
using System;

namespace XbrlAssertionNet.Exceptions;

public class XfiException : Exception
{
    public XfiException(string message) : base(message)
    {
    }

    public XfiException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
