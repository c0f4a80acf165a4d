/*
 * A fact item exposes a string value; IsFallback defaults to false.
 */
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Instance
{
    public interface IFactItem : IGetXdmValue
    {
        string Value { get; }

        bool IsFallback()
        {
            return false;
        }
    }
}
