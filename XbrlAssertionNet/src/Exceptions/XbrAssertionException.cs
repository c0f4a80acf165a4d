/*
 * Base exception for assertion errors. The constructor that takes only a cause reuses the cause's
 * message, so passing null there throws a NullReferenceException.
 */
using System;

namespace XbrlAssertionNet.Exceptions;

public class XbrAssertionException : Exception
{
    public XbrAssertionException(Exception cause) : base(cause.Message, cause)
    {
    }

    public XbrAssertionException(string message, Exception cause) : base(message, cause)
    {
    }

    public XbrAssertionException(string message) : base(message)
    {
    }
}
