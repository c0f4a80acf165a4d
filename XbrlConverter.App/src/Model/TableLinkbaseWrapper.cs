/*
 * Settable implementation of ITableLinkbase that holds a table's size, header depths, open-node
 * and code flags and cell grid, with no logic of its own.
 */
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;


namespace XbrlConverter.Model;

public class TableLinkbaseWrapper : ITableLinkbase
{
    public bool HasOpenNodesX { get; set; }

    public bool HasOpenNodesY { get; set; }

    public bool HasRcCodesX { get; set; }

    public bool HasRcCodesY { get; set; }

    public bool IsTableBuilt { get; set; }

    public int HeaderXDepth { get; set; }

    public int HeaderYDepth { get; set; }

    public int HeaderZDepth { get; set; }

    public ITableCell[,] Tab { get; set; }

    public int TableLengthX { get; set; }

    public int TableLengthY { get; set; }
}
