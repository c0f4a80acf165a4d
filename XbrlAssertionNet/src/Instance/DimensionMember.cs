/*
 * Common base for the typed and explicit dimension members. It holds the source node and the
 * dimension QName resolved from the node's dimension attribute. Equality and hashing use that
 * QName only, and the subclasses add their own parts.
 */
using System;
using System.Xml;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public abstract class DimensionMember
    {
        private readonly XdmNode xdmNode;
        private readonly XmlQualifiedName dimension;

        protected DimensionMember(XdmNode xdmNode, XmlNamespaceManager namespaceManager) {
            this.xdmNode = xdmNode;

            string linkDimension = xdmNode.GetAttributeValue(InstanceDocument.DimensionQName);
            // The attribute must split into exactly a prefix and a local name. For example, "a:b"
            // passes, while "b" or "a:b:c" throws ArgumentException.
            string[] parts = linkDimension.Split(':');
            if (parts.Length != 2)
            {
                throw new ArgumentException($"Invalid dimension attribute format: {linkDimension}");
            }

            string prefix = parts[0];
            string localPart = parts[1];
            string nameSpace = namespaceManager.LookupNamespace(prefix);
            this.dimension = new XmlQualifiedName(localPart, nameSpace);
        }

        public XmlQualifiedName Dimension => dimension;

        public XdmNode XdmNode => xdmNode;

        public override bool Equals(object obj) {
            if (this == obj) return true;
            if (!(obj is DimensionMember other)) return false;
            // Only the dimension QName is compared. Two members of either subclass for the same
            // dimension are equal at this level.
            return dimension.Equals(other.dimension);
        }

        public override int GetHashCode() {
            return dimension.GetHashCode();
        }
    }
}
