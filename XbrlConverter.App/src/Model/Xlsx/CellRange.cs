/*
 * Plain data holders for sheet layout. CellRange keeps one cell's text, how many columns it spans,
 * a concept name and an editable flag. SheetModel keeps a table's width, height and header sizes
 * next to shared layout constants. Neither class does any work beyond storing values.
 */
using NPOI.SS.UserModel;

namespace XbrlConverter.Model.Xlsx
{
    internal class CellRange
    {
        private string value;

        private int colspan;

        private string conceptName;

        private bool isEditable;

        public string Value { get => value; set => this.value = value; }
        public int Colspan { get => colspan; set => colspan = value; }
        public string ConceptName { get => conceptName; set => conceptName = value; }
        public bool IsEditable { get => isEditable; set => isEditable = value; }
    }

    internal class SheetModel
    {
        public const int INDENT_SIZE = 6; // in pixels
        public const int GRID_DIVIDER_HORIZONTAL = 1; // 1px border between rows
        public const int GRID_DIVIDER_VERTICAL = 1; // 1px border between cols
        public const int GRID_LABELS_OFFSET = 1; // the first row used by resource links
        public const int PERIODS_TOP_OFFSET = 4; // the first row to the periods bunch
        public const int COLUMN_WIDTH_HEADER = 12750;
        public const int COLUMN_WIDTH_DEFAULT = 5100;

        /// <summary>
        /// Each argument goes straight into a property with a private setter, so these sizes are
        /// fixed once the object exists and can only be read afterwards.
        /// </summary>
        public SheetModel(int tableWidth, int tableHeight, int topHeaderHeight, int leftHeaderHeight)
        {
            this.TableWidth = tableWidth;
            this.TableHeight = tableHeight;
            this.TopHeaderHeight = topHeaderHeight;
            this.LeftHeaderHeight = leftHeaderHeight;
        }

        public int TableWidth { get; private set; }

        public int TableHeight { get; private set; }

        public int TopHeaderHeight { get; private set; }

        public int LeftHeaderHeight { get; private set; }
    }
}
