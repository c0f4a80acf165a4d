/*
 * Maps an HTTP address to a local address, both given as strings.
 */
namespace XbrlConverter.Assertion.Taxonomy
{
    public interface IAddressChanger
    {
        string ChangeHttpAddressToLocal(string httpAddress);
    }
}
