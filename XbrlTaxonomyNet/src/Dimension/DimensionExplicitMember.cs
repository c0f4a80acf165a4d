/*
 * Represents one explicit member of a dimension. When built from a taxonomy, it collects its child
 * members at once by following domain-member arcs in a definition link. Children come through the
 * shared DimensionMembersCollection, whose GetDM builds each missing child with this same
 * constructor, so the whole subtree below a member is read recursively during construction. An arc
 * that carries a targetRole continues the walk in another definition link of that role.
 */
using System;
using System.Xml;
using System.Linq;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Aspect;

namespace XbrlTaxonomyNet.Dimension;

public class DimensionExplicitMember : DimensionMember
    {
        /// <summary>
        /// Set only by the taxonomy-based constructor; the two-argument constructor leaves it null.
        /// </summary>
        ITaxonomyXBRL _taxonomy = null;
        /// <summary>
        /// Код концепта
        /// </summary>
        public XmlQualifiedName Qname;

        public Link Link
        {
            get;
            private set;
        }

        public bool Usable
        {
            get;
            private set;
        }

        /// <summary>
        /// The dimension qname is passed unchanged to every child member, so the whole subtree
        /// shares one dimension.
        /// </summary>
        public DimensionExplicitMember(
            ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, Link link, XmlQualifiedName dimensionQname, XmlQualifiedName memQname, bool usable)
            : base(dimensionQname)
        {
            _taxonomy = taxonomy;
            Qname = memQname;
            this.Link = link;
            Usable = usable;

            ReadDimensionMembers(dimensionMembers);
        }


        /// <summary>
        /// Builds a bare member without a taxonomy or link. No children are read and Usable stays
        /// false.
        /// </summary>
        public DimensionExplicitMember(XmlQualifiedName dimensionQname, XmlQualifiedName memQname)
            : base(dimensionQname)
        {
            Qname = memQname;
        }


        /// <summary>
        /// Starts from the first locator in Link whose href matches the member concept; if there is
        /// none, the member simply has no children. A child is added only for a domain-member arc
        /// whose target locator's href resolves to a Concept; every other arc is skipped.
        /// </summary>
        private void ReadDimensionMembers(DimensionMembersCollection dimensionMembers)
        {
            IConcept member = _taxonomy.GetConceptByQname(Qname);

            Locator loc = _taxonomy.GetLocatorByHref(this.Link, member.href)?.FirstOrDefault();
            if (loc != null)
            {
                var list = _taxonomy.GetArcByStartLabel(this.Link, loc.label);

                if (list != null)
                {
                    foreach (Arc arc in list)
                    {
                        if (arc is DefinitionArc definitionArc)
                        {
                            if (definitionArc.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member")
                            {
                                Locator l1 = _taxonomy.GetElementByLabelInsideLink(this.Link, definitionArc.to).FirstOrDefault(p => p is Locator) as Locator;

                                if (l1 != null)
                                {
                                    // по идее тут будут ключевые элементы
                                    var ikey = _taxonomy.GetElementByHref(l1.href).FirstOrDefault();
                                    if (ikey != null)
                                    {
                                        if (ikey is Concept concept)
                                        {
                                            // если нужно пришлось перейти в другую таксономию
                                            if (!string.IsNullOrEmpty(definitionArc.targetRole))
                                            {
                                                DimensionMember memItem = null;

                                                // Picks the first definition link with the target
                                                // role that has a locator for the concept, and
                                                // builds the child inside that link so the child's
                                                // own children are read from there.
                                                foreach (Link link in _taxonomy
                                                    .GetTaxonomyLinkByRole(definitionArc.targetRole)
                                                    .Where(p => p.link is definitionLink))
                                                {
                                                    var l = _taxonomy.GetLocatorByHref(link, concept.href);
                                                    if (l != null && l.Any())
                                                    {
                                                        memItem = dimensionMembers.GetDM(_taxonomy, link, DimensionQname, concept.Qname, definitionArc.usable);
                                                        break;
                                                    }
                                                }

                                                // No link of the target role knows the concept, so
                                                // construction fails with an exception naming the
                                                // concept and the role.
                                                if (memItem == null)
                                                {
                                                    throw new Exception("Не найден элемент для концепта " + concept.Name + " для targetRole = " + definitionArc.targetRole);
                                                }

                                                this.AddMember(memItem);
                                            }
                                            else
                                            {
                                                // Without a targetRole the child stays in this
                                                // member's link, and the arc's usable flag is passed
                                                // on to the child.
                                                DimensionMember memItem = dimensionMembers.GetDM(_taxonomy, this.Link, DimensionQname, concept.Qname, definitionArc.usable);

                                                this.AddMember(memItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
