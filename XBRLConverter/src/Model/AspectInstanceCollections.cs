/*
 * Indexes, by dimension, the distinct dimension members used in the scenarios of an XBRL
 * instance's contexts. The constructor stores the instance and scans it once through
 * FillCollecions, so later changes to the instance are not seen. Each explicit or typed member
 * becomes a TupleMember filed under its dimension's qualified-name string, and GetTupleMembers
 * reads that index back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Instance;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
    public class AspectInstanceCollections
    {
        private XBRLConverter.Instance.Instance _instance;
        /// <summary>
        /// Keyed by XmlQualifiedName.ToString() of the dimension: namespace N and local name L give
        /// "N:L", or just "L" when the namespace is empty. No list holds two members that Equals
        /// reports as equal.
        /// </summary>
        private Dictionary<string, List<TupleMember>> _aspectTM;

        public AspectInstanceCollections(XBRLConverter.Instance.Instance instance)
        {
            _aspectTM = new Dictionary<string, List<TupleMember>>();
            _instance = instance;
            FillCollecions();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter the index; an
        /// unknown aspect yields a fresh empty list that is not stored.
        /// </summary>
        public List<TupleMember> GetTupleMembers(string aspect)
        {
            List<TupleMember> list;
            if (_aspectTM.TryGetValue(aspect, out list))
                return list;
            else
                return new List<TupleMember>();
        }

        private void FillCollecions()
        {
            foreach (Context context in _instance.Contexts)
            {
                // Contexts without a scenario contribute nothing.
                if (context.Scenario != null && (context.Scenario.ExplicitMembers.Count > 0 || context.Scenario.TypedMembers.Count > 0))
                {
                    foreach (ExplicitMember em in context.Scenario.ExplicitMembers)
                    {
                        var dimension = new System.Xml.XmlQualifiedName(em.Dimension.LocalName(), em.Dimension.Namespace);
                        var member = new System.Xml.XmlQualifiedName(em.Value.LocalName(), em.Value.Namespace);
                        var tm = new TupleMemberExplicit(dimension.ToString(), member.ToString(), null,false);
                        List<TupleMember> list = null;
                        if (!_aspectTM.TryGetValue(dimension.ToString(), out list))
                        {
                            list = new List<TupleMember>();
                            _aspectTM.Add(dimension.ToString(), list);
                        }
                        // The duplicate check is a linear scan using TupleMember.Equals, so a
                        // member seen in many contexts is listed once.
                        if (!list.Where(p => p.Equals(tm)).Any())
                        {
                            list.Add(tm);
                        }
                    }
                    foreach (TypedMember tem in context.Scenario.TypedMembers)
                    {
                        var dimension = new System.Xml.XmlQualifiedName(tem.Dimension.LocalName(), tem.Dimension.Namespace);
                        var tm = new TupleMemberTyped(dimension.ToString(), tem.Value, null, false);
                        List<TupleMember> list = null;
                        if (!_aspectTM.TryGetValue(dimension.ToString(), out list))
                        {
                            list = new List<TupleMember>();
                            _aspectTM.Add(dimension.ToString(), list);
                        }
                        if (!list.Where(p => p.Equals(tm)).Any())
                        {
                            list.Add(tm);
                        }
                    }
                }
            }
        }
    }
}
