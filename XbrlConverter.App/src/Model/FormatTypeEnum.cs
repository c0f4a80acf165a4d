/*
 * Format type with a single member, Decimals = 1, so the default value 0 has no name.
 */
namespace XbrlConverter.Model
{
    public enum FormatTypeEnum
    {
        Decimals = 1
    }
}
