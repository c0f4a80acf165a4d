/*
 * Single-member enumeration whose one value is explicitly 1, so the default zero value matches no
 * named member.
 */
namespace XBRLConverter.Xbrl_Handle
{
    public enum FormatTypeEnum
    {
        Разрядность = 1,
    }
}
