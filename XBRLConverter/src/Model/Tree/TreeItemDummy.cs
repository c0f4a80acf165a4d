/*
 * Tree node that adds nothing to TreeItem; it only passes the information provider to the base.
 */
namespace XBRLConverter.Model.Tree
{
    public class TreeItemDummy : TreeItem
    {
        public TreeItemDummy(ITreeInformationProvider informationProvider) : base(informationProvider)
        {
        }
    }
}
