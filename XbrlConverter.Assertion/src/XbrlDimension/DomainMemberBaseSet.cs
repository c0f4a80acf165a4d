/*
 * Holds the domain-member relationships of a base set together with their network graph. The list
 * starts empty, while NetworkGraph stays null until it is assigned.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    public class DomainMemberBaseSet
    {
        private List<DomainMember> domainMembers;

        private NetworkGraph networkGraph;

        public  List<DomainMember> DomainMembers
        {
            get { return domainMembers; }
            set { domainMembers = value; }
        }

        public NetworkGraph NetworkGraph
        {
            get { return networkGraph; }
            set { networkGraph = value; }
        }

        public DomainMemberBaseSet()
        {
            domainMembers = new List<DomainMember>();
        }
    }
}
