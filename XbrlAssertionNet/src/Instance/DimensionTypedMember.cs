/*
 * Reads a typed dimension member: the QName of its child element as the domain, and that child's
 * text as the value. Equality adds the value to the base class's dimension comparison.
 */
using System;
using System.Xml;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class DimensionTypedMember : DimensionMember
    {
        private readonly XmlQualifiedName domain;
        private readonly string value;

        public DimensionTypedMember(XdmNode xdmNode, XmlNamespaceManager namespaceManager) : base(xdmNode, namespaceManager) {
            XmlQualifiedName domain = null;
            string value = null;

            // Unnamed children such as text nodes have a null NodeName and are skipped. If several
            // element children exist, the last one sets both the domain and the value.
            var childAxis = xdmNode.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext()) {
                XdmNode childNode = childAxis.Current;
                QName qName = childNode.NodeName;
                if (qName != null) {
                    domain = new XmlQualifiedName(qName.LocalName, qName.Uri);
                    value = childNode.StringValue;
                }
            }

            // A node without any element child leaves both fields null and is rejected here.
            if (domain == null || value == null) {
                throw new ArgumentException("Invalid typed member: missing domain or value.");
            }

            this.domain = domain;
            this.value = value;
        }

        public XmlQualifiedName Domain => domain;

        public string Value => value;

        public override bool Equals(object obj) {
            if (this == obj) return true;
            if (!(obj is DimensionTypedMember other)) return false;
            if (!base.Equals(other)) return false;
            // Only the dimension and the value string are compared, so members that differ only in
            // domain are equal. GetHashCode uses the same two parts.
            return value.Equals(other.value);
        }

        public override int GetHashCode() {
            int result = base.GetHashCode();
            result = 31 * result + value.GetHashCode();
            return result;
        }
    }
}
