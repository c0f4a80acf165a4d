/*
 * Exception carrying only a message, which is handed unchanged to Exception.
 */
using System;

namespace XbrlConverter.Assertion.Formula
{
    public class EvaluatedEmptySequenceException : Exception
    {
        #region Constructors
        public EvaluatedEmptySequenceException(string x) : base(x)
        {
        }
        #endregion;
    }
}
