/*
 * Defines a formula resource for a custom function signature, with a slot for its implementation
 * that callers fill through the property.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula
{
    /// <summary>
    /// Has no members; it serves only as the type held by the signature.
    /// </summary>
    public class CustomFunctionImplementation
    {
    }

    public class CustomFunctionSignature : FormulaResource
    {
        #region private members

        private CustomFunctionImplementation customFunctionImplementation;

        #endregion

        #region public members

        public CustomFunctionImplementation CustomFunctionImplementation
        {
            get => customFunctionImplementation; set => customFunctionImplementation = value;
        }



        #endregion 

        #region Constructors
        /// <summary>
        /// Sets nothing beyond the base, so the implementation stays null until assigned.
        /// </summary>
        public CustomFunctionSignature(Resource resource) : base (resource)
        {
        }

        #endregion

        #region Methods

        #endregion
    }
}
