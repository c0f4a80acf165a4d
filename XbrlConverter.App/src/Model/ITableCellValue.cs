/*
 * Data cell of a table grid that extends ITableCell. It adds the concept, context, period and unit
 * it maps to, a constraint list for each axis, number formatting, flags for the editor kind,
 * formula-error marks and its index in the table indexer.
 */
using System.Collections.Generic;
using XbrlConverter.Instance;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
    public interface ITableCellValue : ITableCell
    {
        bool CanChangeDecimals { get; }
        bool CellValueEditable { get; }
        string CommentText { get; }
        XbrlTaxonomyNet.IConcept ConceptRef { get; }
        /// <summary>
        /// One constraint list per axis, X, Y and Z, each settable on its own.
        /// </summary>
        List<constrainttype> ConstraintsX { get; set; }
        List<constrainttype> ConstraintsY { get; set; }
        List<constrainttype> ConstraintsZ { get; set; }
        Context ContextRef { get; set; }
        TaxonomyReader.XsdType ElType { get; }
        /// <summary>
        /// Sets enum items from a list of DomainElement; this interface has no matching getter for
        /// them.
        /// </summary>
        void SetSelectedEnumItems(IList<DomainElement> enumItems);
        FormatTypeEnum FormatType { get; set; }
        int FormatValue { get; set; }
        bool HasChildNodeOpenAspectName { get; }
        bool IsOpenAspectNode { get; }
        Period PeriodRef { get; }
        string RestrictionsInfo { get; }
        List<string> TagSelectors { get; set; }
        Unit UnitConstraint { get; set; }
        Unit UnitRef { get; set; }
        bool IsTextBox { get; }
        bool IsComboBox { get; }
        bool IsDatePicker { get; }
        bool IsTextBoxWithGroupNumberSeparators { get; }
        bool HasFormulaError { get; set; }
        bool IsSelectedFormulaErrorCell { get; set; }
        TableIndexerXbrlCell CellIndex { get; }
    }
}
