/*
 * Exception type that carries only a message, passed to the base class.
 */
using System;

namespace XbrlConverter.Model.Xlsx
{
    public class LoadOperationCancelledException : Exception
    {
        public LoadOperationCancelledException(string message) : base(message) { }
    }
}
