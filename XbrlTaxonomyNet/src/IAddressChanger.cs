/*
 * Holds a taxonomy path and rewrites HTTP addresses in XSD paths to local ones.
 */
namespace XbrlTaxonomyNet
{
	public interface IAddressChanger
	{
		string TaxonomyPath { get; set; }

		string ChangeHttpAddressesToLocal(string xsdPath);
	}
}
