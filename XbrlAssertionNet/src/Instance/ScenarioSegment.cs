/*
 * Collects the dimension members of a segment or scenario element and compares containers by
 * member content. Direct explicitMember and typedMember children go into a set. A copy of the set,
 * sorted by dimension name, drives Equals and GetHashCode, so member order in the document does
 * not affect equality.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public abstract class ScenarioSegment
    {
        private readonly XdmNode xdmNode;

        private readonly ISet<DimensionMember> members;

        private readonly IList<DimensionMember> listMembers;

        protected ScenarioSegment(XdmNode xdmNode, XmlNamespaceManager namespaceManager)
        {
            this.xdmNode = xdmNode;
            this.members = new HashSet<DimensionMember>();

            foreach (XdmNode xdmNode1 in xdmNode.EnumerableOverAxis(XdmAxis.Child))
            {
                QName nodeName = xdmNode1.NodeName;
                if (InstanceDocument.ExplicitMemberQName.Equals(nodeName))
                {
                    // The set drops any member equal to one already added, under DimensionMember's
                    // own equality.
                    members.Add(new DimensionExplicitMember(xdmNode1, namespaceManager));
                }
                else if (InstanceDocument.TypedMemberQName.Equals(nodeName))
                {
                    members.Add(new DimensionTypedMember(xdmNode1, namespaceManager));
                }
            }


            listMembers = members.OrderBy(m => {
                return m.Dimension.ToString();
            }).ToList();
        }

        public ISet<DimensionMember> Members => members;

        public XdmNode XdmNode => xdmNode;

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            // The check is against the shared base class, so a Segment and a Scenario with the
            // same members compare equal.
            if (!(obj is ScenarioSegment segment)) {
                return false;
            }

            return listMembers.SequenceEqual(segment.listMembers);
        }

        public override int GetHashCode()
        {
            int result = 0;
            foreach (var member in listMembers)
            {
                result = 31 * result + member.GetHashCode();
            }
            return result;
        }
    }
}
