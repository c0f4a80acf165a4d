/*
 * Entity-identifier aspect with a fixed string value, returned as a single text node; its labels
 * stay the inherited empty list.
 */
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectEntityIdentifier : Aspect
    {
        public override string Name
        {
            get
            {
                return "entityIdentifier";
            }
        }

        public override XmlNode[] Value
        {
            get
            {
                // Each read builds the node in a new XmlDocument, so repeated reads give distinct
                // nodes that a caller must import before using them in another document.
                XmlDocument document = new();
                XmlText text = document.CreateTextNode(EntityIdentifierValue);

                return new XmlNode[] { text };
            }
        }

        public string EntityIdentifierValue { get; private set; }

        public AspectEntityIdentifier(IInformationProvider taxonomy, string value)
            : base(taxonomy)
        {
            EntityIdentifierValue = value;
        }

        public static AspectEntityIdentifier Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectEntityIdentifier aspect)
        {
            return new AspectEntityIdentifier(taxonomy, aspect.value);
        }
    }
}
