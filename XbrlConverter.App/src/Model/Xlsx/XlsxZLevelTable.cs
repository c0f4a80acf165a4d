/*
 * Works out which rows and columns of a table's cell grid hold reported values and keeps the
 * answer in two index sets and a cached flag. The grid is indexed [column, row]. Rows from
 * HeaderXDepth on and columns from HeaderYDepth on form the fact area, with header rows above it
 * and header columns to its left. Assigning Tab clears the sets and the cache, so Tab must be set
 * before CheckValExists, which fills the sets and caches whether any fact cell has a value.
 */
namespace XbrlConverter.Model.Xlsx
{
    public class XlsxZLevelTable
    {
        public XlsxZLevelTable()
        {
        }

        /// <summary>
        /// Stays null until CheckValExists runs for the current Tab; after that, CheckValExists
        /// returns this cached answer without scanning again.
        /// </summary>
        public bool? ValuesExist { get; private set; } = null;

        private ITableLinkbase? tab = null;
        public ITableLinkbase? Tab
        {
            get { return tab; }
            set
            {
                tab = value;
                ValuesExist = null;
                rowsWithVals.Clear();
                colsWithVals.Clear();
            }
        }
        private string? t = null;
        public string? T
        {
            get { return t; }
            set { t = value; }
        }
        private string? z = null;
        public string? Z
        {
            get { return z; }
            set { z = value; }
        }
        private HashSet<int> rowsWithVals = new HashSet<int>();
        public HashSet<int> RowsWithVals
        {
            get { return this.rowsWithVals; }
        }
        private HashSet<int> colsWithVals = new HashSet<int>();
        public HashSet<int> ColsWithVals
        {
            get { return this.colsWithVals; }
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
        /// Marks a row and a column together. Callers pass 0 for the side they do not care about,
        /// which also marks index 0.
        /// </summary>
        public void SetValExists(int x, int y)
        {
            RowsWithVals.Add(y);
            ColsWithVals.Add(x);
        }
        /// <summary>
        /// Also marks every row that the same open-node header cell spans. It walks up from the
        /// given row to the first fact row and down to the end of the table, as long as the header
        /// column holds that same object, compared by reference.
        /// </summary>
        private void SetWholeOpenNodeHeaderYValExists(ITableCellHeader lastOpenNodeInHeader, int lastOpenNodeInHeaderX, int lastOpenNodeInHeaderY)
        {
            int i = lastOpenNodeInHeaderY - 1;
            while (i > tab.HeaderXDepth - 1)
            {
                if (tab.Tab[lastOpenNodeInHeaderX, i] != lastOpenNodeInHeader)
                {
                    break;
                }
                SetValExists(0, i);
                i--;
            }
            i = lastOpenNodeInHeaderY + 1;
            while (i < tab.TableLengthY)
            {
                if (tab.Tab[lastOpenNodeInHeaderX, i] != lastOpenNodeInHeader)
                {
                    break;
                }
                SetValExists(0, i);
                i++;
            }
        }
        /// <summary>
        /// Column counterpart of the method above: marks the columns that the same header cell
        /// spans in the given header row, stopping at the left header area.
        /// </summary>
        private void SetWholeOpenNodeHeaderXValExists(ITableCellHeader lastOpenNodeInHeader, int lastOpenNodeInHeaderX, int lastOpenNodeInHeaderY)
        {
            int i = lastOpenNodeInHeaderX - 1;
            while (i > tab.HeaderYDepth - 1)
            {
                if (tab.Tab[i, lastOpenNodeInHeaderY] != lastOpenNodeInHeader)
                {
                    break;
                }
                SetValExists(i, 0);
                i--;
            }
            i = lastOpenNodeInHeaderX + 1;
            while (i < tab.TableLengthX)
            {
                if (tab.Tab[i, lastOpenNodeInHeaderY] != lastOpenNodeInHeader)
                {
                    break;
                }
                SetValExists(i, 0);
                i++;
            }
        }

        public bool CheckValExists()
        {
            if (ValuesExist != null)
            {
                return (bool)ValuesExist;
            }
            bool hasValues = false;
            // In the first pass, each fact row that has no open aspect node in its left header is
            // kept no matter what. A row that has one is kept only if one of its facts has a
            // value.
            for (int headerRow = tab.HeaderXDepth; headerRow < tab.TableLengthY; headerRow++)
            {
                bool hasOpenNodeInHeaderLeftPart = false;
                ITableCellHeader? lastOpenNodeInHeader = null;
                int lastOpenNodeInHeaderX = 0;
                int lastOpenNodeInHeaderY = 0;
                // Scans the header columns from right to left, so the open node nearest the fact
                // area is the one used.
                for (int headerColumn = tab.HeaderYDepth - 1; headerColumn >= 0; headerColumn--)
                {
                    ITableCellHeader? thx = tab.Tab[headerColumn, headerRow] as ITableCellHeader;
                    if (thx != null && thx.IsOpenAspectNode)
                    {
                        hasOpenNodeInHeaderLeftPart = true;
                        lastOpenNodeInHeader = thx;
                        lastOpenNodeInHeaderX = headerColumn;
                        lastOpenNodeInHeaderY = headerRow;
                        break;
                    }
                }
                if (!hasOpenNodeInHeaderLeftPart)
                {
                    SetValExists(0, headerRow);
                }
                for (int factColumn = tab.HeaderYDepth; factColumn < tab.TableLengthX; factColumn++)
                {
                    if (!string.IsNullOrWhiteSpace(tab.Tab[factColumn, headerRow]?.UiValue))
                    {
                        SetValExists(factColumn, headerRow);
                        // For example, a value at [3,5] marks row 5 and column 3. If the open node
                        // found for row 5 spans rows 4 to 6, rows 4 and 6 are marked too.
                        SetWholeOpenNodeHeaderYValExists(lastOpenNodeInHeader, lastOpenNodeInHeaderX, lastOpenNodeInHeaderY);
                        hasValues = true;
                    }
                }
            }
            // The second pass mirrors the first for fact columns. It uses the header rows above
            // them and scans from the lowest header row upward.
            for (int headerColumn = tab.HeaderYDepth; headerColumn < tab.TableLengthX; headerColumn++)
            {
                bool hasOpenNodeInHeaderAboveHalf = false;
                ITableCellHeader? lastOpenNodeInHeader = null;
                int lastOpenNodeInHeaderX = 0;
                int lastOpenNodeInHeaderY = 0;
                for (int headerRow = tab.HeaderXDepth - 1; headerRow >= 0; headerRow--)
                {
                    ITableCellHeader? thx = tab.Tab[headerColumn, headerRow] as ITableCellHeader;
                    if (thx != null && thx.IsOpenAspectNode)
                    {
                        hasOpenNodeInHeaderAboveHalf = true;
                        lastOpenNodeInHeader = thx;
                        lastOpenNodeInHeaderX = headerColumn;
                        lastOpenNodeInHeaderY = headerRow;
                        break;
                    }
                }
                if (!hasOpenNodeInHeaderAboveHalf)
                {
                    SetValExists(headerColumn, 0);
                }
                for (int factRow = tab.HeaderXDepth; factRow < tab.TableLengthY; factRow++)
                {
                    if (!string.IsNullOrWhiteSpace(tab.Tab[headerColumn, factRow]?.UiValue))
                    {
                        SetValExists(headerColumn, factRow);
                        SetWholeOpenNodeHeaderXValExists(lastOpenNodeInHeader, lastOpenNodeInHeaderX, lastOpenNodeInHeaderY);
                        hasValues = true;
                    }
                }
            }
            // Caches the result, so later edits to the cells are not seen until Tab is assigned
            // again.
            ValuesExist = hasValues;
            return hasValues;
        }
    }
}
