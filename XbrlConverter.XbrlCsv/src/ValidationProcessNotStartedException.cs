/*
 * Thrown by ValidationStart when the checker's start request still fails on the last retry, with
 * that failure kept as the inner exception.
 */
using System;

namespace XbrlConverter.XbrlCsv
{
    public class ValidationProcessNotStartedException : Exception
    {
        public ValidationProcessNotStartedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
