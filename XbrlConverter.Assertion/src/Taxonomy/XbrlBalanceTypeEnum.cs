/*
 * The two balance types a concept may carry, with debit as the zero default.
 */
namespace XbrlConverter.Assertion.Taxonomy
{
    public enum XbrlBalanceTypeEnum
    {
        debit,
        credit
    }
}
