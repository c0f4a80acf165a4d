/*
 * Message subclass returned by Message.CreateMessage for the terse message role; it adds no
 * behaviour.
 */
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlAssertionNet
{
    public class TerseMessage : Message
    {
        public TerseMessage(ITaxonomyXBRL taxonomy, Resource resource, IParentChild parent) : base(taxonomy, resource, parent)
        {
        }
    }

}
