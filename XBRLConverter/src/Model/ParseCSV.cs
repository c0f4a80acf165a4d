namespace XBRLConverter.Model
{
    /// <summary>
    /// The CSV reader a CsvValues row came from; CsvValues only keeps a reference to it.
    /// </summary>
    public class ParseCSV
    {
    }
}
