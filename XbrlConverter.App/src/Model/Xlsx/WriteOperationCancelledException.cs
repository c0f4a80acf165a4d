/*
 * Exception type that carries only a message, passed to the base class.
 */
using System;

namespace XbrlConverter.Model.Xlsx
{
    public class WriteOperationCancelledException : Exception
    {
        public WriteOperationCancelledException(string message) : base(message) { }
    }
}
