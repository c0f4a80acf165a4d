/*
 * Models an XBRL context, built either from ready parts or by reading an xbrli:context node. The
 * node constructor takes the id attribute, the first entity child, the first period child and an
 * optional scenario child. The dimension members come from the scenario when there is one and
 * otherwise from the entity's segment. They are split into typed and explicit sets the first time
 * either is asked for. Two contexts are equal when their entity, period and scenario are equal;
 * the id and the node are not compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public class Context
    {
        /// <summary>
        /// These names match the child elements of a context in the XBRL 2.1 instance namespace.
        /// </summary>
        public static readonly QName EntityQName = new QName("http://www.xbrl.org/2003/instance", "entity");
        public static readonly QName PeriodQName= new QName("http://www.xbrl.org/2003/instance", "period");
        public static readonly QName InstantQName= new QName("http://www.xbrl.org/2003/instance", "instant");
        public static readonly QName ScenarioQName = new QName("http://www.xbrl.org/2003/instance", "scenario");

        private readonly XdmNode xdmNode;
        private readonly Entity entity;
        private readonly Period period;
        private readonly Scenario scenario;
        private readonly String id;

        private ISet<DimensionTypedMember> dimensionTypedMembers;
        private ISet<DimensionExplicitMember> dimensionExplicitMembers;
    
    

        /// <summary>
        /// Builds a context without a source node, so XdmNode returns null for it.
        /// </summary>
        public Context(string id, Entity entity, Period period, Scenario scenario) {
            this.id = id;
            this.entity = entity;
            this.period = period;
            this.scenario = scenario;
        }

        /// <summary>
        /// An entity and a period are required, and either missing throws ArgumentException from
        /// the helpers below. The scenario may be absent.
        /// </summary>
        public Context(XdmNode xdmNode, XmlNamespaceManager namespaceManager) {
            this.xdmNode = xdmNode;
            this.id = xdmNode.GetAttributeValue(InstanceDocument.IdAttributeQName);
            this.entity = CreateEntity(xdmNode, namespaceManager);
            this.period = CreatePeriod(xdmNode);
            this.scenario = CreateScenario(xdmNode, namespaceManager);
        }

        /// <summary>
        /// Returns the first entity child. Any later entity children are ignored.
        /// </summary>
        private Entity CreateEntity(XdmNode node, XmlNamespaceManager namespaceManager) {
            
            var childAxis = node.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext()) {
                XdmNode childNode = childAxis.Current;
                if (EntityQName.Equals(childNode.NodeName)) {
                    return new Entity(childNode, namespaceManager);
                }
            }
            throw new ArgumentException("Context must contain an entity element.");
        }
   


        /// <summary>
        /// The kind of period is decided by Period.CreatePeriod, given the period child node.
        /// </summary>
        private Period CreatePeriod(XdmNode node) {
            
            var childAxis = node.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext()) {
                XdmNode childNode = childAxis.Current;
                if (PeriodQName.Equals(childNode.NodeName)) {
                    return XbrlAssertionNet.Instance.Period.CreatePeriod(childNode);
                }
            }
            throw new ArgumentException("Context must contain a period element.");
        }
     
    


        /// <summary>
        /// A null return means the context has no scenario. DimensionMembers then falls back to the
        /// segment.
        /// </summary>
        private Scenario CreateScenario(XdmNode node, XmlNamespaceManager namespaceManager) {
            
            var childAxis = node.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext()) {
                XdmNode childNode = childAxis.Current;
                if (ScenarioQName.Equals(childNode.NodeName)) {
                    return new Scenario(childNode, namespaceManager);
                }
            }
            return null;
        }
      

        public string Id => id;

        public Entity Entity => entity;

        public Period Period => period;

        public Scenario Scenario => scenario;

        public XdmNode XdmNode => xdmNode;

        /// <summary>
        /// When a scenario exists, only its members are returned and any segment members are not
        /// used. With neither a scenario nor a segment, a new empty set is returned.
        /// </summary>
        public ISet<DimensionMember> DimensionMembers {
            get {
                if (scenario == null) {
                    if (entity.Segment == null) {
                        return new HashSet<DimensionMember>();
                    }
                    return entity.Segment.Members;
                }
                return scenario.Members;
            }
        }

        /// <summary>
        /// Computed once from DimensionMembers on first access and cached. Later changes to the
        /// underlying members are not reflected.
        /// </summary>
        public ISet<DimensionTypedMember> DimensionTypedMembers {
            get {
                if (dimensionTypedMembers == null) {
                    dimensionTypedMembers = new HashSet<DimensionTypedMember>(DimensionMembers.OfType<DimensionTypedMember>());
                }
                return dimensionTypedMembers;
            }
        }

        public ISet<DimensionExplicitMember> DimensionExplicitMembers {
            get {
                if (dimensionExplicitMembers == null) {
                    dimensionExplicitMembers = new HashSet<DimensionExplicitMember>(DimensionMembers.OfType<DimensionExplicitMember>());
                }
                return dimensionExplicitMembers;
            }
        }


        /// <summary>
        /// The id and the node do not take part, so two contexts with different ids but the same
        /// entity, period and scenario are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (this == obj) return true;
            if (!(obj is Context other)) return false;
            return Equals(entity, other.entity) &&
                   Equals(period, other.period) &&
                   Equals(scenario, other.scenario);
        }

        /// <summary>
        /// Combines the same three fields as Equals, 31 per step, with null counted as 0. This
        /// keeps equal contexts with equal hashes.
        /// </summary>
        public override int GetHashCode() {
            int result = entity != null ? entity.GetHashCode() : 0;
            result = 31 * result + (period != null ? period.GetHashCode() : 0);
            result = 31 * result + (scenario != null ? scenario.GetHashCode() : 0);
            return result;
        }
    }
}
