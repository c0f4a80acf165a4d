/*
 * Address changer that returns every address unchanged; AssertionEvaluator uses it when no other
 * changer has been set.
 */
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Facade
{
    public class DummyAddressChanger : IAddressChanger
    {
        #region IAddressChanger Members

        public string ChangeHttpAddressToLocal(string httpAddress)
        {
            return httpAddress;
        }

        #endregion

    }
}
