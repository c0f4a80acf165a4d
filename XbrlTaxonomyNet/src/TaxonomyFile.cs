/*
 * Tree node for a taxonomy file that splits a path into a file name and a directory and joins them
 * back as FullName.
 */
using System.IO;

namespace XbrlTaxonomyNet
{
    public class TaxonomyFile : GenericElement
    {
        private string _fileName;
        private string _directoryName;

        public string FileName
        {
            get 
            {
                return _fileName; 
            }
            set
            {
                // Only the name part of the given path is kept.
                _fileName = Path.GetFileName(value);
            }
        }

        public string DirectoryName
        { 
            get
            {
                return _directoryName; 
            }
            set
            {
                // The path is made absolute and its last segment is dropped, so "a/b/c.xsd" stores
                // the full path of "a/b", and a directory path without a trailing separator loses
                // its last folder.
                _directoryName = Path.GetDirectoryName(Path.GetFullPath(value));
            }
        }

        public string FullName
        {
            get
            {
                return Path.Combine(DirectoryName, FileName);
            }
        }

        public TaxonomyFile(TaxonomyXBRL taxonomy, string fileName, string directoryName):
                base(taxonomy, null)
        {
            FileName = fileName;
            DirectoryName = directoryName;
        }
    }
}
