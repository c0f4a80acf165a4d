/*
 * Linkbase locator that copies the locator's attributes and lazily resolves its href into an
 * absolute local path plus a fragment.
 */
using System;
using System.IO;
using System.Web;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet
{
    public class Locator : GenericElement, ILabeledElement, IHrefElement
    {
        private string _href;
        private string _hrefFromLink;

        protected Locator(TaxonomyXBRL taxonomy, locatorType locator) : base(taxonomy, locator)
        {
            type = locator.type;
            _hrefFromLink = locator.href;
            role = locator.role;
            title = locator.title1;
            label = locator.label;
        }

        public static IElement CreateTaxonomyElement(TaxonomyXBRL taxonomy, locatorType locator)
        {
            return new Locator(taxonomy, locator);
        }

        public typeType type { get; private set; }

        public string href
        {
            get
            {
                if (_href == null)
                {
                    // The href is computed on first read and then cached, so the locator must
                    // already sit under a TaxonomyFile. The raw href must contain '#', since the
                    // fragment is taken from the second part.
                    string[] parts = HttpUtility.UrlDecode(_hrefFromLink).Split('#');
                    var file = this.GetParentOfType<TaxonomyFile>();
                    // An empty part before '#' points into the locator's own file, so "#x" becomes
                    // the file's full name followed by "#x".
                    if (parts[0] == string.Empty || parts[0] == null)
                    {
                        _href = file.FullName + "#" + parts[1];
                    }
                    else
                    {
                        // Otherwise HTTP addresses are mapped to local ones and the path is
                        // resolved against the file's directory, so "../b.xsd#y" in directory D
                        // gives the full path of D/../b.xsd plus "#y".
                        string oldLocationDir = file.DirectoryName;
                        // Перевод URI локации в локальный URI
                        var source = Taxonomy.AddressChanger.ChangeHttpAddressesToLocal(parts[0]);

                        // Формироване нового href
                        _href = Path.GetFullPath(Path.Combine(oldLocationDir, source)) + "#" + parts[1];
                    }
                }

                return _href;
            }
        }

        public string role { get; private set; }

        public string title { get; private set; }

        public string label { get; private set; }

        public string hrefFromLink => _hrefFromLink;
    }
}
