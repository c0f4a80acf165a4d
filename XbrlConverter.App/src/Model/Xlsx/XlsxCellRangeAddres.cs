using NPOI.SS.UserModel;

namespace XbrlConverter.Model.Xlsx
{
    public class XlsxCellRangeAddres
    {
        public XlsxCellRangeAddres(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            FirstRow = firstRow;
            LastRow = lastRow;
            FirstCol = firstCol;
            LastCol = lastCol;
        }

        private int firstRow;

        public int FirstRow { get => firstRow; set => firstRow = value; }

        private int lastRow;

        public int LastRow { get => lastRow; set => lastRow = value; }

        private int firstCol;

        public int FirstCol { get => firstCol; set => firstCol = value; }

        private int lastCol;

        public int LastCol { get => lastCol; set => lastCol = value; }

        /// <summary>
        /// Needs more than one row and one column between the bounds, i.e. at least a 3x3 span, to
        /// count as valid.
        /// </summary>
        public bool IsValid { get => lastCol - firstCol > 1 && lastRow - firstRow > 1; }

        /// <summary>
        /// Removing a column inside the span shrinks it by one. A column before firstCol shifts
        /// the span left by one, and the result reports whether it is still valid.
        /// </summary>
        public bool UpdateOnDelCol(int idx)
        {
            if (idx < firstCol)
            {
                firstCol--;
                lastCol--;
            }
            else if (idx <= lastCol)
            {
                lastCol--;
            }
            return IsValid;
        }

        public bool UpdateOnDelRow(int idx)
        {
            if (idx < firstRow)
            {
                firstRow--;
                lastRow--;
            }
            else if (idx <= lastRow)
            {
                lastRow--;
            }
            return IsValid;
        }
    }
}
