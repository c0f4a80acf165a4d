namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// Tree node that adds nothing to TreeItem beyond passing the provider on.
    /// </summary>
    public class TreeItemDummy : TreeItem
    {
        public TreeItemDummy(ITreeInformationProvider informationProvider) : base(informationProvider)
        {
        }
    }
}
