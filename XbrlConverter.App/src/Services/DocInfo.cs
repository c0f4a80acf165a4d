namespace XbrlConverter.Services
{
    /// <summary>
    /// One documentation text for the documentation panel, with what it documents.
    /// </summary>
    public class DocInfo
    {
        public DocInfo(DocInfoType infoType, string info)
        {
            InfoType = infoType;
            Info = info;
        }

        public DocInfoType InfoType { get; }

        public string Info { get; }
    }
}
