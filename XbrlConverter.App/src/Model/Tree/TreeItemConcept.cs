/*
 * Tree node for one taxonomy concept. Its children are concepts linked by domain-member arcs in
 * its definition link, adjusted by parent-child arcs that carry a preferred label in the
 * presentation link of the same role. They are sorted by arc order. After being attached, each
 * non-abstract child gets one cell per period. A cell's X constraints come from the period, and
 * its Y constraints from the concept plus every dimension-member ancestor. Labels are resolved
 * lazily in Russian.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Tree
{
    public class TreeItemConcept : TreeItem
    {
        private IConcept concept;
        private Link taxonomyLink;
        /// <summary>
        /// Separate from the base field. It stays null for abstract concepts, so Values falls back
        /// to the base empty cells.
        /// </summary>
        private ITableCell[] values;
        public TreeItemConcept(ITreeInformationProvider informationProvider, Link taxonomyLink, IConcept concept, decimal order, string preferredLabel = null) : base(informationProvider)
        {
            this.concept = concept;
            this.taxonomyLink = taxonomyLink;
            PreferredLabel = preferredLabel;
            Order = order;
        }

        private string label = null;
        public override string Label
        {
            get
            {
                // Resolved once and cached; a missing label becomes an empty string, so this is
                // never null.
                return label ?? (label = GetLabel());
            }
        }

        public string PreferredLabel { get; private set; }
        public decimal Order { get; private set; }

        /// <summary>
        /// Reading Children fills them, so asking whether the node can expand populates it.
        /// </summary>
        public override bool CanExpand => Children.Count > 0;

        public IConcept Concept => concept;

        private string GetLabel()
        {
            if (!string.IsNullOrEmpty(PreferredLabel))
            {
                // A preferred label role takes precedence; otherwise the standard label role is
                // used, in both cases in Russian.
                return informationProvider.Taxonomy.GetConceptLabelByHref(concept.href, "ru", PreferredLabel).FirstOrDefault() ?? "";
            }
            return informationProvider.Taxonomy.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label").FirstOrDefault() ?? "";
        }

        public static void FillChildConceptNodes(ITreeInformationProvider informationProvider, Link taxonomyLink, IConcept concept, TreeItem treeItem)
        {
            List<TreeItemConcept> chilren = new List<TreeItemConcept>();

            // For every locator of this concept in the definition link, each arc starting at it is
            // examined.
            foreach (var locator in informationProvider.Taxonomy.GetLocatorByHref(taxonomyLink, concept.href))
            {
                foreach (var domainArc in informationProvider.Taxonomy.GetArcByStartLabel(taxonomyLink, locator.label))
                {
                    if (domainArc is DefinitionArc dArc)
                    {
                        if (dArc.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member")
                        {
                            var tl = taxonomyLink;
                            // The arc's target label is resolved to a locator and then to a
                            // concept; targets that are not concepts are skipped.
                            if (informationProvider.Taxonomy.GetElementByLabelInsideLink(tl, dArc.to).FirstOrDefault() is Locator l)
                            {
                                if (informationProvider.Taxonomy.GetElementByHref(l.href).FirstOrDefault() is IConcept hda)
                                {
                                    chilren.Add(new TreeItemConcept(informationProvider, tl, hda, dArc.order));
                                }
                            }
                        }
                    }
                }
            }

            // Only the first presentation link sharing the definition link's role is used. With
            // none, the children come from domain-member arcs alone.
            List<Link> pLinks = informationProvider.Taxonomy.GetTaxonomyLinkByRole(taxonomyLink.Role).Where(p => p.ElementObject is presentationLink).ToList();

            Link pLink = pLinks.FirstOrDefault();
            if (pLink != null)
            {
                foreach (var locator in informationProvider.Taxonomy.GetLocatorByHref(pLink, concept.href))
                {
                    foreach (var presentationArc in informationProvider.Taxonomy.GetArcByStartLabel(pLink, locator.label))
                    {
                        if (presentationArc is PresentationArc pArc)
                        {
                            if (pArc.arcrole == "http://www.xbrl.org/2003/arcrole/parent-child")
                            {
                                var l = informationProvider.Taxonomy.GetElementByLabelInsideLink(pLink, pArc.to).FirstOrDefault() as Locator;
                                var ctl = informationProvider.Taxonomy.GetElementByHref(l.href).FirstOrDefault() as IConcept;

                                // Only presentation arcs that carry a preferred label change the
                                // list. For example, child X from a domain-member arc with no
                                // label, plus a presentation arc to X with periodStartLabel,
                                // leaves one row: X with periodStartLabel. Two arcs to X with
                                // different labels give two rows.
                                if (!String.IsNullOrEmpty(pArc.preferedLabel))
                                {
                                    chilren.RemoveAll(p => p.Concept.Qname == ctl.Qname && String.IsNullOrEmpty(p.PreferredLabel));
                                    if (!chilren.Any(p => p.Concept.Qname == ctl.Qname && p.PreferredLabel == pArc.preferedLabel))
                                    {
                                        chilren.Add(new TreeItemConcept(informationProvider, taxonomyLink, ctl, pArc.order, pArc.preferedLabel));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            int rowIdx = 0;
            // OrderBy is stable, so equal orders keep discovery order. Each child is attached
            // before CreateCellValues runs, because the constraint and hypercube walks need Parent
            // to be set. Row indices follow the sorted position, starting at 0.
            foreach (var c in chilren.OrderBy(p => p.Order))
            {
                treeItem.AddChild(c);
                c.CreateCellValues(rowIdx);
                rowIdx++;
            }
        }

        /// <summary>
        /// A single static document used only as a factory for text and element nodes in
        /// constraints.
        /// </summary>
        private static XmlDocument xmlDocument = new XmlDocument();

        private void CreateCellValues(int rowIdx)
        {
            // Abstract concepts get no cells, and their rows show the shared empty values.
            if (!concept.Abstract)
            {
                var periods = informationProvider.GetPeriods();
                var cells = new List<ITableCell>();

                // Built once per row. Every cell in the row gets the same list instance.
                var yConstraints = GetYConstraints();

                int columnIdx = 0;
                foreach (var period in periods)
                {
                    var cell = informationProvider.CellsFactory.GetTableCellValue();

                    cell.ConstraintsX = period.PeriodConstraints;

                    cell.ConstraintsY = yConstraints;

                    // Rows shown with the period-start label tag every cell with that role as a
                    // selector.
                    if (this.PreferredLabel == "http://www.xbrl.org/2003/role/periodStartLabel")
                    {
                        cell.TagSelectors = new List<string>();
                        cell.TagSelectors.Add("http://www.xbrl.org/2003/role/periodStartLabel");
                    }

                    if (cell is TableCellValue tcv && this.GetHypercube() is TreeItemHypercube txitem)
                    {
                        // The key joins the nearest hypercube's link role and the qname of its PI
                        // with "#".
                        tcv.DecimalsUnitsParametersKey = txitem.Hypercube.Hypercube.Link.Role + "#" + txitem.Hypercube.PI.Qname.ToString();
                    }

                    // Column index equals the period's position in GetPeriods, so column 0 is the
                    // current period.
                    cell.ColumnIndex = columnIdx;
                    cell.RowIndex = rowIdx;
                    cells.Add(cell);
                    columnIdx++;
                }

                values = cells.ToArray();
            }
        }

        /// <summary>
        /// Walks up the Parent links and returns the nearest hypercube ancestor, or null if there
        /// is none.
        /// </summary>
        private TreeItemHypercube GetHypercube()
        {
            var current = this.Parent;
            while (current != null)
            {
                if (current is TreeItemHypercube cast)
                {
                    return cast;
                }
                else
                {
                    current = current.Parent;
                }
            }
            return null;
        }

        private List<constrainttype> GetYConstraints()
        {
            // The first constraint is always the concept aspect, holding the concept qname as
            // text. Dimension constraints follow, nearest ancestor first.
            List<constrainttype> result = new List<constrainttype>();

            constrainttype mc = new constrainttype()
            {
                aspect = "concept",
                value = new valuetype()
            };
            mc.value.Any = new XmlNode[] { xmlDocument.CreateTextNode(this.concept.Qname.ToString()) };
            result.Add(mc);

            var current = this.Parent;
            while (current != null)
            {
                if (current is TreeItemDimMember tv)
                {
                    constrainttype dimConstraint = new constrainttype()
                    {
                        aspect = tv.Member.DimensionQname.ToString(),
                        value = new valuetype()
                    };

                    if (tv.Member is DimensionTypedMember dtm)
                    {
                        // For a typed member, the value is an element named after the concept at
                        // the dimension's typed domain reference, with the member name as its
                        // text.
                        var dimension = informationProvider.Taxonomy.GetConceptByQname(dtm.DimensionQname);
                        var dim = informationProvider.Taxonomy.GetElementByHref(dimension.TypedDomainRef).Where(p => p is Concept).Select(p => p as Concept).FirstOrDefault();

                        XmlElement xel = xmlDocument.CreateElement(dim.Qname.Name, dim.Qname.Namespace);
                        xel.AppendChild(xmlDocument.CreateTextNode(dtm.Name));
                        dimConstraint.value.Any = new XmlNode[] { xel };
                    }
                    else if (tv.Member is DimensionExplicitMember dem)
                    {
                        // For an explicit member, the value is the member qname as text.
                        dimConstraint.value.Any = new XmlNode[] { xmlDocument.CreateTextNode(dem.Qname.ToString()) };
                    }
                    result.Add(dimConstraint);
                }

                current = current.Parent;
            }
            return result;
        }

        public override void FillChildNodes()
        {
            TreeItemConcept.FillChildConceptNodes(informationProvider, taxonomyLink, concept, this);
        }

        /// <summary>
        /// Cells built by CreateCellValues win; otherwise the base supplies empty cells.
        /// </summary>
        public override ITableCell[] Values => values ?? base.Values;
    }
}
