using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Media;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Header cell that repeats the header of the row above (a merged header): shown blank, with the
    /// border of the merged block.
    /// </summary>
    public class TableCellEmptyHeader : ITableCell
    {
        public TableCellEmptyHeader(Thickness borderThickness, string value)
        {
            BorderThickness = borderThickness;
            Value = value;
            UiValue = value;
        }

        public Thickness BorderThickness { get; set; }
        public string Value { get; set; }
        public string UiValue { get; set; }
        public TableCellItemTypeEnum ItemType => TableCellItemTypeEnum.TextBox;
        public bool Editable { get => false; set { } }
        public ObservableCollection<DomainElement> EnumItems => null;
        public DomainElement EnumItem { get; set; }
        public ObservableCollection<DomainElement> SelectedEnumItems => null;
        public bool HasComments { get => false; set { } }
        public TextAlignment TextAlignment => TextAlignment.Left;
        public List<constrainttype> Constraints { get; set; }
        public string ChildNodeOpenAspectName { get; set; }
        public string FoundCellId { get; set; }
        public bool HasFoundCellId => false;
        public bool IsSelectedFoundCell { get; set; }
        public bool IsInViewMode => false;
        public bool ShowToolTip => false;
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}
