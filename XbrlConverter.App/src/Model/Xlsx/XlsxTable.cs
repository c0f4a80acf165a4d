/*
 * Rectangular grid of NPOI cells indexed [column, row]. The table's start and end markers are read
 * from its top-left and top-right cells.
 */
using NPOI.SS.UserModel;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Ячейки таблицы
    /// </summary>
    public class XlsxTable
    {
        public XlsxTable(int sizeX, int sizeY)
        {
            Cells = new ICell[sizeX, sizeY];
        }

        public int LengthX
        {
            get
            {
                if (Cells == null)
                {
                    return 0;
                }
                return Cells.GetLength(0);
            }
        }

        public int LengthY
        {
            get
            {
                if (Cells == null)
                {
                    return 0;
                }

                return Cells.GetLength(1);
            }
        }

        /// <summary>
        /// Text of the top-left cell with a leading T= removed and trimmed. An empty grid gives an
        /// empty string, and text without the prefix is returned unchanged.
        /// </summary>
        public string T
        {
            get
            {
                if (Cells == null || LengthY < 1 || LengthX < 1)
                {
                    return "";
                }
                string value = XlsxUtils.GetCellStringValue(Cells[0, 0]);
                if (value != null && value.StartsWith("T="))
                {
                    value = value.Substring(2).Trim();
                }
                return value;
            }
        }

        public string Z
        {
            get
            {
                if (Cells == null || LengthY < 1 || LengthX < 2)
                {
                    return "";
                }
                // Requires at least two columns, so a single-column table has an empty Z value.
                string value = XlsxUtils.GetCellStringValue(Cells[LengthX - 1, 0]);
                if (value != null && value.StartsWith("Z="))
                {
                    // Removes Z= and the outer parentheses and joins the groups, so "Z=(a),(b)"
                    // becomes "a,b".
                    value = value.Substring(2).Trim()?.TrimStart('(')?.TrimEnd(')')?.Replace("),(", ",")?.Trim() ?? "";
                }

                return value;
            }
        }

        public ICell[,] Cells { get; private set; }
    }
}
