/*
 * Pairs a Z string with a table model and precomputes which of the table's data rows count as
 * empty. Assigning Tab resets ValuesExist and the row set, then fills the set from GetEmptyRows
 * for a non-null table. IsEmptyRow only looks an index up in that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Model.Forms.Xlsx
{
    public class FormZLevelTable
    {
        private string z;
        private FormTableModel tab = null;

        public string Z
        {
            get
            { return z; }
            set
            {
                z = value;
            }
        }

        public bool? ValuesExist { get; private set; } = null;

        public FormTableModel Tab
        {
            get
            { return tab; }
            set
            {
                tab = value;
                ValuesExist = null;
                // Clearing also empties any set that a caller took from EmptyRowsIndexes earlier.
                // A non-null table gets a different set.
                emptyRowsIndexes.Clear();
                if (tab is not null)
                {
                    emptyRowsIndexes = GetEmptyRows(tab);
                }
            }
        }

        private HashSet<int> emptyRowsIndexes = new HashSet<int>();
        public HashSet<int> EmptyRowsIndexes { get => emptyRowsIndexes; }

        public bool IsEmptyRow(int y)
        {
            return EmptyRowsIndexes.Contains(y);
        }

        /// <summary>
        /// Rows are found only for a built table with open Y nodes. A row with no data value is
        /// empty when the table has no header columns. Otherwise, scanning header columns right to
        /// left, the first header cell that is blank, is an open aspect node, or is the same cell
        /// object as the one in the row above marks the row empty.
        /// </summary>
        private HashSet<int> GetEmptyRows(FormTableModel tab)
        {
            var res = new HashSet<int>();
            var hasValueInRow = new HashSet<int>();
            if (tab.IsTableBuilt == true && tab.HasOpenNodesY)
            {

                for (int y = tab.HeaderXDepth; y < tab.TableLengthY; y++)
                {
                    for (int x = tab.HeaderYDepth; x < tab.TableLengthX; x++)
                    {
                        if (!String.IsNullOrEmpty(tab.Tab[x, y].UiValue))
                        {
                            hasValueInRow.Add(y);
                            break;
                        }
                    }
                }

                for (int y = tab.TableLengthY - 1; y >= tab.HeaderXDepth; y--)
                {
                    if (!hasValueInRow.Contains(y))
                    {
                        if (tab.HeaderYDepth == 0)
                        {
                            res.Add(y);
                        }
                        else
                        {
                            for (int x = tab.HeaderYDepth - 1; x >= 0; x--)
                            {
                                if (!String.IsNullOrEmpty(tab.Tab[x, y].UiValue))
                                {
                                    // ReferenceEquals catches a header cell spanning this row and
                                    // the one above; the first data row, where y equals
                                    // HeaderXDepth, skips that check. With HeaderYDepth 2, a
                                    // valueless row 6 whose column-1 header is row 5's object is
                                    // empty.
                                    if ((tab.Tab[x, y] is not ITableCellHeader || !((ITableCellHeader)tab.Tab[x, y]).IsOpenAspectNode)
                                        && (y <= tab.HeaderXDepth || !ReferenceEquals(tab.Tab[x, y], tab.Tab[x, y - 1])))
                                    {
                                        continue;
                                    }
                                }

                                res.Add(y);
                                break;
                            }
                        }
                    }
                }

            }

            return res;
        }

    }
}
