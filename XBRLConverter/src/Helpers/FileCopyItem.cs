/*
 * Holds a source file and the directory that a queued copy places it in.
 */
using System;

namespace XBRLConverter.Helpers
{
    public class FileCopyItem
    {
        public System.IO.FileInfo File { get; set; }
        public String Directory { get; set; }

        public FileCopyItem() { }


    }

    
}
