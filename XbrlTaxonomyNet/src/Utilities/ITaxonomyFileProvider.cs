/*
 * Disposable source that opens taxonomy files as streams by file name.
 */
using System;
using System.IO;

namespace XbrlTaxonomyNet.Utilities
{
    public interface ITaxonomyFileProvider : IDisposable
    {
        Stream GetFileByName(string fileName);
    }
}
