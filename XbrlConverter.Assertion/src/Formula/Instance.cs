/*
 * Holds one FactVariable through a read-write property and has no other state or behaviour.
 */
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    public class Instance
    {
        private FactVariable factVariable;
        public FactVariable FactVariable
        {
            get => factVariable;
            set => factVariable = value;
        }
    }
}
