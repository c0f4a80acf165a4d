namespace XbrlConverter.Model
{
    /// <summary>
    /// A parsed element of a load source (instance, context, unit, fact, footnote part) that
    /// IXbrlDataLoaderSource.GetSourceFileRelation maps back to its file and line.
    /// </summary>
    public interface IXbrlSourceObject
    {
    }
}
