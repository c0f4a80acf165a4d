/*
 * Holds fixed layout constants for a form sheet and an immutable record of a table's width, height
 * and the two header sizes. The four sizes can be set only by the constructor, because their
 * setters are private.
 */
namespace XbrlConverter.Model.Forms.Xlsx;

public class FormSheetModel
{
    public const int INDENT_SIZE = 6;

    //размер разделителя между ячейками
    public const int GRID_DIVIDER_HORIZONTAL = 1;
    public const int GRID_DIVIDER_VERTICAL = 1;

    //размер слева
    public const int GRID_LABELS_OFFSET = 3;
    public const int PERIODS_TOP_OFFSET = 3;

    //заголовок по ширине
    public const int COLUMN_WIDTH_HEADER = 12750;
    public const int COLUMN_WIDTH_DEFAULT = 5100;


    public FormSheetModel(
        int tableWidth,
        int tableHeight,
        int topHeaderHeight,
        int leftHeaderHeight
    )
    {
        TableWidth = tableWidth;
        TableHeight = tableHeight;
        TopHeaderHeight = topHeaderHeight;
        LeftHeaderHeight = leftHeaderHeight;
    }


    public int TableWidth { get; private set; }
    public int TableHeight { get; private set; }
    public int TopHeaderHeight { get; private set; }
    public int LeftHeaderHeight { get; private set; }
}
