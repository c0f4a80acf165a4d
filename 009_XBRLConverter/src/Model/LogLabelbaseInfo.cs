namespace XBRLConverter.Model
{
    /// <summary>
    /// One entry of LogTaxonomyLabelsManager's list of label bases: the file of the base, relative to the
    /// list's folder. The first commit lacks the file.
    /// </summary>
    public class LogLabelbaseInfo
    {
        public string RelativeFileName { get; set; }
    }
}
