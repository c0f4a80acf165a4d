namespace XbrlConverter.Model
{
    /// <summary>
    /// A renamed member of an open (typed) dimension: the dimension's element id, its QName
    /// (the aspect as written in the table constraints), the old and the new value.
    /// </summary>
    public class OpenDimensionMemberChangedInfo
    {
        public OpenDimensionMemberChangedInfo(string id, string aspect, string oldValue, string newValue)
        {
            Id = id;
            Aspect = aspect;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Id { get; }

        public string Aspect { get; }

        public string OldValue { get; }

        public string NewValue { get; }
    }
}
