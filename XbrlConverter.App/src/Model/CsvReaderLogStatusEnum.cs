/*
 * CSV reader log states; Empty is 0, so it is the enum's default value.
 */
namespace XbrlConverter.Model
{
    public enum CsvReaderLogStatusEnum
    {
    	Empty,
    	ReadSuccesfully,
    	RowsWereSkipped
    }
}
