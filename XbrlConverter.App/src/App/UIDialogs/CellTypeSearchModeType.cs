/*
 * Pairs a display name with a cell type search mode value, giving a list item a readable label.
 */
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs;

public class CellTypeSearchModeType
{
    #region Properties
    public string? Name { get; set; }
    public CellTypeSearchModeEnum Value { get; set; }
    #endregion Properties

    #region Constructors
    public CellTypeSearchModeType() { }
    #endregion
}
