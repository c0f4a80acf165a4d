/*
 * Indexes every scenario dimension member used across an instance's contexts, so callers can list
 * the distinct values seen for one dimension. The constructor stores the instance and fills the
 * index at once, so later changes to the instance are not reflected. Explicit and typed members go
 * into one dictionary keyed by the dimension's qualified name written as a string. Each list holds
 * a value only once, as judged by TupleMember.Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Класс заполняет список значений TupleMember используемых во всех контекстах отчета
    /// </summary>
    public class AspectInstanceCollections
    {
        Instance.Instance _instance;
        /// <summary>
        /// The dictionary must exist before FillCollecions runs, hence the order of these
        /// assignments.
        /// </summary>
        public AspectInstanceCollections(Instance.Instance instance)
        {
            this._aspectTM = new Dictionary<string, List<TupleMember>>();
            this._instance = instance;
            this.FillCollecions();
        }

        /// <summary>
        /// Keys come from XmlQualifiedName.ToString, which gives "namespace:local", or just the
        /// local name when the namespace is empty. Each value list keeps members in the order they
        /// were first seen.
        /// </summary>
        Dictionary<string, List<TupleMember>> _aspectTM;
        /// <summary>
        /// Returns the stored list itself, so a caller that changes it alters the index. An unknown
        /// aspect yields a fresh empty list that is not stored.
        /// </summary>
        public List<TupleMember> GetTupleMembers(string aspect)
        {
            if (this._aspectTM.TryGetValue(aspect, out List<TupleMember> tms))
            {
                return tms;
            }
            return new List<TupleMember>();
        }

        private void FillCollecions()
        {
            foreach (Context context in _instance.Contexts)
            {
                if (context.Scenario != null)
                {
                    // Contexts without a scenario, or whose scenario has no members, add nothing.
                    if (context.Scenario.ExplicitMembers.Count > 0 || context.Scenario.TypedMembers.Count > 0)
                    {
                        foreach (var explicitMember in context.Scenario.ExplicitMembers)
                        {
                            // Dimension and member are normalised into XmlQualifiedName strings,
                            // so the same dimension met in different contexts lands under one key.
                            var dimension = new System.Xml.XmlQualifiedName(explicitMember.Dimension.LocalName(), explicitMember.Dimension.Namespace);
                            var memberValue = new System.Xml.XmlQualifiedName(explicitMember.Value.LocalName(), explicitMember.Value.Namespace);

                            TupleMemberExplicit tm = new TupleMemberExplicit(dimension.ToString(), memberValue.ToString(), null, false, null);
                            List<TupleMember> tupleMembers = null;
                            if (!this._aspectTM.TryGetValue(dimension.ToString(), out tupleMembers))
                            {
                                tupleMembers = new List<TupleMember>();
                                this._aspectTM.Add(dimension.ToString(), tupleMembers);
                            }
                            // A linear scan keeps the list free of duplicates, so cost grows with
                            // the number of distinct values per dimension.
                            if (!tupleMembers.Where(p => p.Equals(tm)).Any())
                            {
                                tupleMembers.Add(tm);
                            }
                        }
                        foreach (var explicitMember in context.Scenario.TypedMembers)
                        {
                            var dimension = new System.Xml.XmlQualifiedName(explicitMember.Dimension.LocalName(), explicitMember.Dimension.Namespace);
                            // Typed members keep their value as given rather than a qualified
                            // name, but they share the keying and de-duplication used for explicit
                            // members.
                            TupleMemberTyped tm = new TupleMemberTyped(dimension.ToString(), explicitMember.Value, null, false);

                            List<TupleMember> tupleMembers = null;
                            if (!this._aspectTM.TryGetValue(dimension.ToString(), out tupleMembers))
                            {
                                tupleMembers = new List<TupleMember>();
                                this._aspectTM.Add(dimension.ToString(), tupleMembers);
                            }
                            if (!tupleMembers.Where(p => p.Equals(tm)).Any())
                            {
                                tupleMembers.Add(tm);
                            }
                        }

                    }
                }
            }
        }
    }
}
