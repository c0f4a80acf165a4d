/*
 * Header cell of a table grid that extends ITableCell. It adds its parent header, grid column and
 * column group, nesting level and layout, row code and rollup flags, open-aspect naming for the X
 * and Y axes, and commands that add or delete aspect values.
 */
using System.Collections.Generic;
using Avalonia;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.Grid;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    public interface ITableCellHeader : ITableCell
    {
        /// <summary>
        /// The add command takes the Axis as its parameter, while the delete command below takes
        /// none.
        /// </summary>
        AsyncRelayCommand<Axis> AddAspectValueCommand { get; }
        Thickness BorderThickness { get; set; }
        string ChildNodeOpenAspectNameX { get; set; }
        string ChildNodeOpenAspectNameY { get; set; }
        GridViewDataColumn Column { get; }
        GridViewColumnGroup ColumnGroup { get; }
        AsyncRelayCommand DelAspectValueCommand { get; }
        TaxonomyReader.XsdType ElType { get; }
        bool EmptyNode { get; set; }
        bool ForDataEntry { get; set; }
        bool HasChildNodeOpenAspectName { get; }
        bool HasRollup { get; set; }
        string IdOpenAspectNode { get; set; }
        bool IsLeaf { get; set; }
        bool IsOpenAspectNode { get; }
        string Name { get; set; }
        string NodeOpenAspectName { get; set; }
        List<XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.constrainttype> OpenNodeConstraints { get; set; }
        ITableCellHeader Parent { get; set; }
        string RcCode { get; set; }
        bool Rollup { get; set; }
        string TagSelector { get; set; }
        List<string> TagSelectors { get; set; }
        Thickness YHeaderMargin { get; }
        int YLevel { get; set; }

        /// <summary>
        /// Deletes on one axis; the table and both flags are optional and default to null and
        /// false.
        /// </summary>
        void DelAspectValue(Axis axis, bool delTableData = false, TableLinkbase table = null, bool setParentTupleForDE = false);
    }
}
