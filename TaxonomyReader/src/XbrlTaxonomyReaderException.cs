/*
 * The reader's exception type, built from a message and, optionally, the inner exception it wraps.
 */
using System;

namespace TaxonomyReader;

public class XbrlTaxonomyReaderException : Exception
{
    public XbrlTaxonomyReaderException(string message) : base(message)
    {
    }

    public XbrlTaxonomyReaderException(string message, Exception inner) : base(message, inner)
    {
    }
}
