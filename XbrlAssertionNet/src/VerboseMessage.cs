/*
 * A Message subtype that adds nothing, passing its taxonomy, resource and parent straight to the
 * Message constructor.
 */
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet
{
    public class VerboseMessage : Message
    {
        public VerboseMessage(ITaxonomyXBRL taxonomy, Resource resource, IParentChild parent) : base(taxonomy, resource, parent)
        {
        }
    }
}
