/*
 * Maps an HTTP address string to a local address string.
 */
namespace XBRLConverter.Assertion.Taxonomy
{
    public interface IAddressChanger {
        string ChangeHttpAddressToLocal(string httpAddress);
    }
}
