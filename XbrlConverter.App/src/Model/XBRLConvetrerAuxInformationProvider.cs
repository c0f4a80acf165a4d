/*
 * Supplies the taxonomy-backed context for XPath evaluation and adds two things to
 * InformationProvider. The first is a set of candidate members for the open aspects of a table
 * axis. GetOpenAspects returns a placeholder per aspect kind: a minimum-date instant for period, a
 * typed dimension element with sample text, or explicit members. The explicit members are found by
 * walking definition links from the dimension through hypercube-dimension, dimension-domain and
 * domain-member arcs. The second is the list of taxonomy parameters, which Parameters evaluates
 * once against this provider and caches, logging and skipping any parameter that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XPath2ExpressionNet;

namespace XbrlConverter.Model {
	using System.Xml;

	/// <summary>
	/// Данный объект предоставляет контекст исполнения для вычисления выражений XPath
	/// </summary>
	public class XBRLConvetrerAuxInformationProvider : InformationProvider {
		/// <summary>
		/// Перопределяем метод для получения возможных членов в случае опенного Ординаты
		/// </summary>
		public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode) {
			// idNode stays null unless the parent is a table Node, and every node returned carries
			// it alongside a fresh Guid.
			string idNode = null;
			if (parentNode is XbrlTaxonomyNet.Table.Node nd) {
				idNode = nd.IdNode;
			}

			// Any aspect name other than these three and period is read as a dimension QName.
			if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit") {
				throw new NotImplementedException("Не поддерживается " + aspectName);
			}
			if (aspectName == "period") {
				// DateTime.MinValue formats to 0001-01-01, so the instant expression is
				// xs:date('0001-01-01').
				return new List<TupleOpenAspectNode>() {
					new TupleOpenAspectNode(new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + DateTime.MinValue.ToString("yyyy-MM-dd")+ "')"),parentNode), Guid.NewGuid().ToString(), idNode)
				};
			}

			XmlQualifiedName qname = aspectName.GetQname();
			IConcept concept = Taxonomy.GetConceptByQname(qname);
			// A non-empty TypedDomainRef marks a typed dimension; otherwise the dimension is
			// handled as explicit.
			if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(string.Empty)) {
				//typed member
				List<TupleOpenAspectNode> typedMembers = new List<TupleOpenAspectNode>();

				XmlDocument doc = new XmlDocument();
				//получаем target namespace
				IList<IHrefElement> ihe = Taxonomy.GetElementByHref(concept.TypedDomainRef);
				XmlQualifiedName elementRef = null;
				// The first Concept among the elements at the typed domain href supplies the name
				// and namespace of the typed member element.
				foreach (IHrefElement e in ihe) {
					Concept c = e as Concept;
					if (c != null) {
						elementRef = c.Qname;
						break;
					}
				}
				if (elementRef == null) {
					throw new Exception("Не найдено имя элемента для домена " + concept.TypedDomainRef);
				}

				// A single element holding the text "test" serves as the sample typed value, built
				// in a throwaway XmlDocument.
				XmlElement typedMember = doc.CreateElement(elementRef.Name, elementRef.Namespace);
				typedMember.AppendChild(doc.CreateTextNode("test"));

				typedMembers.Add(new TupleOpenAspectNode(new AspectTypedDimension(this, qname, false, typedMember,  null,parentNode), Guid.NewGuid().ToString(), idNode));

				return typedMembers;
			}
			else {
				List<TupleOpenAspectNode> explicitMembers = new List<TupleOpenAspectNode>();
				bool flagAdd = false;
				// The search walks the definition links of every role. Once flagAdd is set, the
				// breaks at each loop level end the whole search, so the members come from the
				// first locator whose dimension-domain arcs lead to a locator.
				foreach (string roleA in Taxonomy.LinksByRole.Keys) {
					foreach (Link link in Taxonomy.GetTaxonomyLinkByRole(roleA).Where(p => p.link is definitionLink)) {
						IList<Locator> locs = Taxonomy.GetLocatorByHref(link, concept.href);
						if (locs.Any()) {
							foreach (Locator loc in locs) {
								// A hypercube-dimension arc to this locator that has a targetRole
								// redirects the domain lookup to the first definition link of that
								// role. When there is no such arc or no such link, the current
								// link is used.
								Link targetLink = link;
								//ищем hypercube-dimension arc для искомого loc
								DefinitionArc mainArc = link.Children.Where(p => p is DefinitionArc).Select(p => p as DefinitionArc).Where(p =>
									p.arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension" && p.to == loc.label && !String.IsNullOrEmpty(p.targetRole)).FirstOrDefault();

								if (mainArc != null) {
									targetLink = Taxonomy.GetTaxonomyLinkByRole(mainArc.targetRole).Where(p => p.link is XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase.definitionLink).FirstOrDefault();
									if (targetLink == null) {
										targetLink = link;
									}
								}

								//По роли найден линк в котором нужно проверить.
								//Ищем все arcы где loc в роли from
								IList<Arc> arcs = Taxonomy.GetArcByStartLabel(targetLink, loc.label);
								if (arcs != null && arcs.Any()) {
									foreach (Arc arc in arcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain")) {
										foreach (ILabeledElement element in Taxonomy.GetElementByLabelInsideLink(targetLink, arc.to)) {
											Locator domainHead = element as Locator;
											if (domainHead != null) {
												// The domain head's first Concept becomes a member.
												foreach (IHrefElement ihe in Taxonomy.GetElementByHref(domainHead.href)) {
													Concept conceptHead = ihe as Concept;
													if (conceptHead != null) {
														explicitMembers.Add(new TupleOpenAspectNode(new AspectExplicitDimension(this, qname, false, conceptHead.Qname,
															null, targetLink, targetLink.Role), Guid.NewGuid().ToString(), idNode
														));
														flagAdd = true;
														break;
													}
												}

												//если is-a
												if (!flagAdd) {
													IList<Arc> arcsDomain = Taxonomy.GetArcByStartLabel(targetLink, domainHead.label);
													if (arcsDomain != null && arcsDomain.Any()) {
														foreach (Arc arcD in arcsDomain.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member")) {
															foreach (IElement element2 in Taxonomy.GetElementByLabel(targetLink, arcD.to)) {
																Concept conceptDomainMember = element2 as Concept;
																if (conceptDomainMember != null) {
																	explicitMembers.Add(new TupleOpenAspectNode(new AspectExplicitDimension(this, qname, false,
																		conceptDomainMember.Qname, null, targetLink, targetLink.Role),
																		Guid.NewGuid().ToString(), idNode));
																	flagAdd = true;
																	break;
																}
															}
														}
													}
												}

												// Reaching any domain-head locator marks the search
												// finished, whether or not a member was added, so
												// later domain heads add only their own concept.
												flagAdd = true;
											}
										}
									}
								}
								if (flagAdd) break;
							}
							if (flagAdd) break;
						}
						if (flagAdd) break;
					}
					if (flagAdd) break;
				}
				// The list is empty if the dimension's locator appears in no definition link or no
				// dimension-domain arc reaches a locator.
				return explicitMembers;
			}
		}

		public XBRLConvetrerAuxInformationProvider(ITaxonomyXBRL taxonomy) {
			Taxonomy = taxonomy;
		}

		public override List<IExpressionVariable> Parameters {
			get {
				// The list is built on the first read and then reused, so parameters are evaluated
				// once and failures are not retried.
				if (_parameters == null) {
					_parameters = new List<IExpressionVariable>();
					foreach (Parameter parameter in Taxonomy.Parameters) {
						try {
							// Each parameter is evaluated with this provider as its context. A
							// failing parameter is logged and left out, so the list can be shorter
							// than Taxonomy.Parameters.
							_parameters.Add(new XPath2ExpressionVariable(parameter.Name, parameter.GetValue(this)));
						} catch (Exception ex) {
							_log.Error($"Ошибка при вычислении параметра {parameter.Name}:", ex);
						}
					}
				}
				return _parameters;
			}
		}

		protected static log4net.ILog _log = log4net.LogManager.GetLogger("XBRLConvetrerAuxInformationProvider");
	}
}
