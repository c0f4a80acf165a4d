using System;

namespace XbrlConverter.Model
{
    /// <summary>
    /// A load of report data by XbrlDataLoader that did not complete.
    /// </summary>
    public class XbrlLoaderException : Exception
    {
        public XbrlLoaderException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// The user stopped the load.
    /// </summary>
    public class XbrlLoaderUserCancelledException : XbrlLoaderException
    {
        public XbrlLoaderUserCancelledException(string message) : base(message) { }
    }

    /// <summary>
    /// The load failed on an error.
    /// </summary>
    public class XbrlLoaderLoadErrorException : XbrlLoaderException
    {
        public XbrlLoaderLoadErrorException(string message, Exception innerException) : base(message, innerException) { }
    }
}
