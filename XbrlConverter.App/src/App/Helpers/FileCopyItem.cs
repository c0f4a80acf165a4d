/*
 * Pairs a source file with the target directory of one queued copy.
 */
using System.IO;

namespace XbrlConverter.App.Helpers
{
  public class FileCopyItem
  {
    public FileInfo File { get; set; }
    public string Directory { get; set; }
  }
}
