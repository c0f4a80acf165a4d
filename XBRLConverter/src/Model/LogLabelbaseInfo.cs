namespace XBRLConverter.Model
{
    /// <summary>
    /// One entry of LogTaxonomyLabelsManager's list of label bases: the file of the base, relative to the
    /// list's folder.
    /// </summary>
    public class LogLabelbaseInfo
    {
        public string RelativeFileName { get; set; }
    }
}
