/*
 * Wraps a formula resource as a function signature that can carry an implementation object.
 */
namespace XBRLConverter.Assertion.Formula
{
    using Linkbase;
    using XBRLConverter.Assertion.Utilities;

    public class CustomFunctionSignature : FormulaResource
    {
        private CustomFunctionImplementation customFunctionImplementation;

        public CustomFunctionImplementation CustomFunctionImplementation
        {
            get
            {
                return this.customFunctionImplementation;
            }

            set
            {
                this.customFunctionImplementation = value;
            }
        }

        /// <summary>
        /// The implementation starts null because the constructor does not set it, so it stays null
        /// until assigned through the property.
        /// </summary>
        public CustomFunctionSignature(Resource resource)
            : base(resource, null)
        {
        }
    }
}
