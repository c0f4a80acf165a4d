/*
 * Tree node for one taxonomy concept. Its children come from domain-member arcs in its own
 * definition link, merged with parent-child presentation arcs that carry a preferred label in the
 * link of the same role. The merged children are sorted by arc order. Each non-abstract child
 * receives one table cell per period column. A cell's X constraints come from its period, and its
 * Y constraints come from the concept and the dimension members among its ancestors. Labels are
 * looked up in Russian and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model.Tree
{
	public class TreeItemConcept : TreeItem
	{
		/// <summary>
		/// Концепт элемента
		/// </summary>
		IConcept concept;

		/// <summary>
		/// Link used for locator and arc lookups when the children are built.
		/// </summary>
		Link taxonomyLink;

		string label;

		/// <summary>
		/// Подписанное имя связи
		/// </summary>
		public string PreferredLabel { get; private set; }
		/// <summary>
		/// Arc order, used to sort siblings.
		/// </summary>
		public decimal Order { get; private set; }
		/// <summary>
		/// Stays null for abstract concepts, so Values falls back to the base empty cells.
		/// </summary>
		ITableCell[] values = null;
		/// <summary>
		/// Reading Children here triggers population, so CanExpand is only known after the children
		/// are built.
		/// </summary>
		public override bool CanExpand => Children.Count > 0;

		public TreeItemConcept(ITreeInformationProvider informationProvider, Link taxonomyLink, XBRLConverter.Taxonomy.IConcept concept, decimal order, string preferredLabel = null)
					: base(informationProvider)
		{
			this.concept = concept;
			this.taxonomyLink = taxonomyLink;
			PreferredLabel = preferredLabel;
			this.Order = order;
		}

		/// <summary>
		/// Cached after the first lookup; GetLabel returns an empty string rather than null when
		/// nothing is found.
		/// </summary>
		public override string Label => label ?? (label = GetLabel());

		public IConcept Concept => concept;

		/// <summary>
		/// Uses the preferred label role when one is set and the standard label role otherwise, and
		/// returns the first match or an empty string.
		/// </summary>
		private string GetLabel()
		{
			if (!string.IsNullOrEmpty(PreferredLabel))
				return informationProvider.Taxonomy.GetConceptLabelByHref(concept.href, "ru", PreferredLabel).FirstOrDefault() ?? "";
			else
				return informationProvider.Taxonomy.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label").FirstOrDefault() ?? "";
		}

		public static void FillChildConceptNodes(ITreeInformationProvider informationProvider, Link taxonomyLink, IConcept concept, TreeItem treeItem)
		{
			List<TreeItemConcept> lstRes = new List<TreeItemConcept>();

			var locators = informationProvider.Taxonomy.GetLocatorByHref(taxonomyLink, concept.href);
			foreach (Locator locator in locators)
			{
				foreach (Arc arc in informationProvider.Taxonomy.GetArcByStartLabel(taxonomyLink, locator.label))
				{
					var definitionElement = arc as DefinitionArc;
					// Only dimensional domain-member arcs count from the definition link.
					if (definitionElement != null && definitionElement.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member")
					{
						Link l = taxonomyLink;
						var loc = informationProvider.Taxonomy.GetElementByLabelInsideLink(l, definitionElement.to).FirstOrDefault() as Locator;
						if (loc != null)
						{
							IConcept c = informationProvider.Taxonomy.GetElementByHref(loc.href).FirstOrDefault() as IConcept;
							if (c != null)
							{
								lstRes.Add(new TreeItemConcept(informationProvider, l, c, arc.order, null));
							}
						}

					}
				}
			}

			// Locates the taxonomy link sharing this link's role, which holds the presentation
			// arcs.
			var elements3 = informationProvider.Taxonomy.GetTaxonomyLinkByRole(taxonomyLink.role).Where(p => p.role == taxonomyLink.role).FirstOrDefault();
			if (elements3 != null)
			{
				var locators2 = informationProvider.Taxonomy.GetLocatorByHref(elements3, concept.href);
				foreach (Locator locator in locators2)
				{
					foreach (Arc arc in informationProvider.Taxonomy.GetArcByStartLabel(elements3, locator.label))
					{
						PresentationArc parc = arc as PresentationArc;
						if (parc != null && parc.arcrole == "http://www.xbrl.org/2003/arcrole/parent-child")
						{
							var loc = informationProvider.Taxonomy.GetElementByLabelInsideLink(elements3, parc.to).FirstOrDefault() as Locator;
							var conc = informationProvider.Taxonomy.GetElementByHref(loc.href).FirstOrDefault() as IConcept;
							// Only presentation arcs with a preferred label are merged. Such an
							// arc removes the unlabelled child of the same Qname and adds a
							// labelled child unless that Qname and label pair is already present.
							// For example, an unlabelled domain member X plus a presentation arc
							// to X with periodStartLabel leaves one X with periodStartLabel.
							if (!String.IsNullOrEmpty(parc.preferedLabel))
							{
								lstRes.RemoveAll(p => p.Concept.Qname == conc.Qname && string.IsNullOrEmpty(p.PreferredLabel));
								if (!lstRes.Any(p => p.Concept.Qname == conc.Qname && p.PreferredLabel == parc.preferedLabel)) lstRes.Add(new TreeItemConcept(informationProvider, taxonomyLink, conc, parc.order, parc.preferedLabel));
							}
						}
					}
				}
			}

			// Each child is attached before its cells are created, because CreateCellValues walks
			// the Parent chain to find dimension members and the hypercube.
			foreach (TreeItemConcept concept1 in lstRes.OrderBy(p => p.Order))
			{
				treeItem.AddChild(concept1);
				concept1.CreateCellValues();
			}
		}

		private void CreateCellValues()
		{
			//Не создаем ячейки для абстрактных концептов
			if (!concept.Abstract)
			{
				// Cells follow the GetPeriods order, so cell i belongs to period column i.
				var periods = informationProvider.GetPeriods();
				var lstRes = new List<XBRLConverter.Taxonomy.ITableCell>();

				var lstConstraintsY = GetYConstraints();

				for (int i = 0; i < periods.Count; i++)
				{
					var period = periods[i];
					var tcv = informationProvider.CellsFactory.GetTableCellValue();
					tcv.ConstraintsX = period.PeriodConstraints;
					tcv.ConstraintsY = lstConstraintsY;
					// A period-start label adds a tag selector for that role to the cell.
					if (PreferredLabel == "http://www.xbrl.org/2003/role/periodStartLabel")
					{
						tcv.TagSelectors = new List<string> { "http://www.xbrl.org/2003/role/periodStartLabel" };
					}
					var hypercube = GetHypercube();
					// The key is the nearest hypercube's link role, then '#', then the hypercube's
					// PI Qname. It is set only for TableCellValue cells.
					if (tcv is TableCellValue && hypercube != null) (tcv as TableCellValue).DecimalsUnitsParametersKey = hypercube.Hypercube.Hypercube.Link.role + "#" + hypercube.Hypercube.PI.Qname.ToString();
					lstRes.Add(tcv);
				}
				values = lstRes.ToArray();
			}
		}

		/// <summary>
		/// Returns the nearest hypercube ancestor, or null when there is none.
		/// </summary>
		private Model.Tree.TreeItemHypercube GetHypercube()
		{
			for (TreeItem item = Parent; item != null; item = item.Parent)
			{

				if (item is Model.Tree.TreeItemHypercube) return item as Model.Tree.TreeItemHypercube;
			}
			return null;
		}
		/// <summary>
		/// Shared only as a node factory; the created nodes are never appended to it.
		/// </summary>
		static XmlDocument xmlDocument = new XmlDocument();


		/// <summary>
		/// The concept constraint always comes first. Then each dimension-member ancestor adds one
		/// constraint, nearest first, with the dimension Qname as the aspect. A typed member
		/// becomes an element named after the first concept in the typed domain, with the member
		/// name as its text. An explicit member becomes its Qname as text.
		/// </summary>
		private List<XBRLConverter.XML.xbrl_org_2014_table_model.constrainttype> GetYConstraints()
		{
			List<XBRLConverter.XML.xbrl_org_2014_table_model.constrainttype> lstRes = new List<XML.xbrl_org_2014_table_model.constrainttype>();
			var conceptConstr = new XML.xbrl_org_2014_table_model.constrainttype()
			{
				aspect = "concept",
				value = new XML.xbrl_org_2014_table_model.valuetype()
			};
			conceptConstr.value.Any = new XmlNode[] { xmlDocument.CreateTextNode(concept.Qname.ToString()) };
			lstRes.Add(conceptConstr);
			for (TreeItem item = Parent; item != null; item = item.Parent)
			{
				var tim = item as Model.Tree.TreeItemDimMember;
				if (tim != null)
				{
					var constr = new XML.xbrl_org_2014_table_model.constrainttype()
					{
						aspect = tim.Member.DimensionQname.ToString(),
						value = new XML.xbrl_org_2014_table_model.valuetype()
					};

					var typedMem = tim.Member as Taxonomy.Dimension.DimensionTypedMember;
					if (typedMem != null)
					{
						var typedConcept = informationProvider.Taxonomy.GetConceptByQname(typedMem.DimensionQname);
						var domainRes = informationProvider.Taxonomy.GetElementByHref(typedConcept.TypedDomainRef).Where(p => p is Concept).Select(p => p as Concept);
						var newNode = domainRes.FirstOrDefault();
						var newXmlNode = xmlDocument.CreateElement(newNode.Qname.Name, newNode.Qname.Namespace);
						newXmlNode.AppendChild(xmlDocument.CreateTextNode(typedMem.Name));
						constr.value.Any = new XmlNode[] { newXmlNode };
					}
					else
					{
						var explMem = tim.Member as Taxonomy.Dimension.DimensionExplicitMember;
						if (explMem != null)
						{
							constr.value.Any = new XmlNode[] { xmlDocument.CreateTextNode(explMem.Qname.ToString()) };
						}
					}

					lstRes.Add(constr);
				}
			}
			return lstRes;
		}

		public override void FillChildNodes()
		{
			// Fills this node's children from its own link and concept.
			FillChildConceptNodes(informationProvider, taxonomyLink, concept, this);
		}

		public override ITableCell[] Values => values ?? base.Values;

	}
}
