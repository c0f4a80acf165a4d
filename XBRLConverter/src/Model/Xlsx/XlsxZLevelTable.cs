/*
 * Tracks which data rows and columns of one laid-out table carry values. A table is assigned
 * through Tab, which drops any earlier result. CheckValExists then scans the grid once, fills
 * RowsWithVals and ColsWithVals, and caches whether any data cell is non-blank. IsValExistsRow and
 * IsValExistsCol only read those sets, so they give meaningful answers only after CheckValExists
 * has run for the current Tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XBRLConverter.Model.Xlsx
{
    public class XlsxZLevelTable
    {
        /// <summary>
        /// Cached result of CheckValExists; null means it has not yet been computed for the current
        /// Tab.
        /// </summary>
        private bool? valuesExist = null;
        private TLBUiModel tab = null;
        private string t;
        private string z;
        private HashSet<int> rowsWithVals = new HashSet<int>();
        private HashSet<int> colsWithVals = new HashSet<int>();

        public XlsxZLevelTable()
        {
            
        }

        public bool? ValuesExist
        {
            get { return valuesExist; }
            private set { valuesExist = value; }
        }
        public TLBUiModel Tab
        {
            get { return tab; }
            // Resetting the cache and both sets here makes the next CheckValExists rescan the new
            // grid.
            set {
                tab = value;
                valuesExist = null;
                rowsWithVals.Clear();
                colsWithVals.Clear();
                }
        }
        public string T
        {
            get { return t; }
            set { t = value; }
        }
        public string Z
        {
            get { return z; }
            set { z = value; }
        }
        /// <summary>
        /// Returns the live set, not a copy, so changes made by callers affect later IsValExistsRow
        /// checks.
        /// </summary>
        public HashSet<int> RowsWithVals
        {
            get { return rowsWithVals; }
        }
        public HashSet<int> ColsWithVals
        {
            get { return colsWithVals; }
        }
        public bool IsValExistsRow(int y)
        {
            return RowsWithVals.Contains(y);
        }
        public bool IsValExistsCol(int x)
        {
            return ColsWithVals.Contains(x);
        }
        /// <summary>
        /// Marks row y and column x independently; callers pass 0 for the axis they do not mean to
        /// mark, which also adds 0 to that other set.
        /// </summary>
        public void SetValExists(int x, int y)
        {
            RowsWithVals.Add(y);
            ColsWithVals.Add(x);
        }
        /// <summary>
        /// Spreads a row mark over all rows covered by the same open header cell. A header spanning
        /// several rows appears as the same object in each of them, so the method walks up (never
        /// into the column-header rows) and down while the reference matches. Example: one header
        /// object in rows 5 to 7 of column 1, found at row 6, marks rows 5 and 7.
        /// </summary>
        private void SetWholeOpenNodeHeaderYValExists(ITableCellHeader lastOpenNodeInHeader, int lastOpenNodeInHeaderX, int lastOpenNodeInHeaderY)
        {
            int tmpY = lastOpenNodeInHeaderY - 1;
            ITableCell c = null;
            while (tmpY > tab.HeaderXDepth - 1)
            {
                c = tab.Tab[lastOpenNodeInHeaderX, tmpY];
                if (c == lastOpenNodeInHeader)
                    SetValExists(0, tmpY);
                else
                    break;
                tmpY--;
            }
            tmpY = lastOpenNodeInHeaderY + 1;
            while (tmpY < tab.TableLengthY)
            {
                c = tab.Tab[lastOpenNodeInHeaderX, tmpY];
                if (c == lastOpenNodeInHeader)
                    SetValExists(0, tmpY);
                else
                    break;
                tmpY++;
            }
        }
        /// <summary>
        /// Column counterpart of the method above: walks left, never into the row-header columns,
        /// and right while the same header object spans the columns.
        /// </summary>
        private void SetWholeOpenNodeHeaderXValExists(ITableCellHeader lastOpenNodeInHeader, int lastOpenNodeInHeaderX, int lastOpenNodeInHeaderY)
        {
            int tmpX = lastOpenNodeInHeaderX - 1;
            ITableCell c = null;
            while (tmpX > tab.HeaderYDepth - 1)
            {
                c = tab.Tab[tmpX, lastOpenNodeInHeaderY];
                if (c == lastOpenNodeInHeader)
                    SetValExists(tmpX, 0);
                else
                    break;
                tmpX--;
            }
            tmpX = lastOpenNodeInHeaderX + 1;
            while (tmpX < tab.TableLengthX)
            {
                c = tab.Tab[tmpX, lastOpenNodeInHeaderY];
                if (c == lastOpenNodeInHeader)
                    SetValExists(tmpX, 0);
                else
                    break;
                tmpX++;
            }
        }
        /// <summary>
        /// Runs a row pass, then a column pass, over the data area. Returns true only if some data
        /// cell has a non-whitespace UiValue; the sets may still be filled when it returns false.
        /// </summary>
        public bool CheckValExists()
        {
            bool result = false;
            // A repeat call returns the cached answer without touching the sets.
            if (valuesExist != null)
                return (bool)valuesExist;

            bool foundOpenNode = false;
            ITableCellHeader lastOpenNodeInHeader = null;
            int lastOpenNodeInHeaderX = 0;
            int lastOpenNodeInHeaderY = 0;

            for (int y = tab.HeaderXDepth; y < tab.TableLengthY; y++)
            {
                foundOpenNode = false;
                lastOpenNodeInHeader = null;
                lastOpenNodeInHeaderX = 0;
                lastOpenNodeInHeaderY = 0;
                // Scans the row-header columns from the innermost outward and keeps the first open
                // aspect node.
                for (int x = tab.HeaderYDepth - 1; x >= 0; x--)
                {
                    if (tab.Tab[x, y] is ITableCellHeader th && th.IsOpenAspectNode)
                    {
                        foundOpenNode = true;
                        lastOpenNodeInHeader = th;
                        lastOpenNodeInHeaderX = x;
                        lastOpenNodeInHeaderY = y;
                        break;
                    }
                }
                //if the aspect header does not have Open node (e.g. explicit dimension)
                // then the whole row will contain the value
                if (foundOpenNode == false)
                {
                    SetValExists(0, y);
                }
                // if the aspect header does have an Open node we need to check if there is
                // a value on the row and if so the row & the whole span of the Open node 
                // will contain the value
                for (int x = tab.HeaderYDepth; x < tab.TableLengthX; x++)
                {
                    // A value marks its own row and column, then the whole span of the row's open
                    // header.
                    string v = tab.Tab[x, y]?.UiValue;
                    if (!String.IsNullOrWhiteSpace(v))
                    {
                        SetValExists(x, y);
                        SetWholeOpenNodeHeaderYValExists(lastOpenNodeInHeader, lastOpenNodeInHeaderX, lastOpenNodeInHeaderY);
                        result = true;
                    }
                }
            }
            // Repeats the scan transposed: column headers are searched from the bottom header row
            // upward, and a column with no open node counts as having values.
            for (int x = tab.HeaderYDepth; x < tab.TableLengthX; x++)
            {
                foundOpenNode = false;
                lastOpenNodeInHeader = null;
                lastOpenNodeInHeaderX = 0;
                lastOpenNodeInHeaderY = 0;
                for (int y = tab.HeaderXDepth - 1; y >= 0; y--)
                {
                    if (tab.Tab[x, y] is ITableCellHeader th && th.IsOpenAspectNode)
                    {
                        foundOpenNode = true;
                        lastOpenNodeInHeader = th;
                        lastOpenNodeInHeaderX = x;
                        lastOpenNodeInHeaderY = y;
                        break;
                    }
                }
                if (foundOpenNode == false)
                {
                    SetValExists(x, 0);
                }
                for (int y = tab.HeaderXDepth; y < tab.TableLengthY; y++)
                {
                    string v = tab.Tab[x, y]?.UiValue;
                    if (!String.IsNullOrWhiteSpace(v))
                    {
                        SetValExists(x, y);
                        SetWholeOpenNodeHeaderXValExists(lastOpenNodeInHeader, lastOpenNodeInHeaderX, lastOpenNodeInHeaderY);
                        result = true;
                    }
                }
            }

            valuesExist = result;
            return result;
        }
    }
}
