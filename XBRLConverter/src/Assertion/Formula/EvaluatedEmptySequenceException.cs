/*
 * Defines an exception whose only content is the message passed to Exception.
 */
namespace XBRLConverter.Assertion.Formula
{
    using Instance;
    using System;

    public class EvaluatedEmptySequenceException: Exception
    {
            public EvaluatedEmptySequenceException(string x) : base(x) { }
    }
}
