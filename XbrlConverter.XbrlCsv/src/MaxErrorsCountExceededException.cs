/*
 * Exception carrying the error limit as MaxErrorsCount; the constructor passes no message to the
 * base class.
 */
using System;

namespace XbrlConverter.XbrlCsv
{
    public class MaxErrorsCountExceededException : Exception
    {
        public MaxErrorsCountExceededException(int maxErrorsCount) {
            this.MaxErrorsCount = maxErrorsCount;
        }

        public int MaxErrorsCount { get; private set; }
    }
}
