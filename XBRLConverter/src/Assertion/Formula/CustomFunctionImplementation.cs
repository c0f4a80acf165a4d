/*
 * Defines an empty class with only a parameterless constructor and no state.
 */
namespace XBRLConverter.Assertion.Formula
{
    using Linkbase;
    using XBRLConverter.Assertion.Utilities;

    public class CustomFunctionImplementation
    {
        public CustomFunctionImplementation()
        {
        }
    }
}
