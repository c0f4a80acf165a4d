/*
 * Label resource that adds its text and language to the data Resource keeps, for both the 2003
 * linkbase label and the 2008 generic label.
 */
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet
{
    public class Label : Resource
    {
        public string Lang { get; set; }

        public string Text { get; set; }

        public Label(TaxonomyXBRL taxonomy, resourceType resource, XmlAttribute[] anyAttr) : base(taxonomy, resource)
        {
            // Текст ссылки 
            if (resource.Any != null && resource.Any.Length > 0)
            {
                // Text is the value of the first child node only; without children it stays null.
                Text = resource.Any[0].Value;
            }

            // Язык
            if (anyAttr != null)
            {
                foreach (var attr in anyAttr)
                {
                    // The first attribute whose local name is lang is taken, whatever its
                    // namespace prefix; Lang stays null if there is none.
                    if (attr.LocalName == "lang")
                    {
                        Lang = attr.Value;
                        break;
                    }
                }
            }
        }

        public Label(TaxonomyXBRL taxonomy, XML.xbrl_org_2008_label.label resource) : this(taxonomy, resource, resource.AnyAttr) {}

        public Label(TaxonomyXBRL taxonomy, XML.www_xbrl_org_2003_linkbase.label resource) : this(taxonomy, resource, resource.AnyAttr) {}
    }
}
