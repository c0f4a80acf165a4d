/*
 * A single shared placeholder that fills grid cells with no real value. Its read-only members
 * return fixed neutral answers (false, null, empty or default). Setters of members such as
 * Editable, HasComments, FoundCellId and HasFormulaError discard what they are given, so the
 * placeholder never reports itself as found, commented or in error.
 */
using Avalonia.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using XbrlConverter.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Tree
{
    // Empty Object
    /// <summary>
    /// Фейковый класс, чтоб как-то заполнить пустую ячейку
    /// </summary>
    public class TreeEmptyCellValue : ITableCellValue, ITableCell
    {
        /// <summary>
        /// Created on the first read of CellValue. The private constructor leaves CellValue as the
        /// only way to get an instance, so all empty cells share this one object.
        /// </summary>
        static TreeEmptyCellValue instance;
        private TreeEmptyCellValue()
        {
        }
        public static TreeEmptyCellValue CellValue
        {
            get
            {
                return instance ?? (instance = new TreeEmptyCellValue());
            }
        }

        public bool CanChangeDecimals => false;
        public bool CellValueEditable => true;
        public string CommentText => null;
        /// <summary>
        /// Auto-properties like this one do keep what is written, and because the instance is
        /// shared, a value set through one empty cell is seen through every other.
        /// </summary>
        public IConcept ConceptRef { get; set; }
        public List<constrainttype> ConstraintsX { get; set; }
        public List<constrainttype> ConstraintsY { get; set; }
        public List<constrainttype> ConstraintsZ { get; set; }
        public Context ContextRef { get; set; }
        public TaxonomyReader.XsdType ElType => TaxonomyReader.XsdType.стоимостьvalueItemType;
        public FormatTypeEnum FormatType { get; set; }
        public int FormatValue { get; set; }
        public bool HasChildNodeOpenAspectName => false;
        public bool IsOpenAspectNode => false;
        public string LocatorId => null;
        public Period PeriodRef { get; set; }
        public string RestrictionsInfo => null;
        public List<string> TagSelectors { get; set; }
        public Unit UnitConstraint { get; set; }
        public Unit UnitRef { get; set; }
        public string Value { get; set; }
        public string UiValue { get; set; }

        public TableCellItemTypeEnum ItemType => TableCellItemTypeEnum.TextBox;

        /// <summary>
        /// Writes are dropped, so Editable reads false even right after being assigned true.
        /// </summary>
        public bool Editable { get => false; set { } }

        public ObservableCollection<DomainElement> EnumItems => null;

        public DomainElement EnumItem { get; set; }

        public ObservableCollection<DomainElement> SelectedEnumItems => null;

        public bool HasComments { get => false; set { } }

        public TextAlignment TextAlignment => TextAlignment.Left;

        public FootNoteFactLoc LocObj { get; set; }
        public FootNoteLink FootNoteLink { get; set; }
        public List<constrainttype> Constraints { get; set; }
        public string ChildNodeOpenAspectName { get; set; }

        /// <summary>
        /// The setter discards the id, and HasFoundCellId is fixed at false to match.
        /// </summary>
        public string FoundCellId
        {
            get { return null; }
            set { }
        }

        public bool HasFoundCellId
        {
            get { return false; }
        }

        public bool IsSelectedFoundCell
        {
            get { return false; }
            set { }
        }
        public bool IsEnum2EnumerationSetItemType => false;

        public ICommand EditEnum2SetValueCommand { get; set; }

        /// <summary>
        /// Does nothing; EnumItems and SelectedEnumItems stay null.
        /// </summary>
        public void SetSelectedEnumItems(IList<DomainElement> enumItems)
        {
            return;
        }

        public bool IsInViewMode => false;

        public string ToolTip => "";

        public bool ShowToolTip => false;

        public bool IsTextBox => false;

        public bool IsComboBox => false;

        public bool IsDatePicker => false;

        public bool IsTextBoxWithGroupNumberSeparators => false;

        public bool HasFormulaError { get => false; set { } }

        public bool IsSelectedFormulaErrorCell { get => false; set { } }

        public TableIndexerXbrlCell CellIndex => default;

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
