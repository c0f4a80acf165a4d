/*
 * Reads an entity identifier's scheme attribute and text value from its node. Equality and hashing
 * use only scheme and value, allowing null in either, so identifiers from different nodes with the
 * same pair are equal.
 */
using Saxon.Api;
using XbrlAssertionNet.Utilities;

namespace XbrlAssertionNet.Instance
{
    public class Identifier
    {
        private readonly XdmNode xdmNode;
        public string Scheme { get; }
        public string Value { get; }

        public Identifier(XdmNode xdmNode)
        {
            this.xdmNode = xdmNode;
            Scheme = xdmNode.GetAttributeValue(InstanceDocument.SchemeQName);
            // The text is kept untrimmed, so surrounding whitespace affects equality.
            Value = xdmNode.StringValue;
        }

        public XdmNode XdmNode => xdmNode;

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is Identifier identifier)) return false;
            return string.Equals(Scheme, identifier.Scheme) && string.Equals(Value, identifier.Value);
        }

        public override int GetHashCode()
        {
            int result = 0;
            result = 31 * result + (Scheme == null ? 0 : Scheme.GetHashCode());
            result = 31 * result + (Value == null ? 0 : Value.GetHashCode());
            return result;
        }
    }
}
