/*
 * Declares an empty model type whose instances carry no state and do no work.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;
using XbrlTaxonomyNet;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Table;
namespace XbrlConverter.Model;

/// <summary>
/// Has no members.
/// </summary>
public class TableLinkbaseTree
{
    public TableLinkbaseTree()
    {
    }
}
