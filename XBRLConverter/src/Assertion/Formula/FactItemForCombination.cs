/*
 * Links a fact into a chain through Previous and records two indices. The constructor takes j
 * before i and assigns them to J and I.
 */
namespace XBRLConverter.Assertion.Formula
{
    using Instance;

    internal class FactItemForCombination
    {
        public FactItemForCombination(FactItem factItem, FactItemForCombination previous, int j, int i)
        {
            this.FactItem = factItem;
            this.Previous = previous;
            this.I = i;
            this.J = j;
        }

        public FactItem FactItem { get; set; }

        public int I { get; set; }

        public int J { get; set; }

        public FactItemForCombination Previous { get; set; }
    }
}
