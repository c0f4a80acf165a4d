/*
 * Holds a snapshot of a built table, taken either from a TableLinkbase or from another
 * FormTableModel. Both constructors copy the cell matrix, the X and Y table lengths, the X, Y and
 * Z header depths, the built flag and the open-node flags. Neither constructor sets HasRcCodesX or
 * HasRcCodesY, so both start false.
 */
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Forms.Xlsx;

/// <summary>
/// Модель активной таблицы (таксономия)
/// </summary>
public class FormTableModel
{
    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public FormTableModel(TableLinkbase tableLinkbase)
    {
        // Tab is an array, so only its reference is copied. This model and the source linkbase
        // share one cell matrix, and a cell changed through either one is seen by both.
        Tab = tableLinkbase.Tab;
        IsTableBuilt = tableLinkbase.IsTableBuilt;
        HasOpenNodesX = tableLinkbase.HasOpenNodesX;
        HasOpenNodesY = tableLinkbase.HasOpenNodesY;
        TableLengthX = tableLinkbase.TableLengthX;
        TableLengthY = tableLinkbase.TableLengthY;
        TableLengthX = tableLinkbase.TableLengthX;
        TableLengthY = tableLinkbase.TableLengthY;
        HeaderXDepth = tableLinkbase.HeaderXDepth;
        HeaderYDepth = tableLinkbase.HeaderYDepth;
        HeaderZDepth = tableLinkbase.HeaderZDepth;
    }

    /// <summary>
    /// Размер таблицы по горизонтали
    /// </summary>
    public int TableLengthX { get; set; }
    /// <summary>
    /// Размер таблицы по вертикали
    /// </summary>
    public int TableLengthY { get; set; }
    public int HeaderXDepth { get; set; }
    public int HeaderYDepth { get; set; }
    public int HeaderZDepth { get; set; }

    public bool IsTableBuilt { get; set; }
    public ITableCell[,] Tab { get; set; }
    public bool HasOpenNodesX { get; set; }
    public bool HasOpenNodesY { get; set; }
    public bool HasRcCodesX { get; set; }
    public bool HasRcCodesY { get; set; }

    /// <summary>
    /// Copies the same fields from another model and again shares its Tab array. HasRcCodesX and
    /// HasRcCodesY are not carried over, so the copy has them false even when the source has them
    /// true.
    /// </summary>
    public FormTableModel(FormTableModel tableLinkbase)
    {
        Tab = tableLinkbase.Tab;
        IsTableBuilt = tableLinkbase.IsTableBuilt;
        HasOpenNodesX = tableLinkbase.HasOpenNodesX;
        HasOpenNodesY = tableLinkbase.HasOpenNodesY;
        TableLengthX = tableLinkbase.TableLengthX;
        TableLengthY = tableLinkbase.TableLengthY;
        TableLengthX = tableLinkbase.TableLengthX;
        TableLengthY = tableLinkbase.TableLengthY;
        HeaderXDepth = tableLinkbase.HeaderXDepth;
        HeaderYDepth = tableLinkbase.HeaderYDepth;
        HeaderZDepth = tableLinkbase.HeaderZDepth;
    }
}
