/*
 * Matches explicit-dimension aspects against a filter's dimension and its optional member list. A
 * member entry either names a member directly or, when it carries both a link role and an arc
 * role, starts a walk through the taxonomy's relationship network. The entry's axis decides how
 * far that walk reaches. MemberModel holds one member entry read from the filter resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using System.Xml;

namespace XbrlTaxonomyNet.Filters;

public class ExplicitDimensionFilter : DimensionFilter
    {
        public List<MemberModel> Members { get; set; }

        /// <summary>
        /// A resource without member entries yields an empty list, which later lets any member of
        /// the dimension pass.
        /// </summary>
        internal ExplicitDimensionFilter(TaxonomyXBRL taxonomy, XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.explicitDimension resource) : base(taxonomy, resource, resource.dimension)
        {
            List<MemberModel> members = new List<MemberModel>();
            if (resource.member != null)
            {
                foreach (XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.membermodel membermodel in resource.member)
                {
                    members.Add(new MemberModel(membermodel));
                }
            }
            Members = members;
        }

        /// <summary>
        /// Returns true at the first member entry that matches. Returns false when the aspect is
        /// not an explicit dimension, names another dimension, or matches no entry.
        /// </summary>
        public override bool CheckAspect(Aspect.Aspect aspect)
        {
            if (aspect is AspectExplicitDimension aed && aed.Dimension == Dimension.Qname)
            {
                if (Members.Any() == false) return true;

                foreach (MemberModel mem in Members)
                {
                    // The network walk needs both roles. Each link with the role is tried in turn
                    // until one reports a match.
                    if (mem.Linkrole != null && mem.Linkrole != string.Empty && mem.ArcRole != null && mem.ArcRole != string.Empty)
                    {
                        IList<Link> links = Taxonomy.GetTaxonomyLinkByRole(mem.Linkrole);

                        bool find = false;

                        foreach (Link link in links)
                        {
                            find = find || CheckMembers(link, mem.Qname, mem, aed.QnameModel);

                            if (find)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Without roles, the entry matches only when its qname equals the aspect's
                        // member qname exactly.
                        if (mem.Qname == aed.QnameModel.Qname)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the arcs of the given arc role from startConceptId; generations counts depth, so
        /// the start concept itself matches only for the child-or-self and descendant-or-self axes at depth
        /// 0.
        /// </summary>
        private bool CheckMembers(Link link, System.Xml.XmlQualifiedName startConceptId, MemberModel model, QnameModel qnamemodel, int generations = 0)
        {
            if (model.Axis == MemberModelAxis.childorself || model.Axis == MemberModelAxis.descendantorself)
            {
                if (generations == 0 && startConceptId == qnamemodel.Qname)
                    return true;
            }

            // Every locator of the start concept in this link is a starting point, and only arcs
            // with the entry's arc role are followed.
            IConcept member = Taxonomy.GetConceptByQname(startConceptId);

            foreach (Locator loc in Taxonomy.GetLocatorByHref(link, member.href))
            {
                var list = Taxonomy.GetArcByStartLabel(link, loc.label);

                if (list != null)
                {
                    foreach (Arc arc in list.Where(p => p.arcrole == model.ArcRole))
                    {
                        foreach (IElement element in Taxonomy.GetElementByLabel(link, arc.to))
                        {
                            if (element is Concept concept)
                            {
                                if (concept.Qname == qnamemodel.Qname)
                                {
                                    return true;
                                }

                                // Child axes stop at the direct targets; descendant axes recurse
                                // depth-first. Example: arcs A→B→C, descendant axis, target C. A
                                // is not matched at depth 0 and B fails, but the recursive call
                                // from B at depth 1 finds C and returns true.
                                if (model.Axis == MemberModelAxis.descendant || model.Axis == MemberModelAxis.descendantorself)
                                {
                                    if (CheckMembers(link, concept.Qname, model, qnamemodel, generations + 1))
                                        return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One member entry of an explicit dimension filter. Either constructor sets exactly one of
    /// Qname, QnameExpression or Variable.
    /// </summary>
    public class MemberModel
    {
        public System.Xml.XmlQualifiedName Qname { get; private set; }
        public string QnameExpression { get; private set; }
        public string Variable { get; private set; }

        public string Linkrole { get; private set; }
        public string ArcRole { get; private set; }

        public MemberModelAxis Axis { get; private set; }

        /// <summary>
        /// Linkrole, ArcRole and Axis are copied from the resource. Axis is a direct cast of the
        /// generated enum, so values map by number.
        /// </summary>
        public MemberModel(XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.membermodel model)
        {
            Linkrole = model.linkrole;
            ArcRole = model.arcrole;
            Axis = (MemberModelAxis)model.axis;

            // A qname choice whose item is not an XmlQualifiedName falls through to the checks
            // below. It matches neither of the other choices, so it throws ArgumentNullException.
            if (model.ItemElementName == XML.xbrl_org_2008_filter_dimension.ItemChoiceType.qname)
            {
                if (model.Item is System.Xml.XmlQualifiedName qname)
                {
                    Qname = qname;
                    return;
                }
            }

            if (model.ItemElementName == XML.xbrl_org_2008_filter_dimension.ItemChoiceType.qnameExpression)
            {
                QnameExpression = model.Item.ToString();
            }
            else if (model.ItemElementName == XML.xbrl_org_2008_filter_dimension.ItemChoiceType.variable)
            {
                Variable = model.Item.ToString();
            }
            else throw new ArgumentNullException();
        }

        /// <summary>
        /// Precedence is qname, then expression, then variable; empty strings count as absent, and
        /// all-absent throws. Linkrole, ArcRole and Axis keep their defaults here, so such an entry
        /// is only ever compared directly.
        /// </summary>
        public MemberModel(System.Xml.XmlQualifiedName qname, string qnameExpression, string variable)
        {
            if (qname != null)
            {
                Qname = qname;
            }
            else if (qnameExpression != null && qnameExpression != string.Empty)
            {
                QnameExpression = qnameExpression;
            }
            else if (variable != null && variable != string.Empty)
            {
                Variable = variable;
            }
            else throw new ArgumentNullException();
        }
    }
