/*
 * A table cell tied to a tree hypercube. CheckFact sets and returns editability by testing the
 * cell's context dimension members against that hypercube and, when one is found, against the
 * primary item for the cell's concept in the hypercube's link.
 */
using System.Collections.Generic;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;

namespace XbrlConverter.Model {
  public class TreeCellValue: TableCellValue {
    public TreeCellValue(IXBRLConverterContext context, IDataService data, IDialogService dialog, ICellSyncService cellSync, TreeItemHypercube treeHypercube) : base(context, data, dialog, cellSync, true) {
      _treeHypercube = treeHypercube;
    }

    public TreeItemHypercube TreeHypercube => _treeHypercube;

    protected override bool CheckFact() {
      // A cell that is already non-editable stays that way and is never re-checked.
      if (!Editable) {
        Editable = false;
        return false;
      }
      List<XbrlTaxonomyNet.Dimension.DimensionMember> list = Utility.GetMembersFromContext(ContextRef);
      XbrlTaxonomyNet.Dimension.PrimaryItem primaryItem = _data.TaxonomyInfo.Taxonomy.Dimensions.PrimaryItems.FindPI((TreeHypercube.Hypercube.Hypercube).Link, ConceptRef);
      // Failing either the hypercube test or the primary item test makes the cell read-only.
      if (!(TreeHypercube.Hypercube.Hypercube).CheckHC(Utility.GetMembersFromContext(ContextRef)) || (primaryItem != null && !primaryItem.CheckHC(list))) {
        Editable = false;
        return false;
      }

      Editable = true;
      return true;
    }

    private TreeItemHypercube _treeHypercube;
  }
}
