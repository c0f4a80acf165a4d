/*
 * Reads an explicit dimension member from an instance node and holds the member as a QName next to
 * the dimension that the base class parses. The member is first set from the dimension attribute,
 * then replaced by each child whose trimmed text splits into a prefix and a local name. Equality
 * adds the member to the base class's dimension comparison.
 */
using System;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class DimensionExplicitMember : DimensionMember
    {
        private readonly System.Xml.XmlQualifiedName member;

        public DimensionExplicitMember(XdmNode xdmNode,
            System.Xml.XmlNamespaceManager namespaceManager) : base(xdmNode, namespaceManager)
        {
            // A value with a colon is resolved through the namespace manager's prefix. Without a
            // colon, the whole value becomes a local name with an empty namespace.
            string linkDimension = xdmNode.GetAttributeValue(InstanceDocument.DimensionQName);

            if (!String.IsNullOrEmpty(linkDimension) && linkDimension.Contains(':'))
            {
                string[] linkDimPart = linkDimension.Split(':');
                string prefix = linkDimPart[0];
                string localPart = linkDimPart[1];
                string nameSpace = namespaceManager.LookupNamespace(prefix);
                member = new System.Xml.XmlQualifiedName(localPart, nameSpace);
            }
            else
            {
                member = new System.Xml.XmlQualifiedName(linkDimension, "");
            }

            var childAxis = xdmNode.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext())
            {
                XdmNode childNode = childAxis.Current;
                // Text with no colon, or with more than one, gives a part count other than 2 and
                // is skipped. If several children qualify, the last one wins.
                string[] parts = childNode.StringValue.Trim().Split(':');

                if (parts.Length == 2)
                {
                    string prefix = parts[0];
                    string localPart = parts[1];

                    string nameSpace = namespaceManager.LookupNamespace(prefix);
                    member = new System.Xml.XmlQualifiedName(localPart, nameSpace);
                }
            }
        }

        public System.Xml.XmlQualifiedName Member => member;

        public override bool Equals(object obj) {
            if (this == obj) return true;
            if (!(obj is DimensionExplicitMember other)) return false;
            if (!base.Equals(other)) return false;
            // The member QNames are compared with null equal only to null. Equal dimensions with
            // different members are therefore unequal.
            return member == null ? other.member == null : member.Equals(other.member);
        }

        public override int GetHashCode() {
            int result = base.GetHashCode();
            result = 31 * result + (member != null ? member.GetHashCode() : 0);
            return result;
        }
    }
}
