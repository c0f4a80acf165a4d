/*
 * Wraps a fact item with two integer indices and a link to a previous node, so that instances can
 * form a backward chain.
 */
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Formula
{
    /// <summary>
    /// Class that has information (previous, j, i) and a fact item
    /// </summary>
    class FactItemForCombination
    {

        #region Constructors
        /// <summary>
        /// Takes j before i, the reverse of the property order, so arguments must follow this
        /// signature.
        /// </summary>
        public FactItemForCombination(FactItem factItem, FactItemForCombination previous, int j, int i)
        {
            FactItem = factItem;
            Previous = previous;
            I = i;
            J = j;
        }

        #endregion

        #region Properties
        public FactItem FactItem {get; set;}
        public int I { get; set; }

        public int J { get; set; }

        public FactItemForCombination Previous { get; set; }

        #endregion
    }
}
