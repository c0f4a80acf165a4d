/*
 * Balance type of a concept: debit (0) or credit (1).
 */
namespace XbrlTaxonomyNet
{
    public enum XbrlBalanceTypeEnum {
        debit, credit
    }
}
