/*
 * Models a formula message resource, taking its text from the first child node and its language
 * from an attribute named lang. CreateMessage picks the subclass from the message role: standard,
 * verbose or terse. Any other role, or a resource that is not a message, raises ArgumentException.
 * The constructor is protected, so instances come from the factory or from subclasses.
 */
using System;
using System.Linq;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2010_generic_message;

namespace XbrlAssertionNet
{
    public class Message : FormulaResource
    {
        private string text;
        private string lang;

        protected Message(ITaxonomyXBRL taxonomy, Resource resource, IParentChild parent) : base(taxonomy, resource, parent)
        {
            message messageObject = resource.ElementObject as message;
            if (messageObject != null)
            {
                if (messageObject.Any != null && messageObject.Any.Any())
                    text = messageObject.Any[0]?.Value ?? "";
                if (messageObject.AnyAttr != null)
                    foreach (XmlAttribute xa in messageObject.AnyAttr)
                        if (xa.LocalName.Equals("lang"))
                        {
                            lang = xa.Value;
                            break;
                        }
            }
            else
                throw new ArgumentException();
        }

        public static Message CreateMessage(ITaxonomyXBRL taxonomy, Resource resource, IParentChild parent)
        {
            message messageObject = resource.ElementObject as message;
            if (messageObject != null)
                if ("http://www.xbrl.org/2010/role/message".Equals(messageObject.role))
                    return new StandardMessage(taxonomy, resource, parent);
                else if ("http://www.xbrl.org/2010/role/verboseMessage".Equals(messageObject.role))
                    return new VerboseMessage(taxonomy, resource, parent);
                else if ("http://www.xbrl.org/2010/role/terseMessage".Equals(messageObject.role))
                    return new TerseMessage(taxonomy, resource, parent);
                else
                    throw new ArgumentException();
            else
                throw new ArgumentException();
        }

        public string Text => text;
        public string Lang => lang;
    }
}
