/*
 * Builds the entity part of an XBRL context, either from an XdmNode or from a ready Identifier and
 * Segment. The node constructor takes the first identifier element and the first segment element
 * found anywhere below the node. The identifier is required and the segment is optional. Equality
 * and hashing use only the identifier and segment, never the node, so entities parsed from
 * different places with matching content are equal.
 */
using System;
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Utilities;

namespace XbrlAssertionNet.Instance
{
    public class Entity
    {
        public static readonly QName IdentifierQName = new QName(InstanceDocument.XbrliNamespace, "identifier");
        public static readonly QName SegmentQName = new QName(InstanceDocument.XbrliNamespace, "segment");

        private readonly XdmNode xdmNode;
        private readonly Identifier identifier;
        private readonly Segment segment;

        /// <summary>
        /// Leaves XdmNode null, so entities built this way carry no source node.
        /// </summary>
        public Entity(Identifier identifier, Segment segment)
        {
            this.identifier = identifier;
            this.segment = segment;
        }

        public Entity(XdmNode xdmNode, XmlNamespaceManager namespaceManager)
        {
            this.xdmNode = xdmNode;
            identifier = CreateIdentifier(xdmNode);
            segment = CreateSegment(xdmNode, namespaceManager);
        }

        public Identifier Identifier => identifier;

        public Segment Segment => segment;

        public XdmNode XdmNode => xdmNode;

        private Identifier CreateIdentifier(XdmNode node)
        {
            // Uses the descendant axis, so an identifier nested at any depth counts; the first one
            // in document order wins.
            foreach (XdmNode xdmNode in node.EnumerableOverAxis(XdmAxis.Descendant))
            {
                if (IdentifierQName.Equals(xdmNode.NodeName))
                {
                    return new Identifier(xdmNode);
                }
            }

            throw new ArgumentException("Missing <identifier> element in entity");
        }

        private Segment CreateSegment(XdmNode node, XmlNamespaceManager namespaceManager)
        {
            foreach (XdmNode xdmNode1 in node.EnumerableOverAxis(XdmAxis.Descendant))
            {
                if (SegmentQName.Equals(xdmNode1.NodeName))
                {
                    return new Segment(xdmNode1, namespaceManager);
                }
            }

            // A missing segment is a valid outcome; Equals and GetHashCode treat null as a value
            // that matches only another null.
            return null;
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is Entity entity)) return false;
            if (identifier != null ? !identifier.Equals(entity.identifier) : entity.identifier != null) return false;
            return segment != null ? segment.Equals(entity.segment) : entity.segment == null;
        }

        public override int GetHashCode()
        {
            int result = (identifier != null ? identifier.GetHashCode() : 0) * 31;
            result = result + (segment != null ? segment.GetHashCode() : 0);
            return result;
        }
    }
}
