/*
 * Exception raised with a message, optionally wrapping the exception that caused it.
 */
using System;

namespace TaxonomyReader
{
    public class XbrlTaxonomyReaderException : Exception
    {
        public XbrlTaxonomyReaderException(string message)
            : base(message) { }

        /// <summary>
        /// Keeps the causing exception reachable through InnerException.
        /// </summary>
        public XbrlTaxonomyReaderException(string message,Exception inner)
            : base(message, inner) { }
    }
}
