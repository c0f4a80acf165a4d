/*
 * File name, description and line number that locate a loaded item; the line number may be null.
 */
namespace XbrlConverter.Model
{
    public interface IXbrlDataLoaderSourceFileRelation
    {
        string FileName { get; }

        string FileDescription { get; }

        int? LineNumber { get; }
    }
}
