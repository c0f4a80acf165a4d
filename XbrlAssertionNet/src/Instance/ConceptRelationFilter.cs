/*
 * Keeps or drops facts by whether their concept lies on a chosen relationship axis from a start
 * concept in the taxonomy's linkbases. The constructor reads five settings, each given either as a
 * literal or as an expression, together with the axis, generations and test. On the first
 * EvaluateFilter call, init resolves the expressions and calls GetConcepts. GetConcepts walks the
 * links of the resolved linkrole through arcs of the resolved arcrole, and AddChildNodes and
 * AddParentNodes recurse down and up. All three write into the one conceptQnames set, and
 * EvaluateFilter tests each fact's QName against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter;

namespace XbrlAssertionNet.Instance
{
    public class ConceptRelationFilter : ConceptCoverFilter
    {
        /// <summary>
        /// Shared by all instances. It receives the error written when generations cannot be
        /// parsed.
        /// </summary>
        public static readonly ILog log =
      LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The start concept comes from one of qname, qnameExpression or variable. The constructor
        /// fills exactly one of the three.
        /// </summary>
        private System.Xml.XmlQualifiedName qname;
        private string qnameExpression;
        private string variable;
        /// <summary>
        /// Each literal and expression pair below is exclusive when built. init later writes the
        /// resolved expression value into the literal field.
        /// </summary>
        private string linkrole;
        private string linkroleExpression;
        private System.Xml.XmlQualifiedName linkname;
        private string linknameExpression;
        private string arcrole;
        private string arcroleExpression;
        private System.Xml.XmlQualifiedName arcname;
        private string arcnameExpression;
        /// <summary>
        /// Chosen once in the constructor. GetConcepts branches on it for every locator it visits.
        /// </summary>
        private ConceptRelationAxisEnum axis;
        /// <summary>
        /// Zero when the attribute is missing or not a number. The axes read it differently; see
        /// GetConcepts.
        /// </summary>
        private int generations;
        /// <summary>
        /// Kept as read and only exposed through getTest.
        /// </summary>
        private string test;
        /// <summary>
        /// Filled only by GetConcepts and its helpers. As a set, it holds a concept once even when
        /// several paths or locators reach it.
        /// </summary>
        private readonly ISet<System.Xml.XmlQualifiedName> conceptQnames = new HashSet<System.Xml.XmlQualifiedName>();
        /// <summary>
        /// Set only after init returns. If init throws, the next EvaluateFilter call runs it again.
        /// </summary>
        private bool wasInitialized;

        /// <summary>
        /// Every one of the five choice groups must be present. A null item or an unexpected choice
        /// raises ArgumentException, so a filter object exists only with all five settings given.
        /// </summary>
        public ConceptRelationFilter(ITaxonomyXBRL taxonomy, conceptRelation filterResource,
      Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            if (filterResource.Item != null)
            {
                // A QName item is recognised by its runtime type. String items are told apart by
                // ItemElementName, because qnameExpression and variable both carry a string.
                if (filterResource.Item is System.Xml.XmlQualifiedName item)
                {
                    this.qname = item;
                }
                else if (filterResource.ItemElementName == ItemChoiceType.qnameExpression)
                {
                    this.qnameExpression = (string) filterResource.Item;
                }
                else if (filterResource.ItemElementName == ItemChoiceType.variable)
                {
                    this.variable = (string) filterResource.Item;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }

            if (filterResource.Item1 != null)
            {
                if (filterResource.Item1ElementName == Item1ChoiceType.linkrole)
                {
                    this.linkrole = filterResource.Item1;
                }
                else if (filterResource.Item1ElementName == Item1ChoiceType.linkroleExpression)
                {
                    this.linkroleExpression = filterResource.Item1;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }

            if (filterResource.Item2 != null)
            {
                // For linkname, and likewise arcname below, any string item is taken as the
                // expression form. The element name is not checked.
                if (filterResource.Item2 is System.Xml.XmlQualifiedName item)
                {
                    this.linkname = item;
                }
                else if (filterResource.Item2 is string item1)
                {
                    this.linknameExpression = item1;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }

            if (filterResource.Item3 != null)
            {
                if (filterResource.Item3ElementName == Item3ChoiceType.arcrole)
                {
                    this.arcrole = filterResource.Item3;
                }
                else if (filterResource.Item3ElementName == Item3ChoiceType.arcroleExpression)
                {
                    this.arcroleExpression = filterResource.Item3;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }

            if (filterResource.Item4 != null)
            {
                if (filterResource.Item4 is System.Xml.XmlQualifiedName item)
                {
                    this.arcname = item;
                }
                else if (filterResource.Item4 is string item1)
                {
                    this.arcnameExpression = item1;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }

            this.axis = filterResource.axis.FromXml();

            // An empty value and an unparsable value both end as 0. Only the unparsable one is
            // logged.
            if (!string.IsNullOrEmpty(filterResource.generations))
            {
                if (!int.TryParse(filterResource.generations, out this.generations))
                {
                    log.Error("Ошибка преобразования в число значения аттрибута generations " +
                              filterResource.generations);

                    this.generations = 0;
                }
            }
            else
            {
                this.generations = 0;
            }

            this.test = filterResource.test;
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptRelation filterResource, 
      Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new ConceptRelationFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        /// <summary>
        /// Each expression is resolved only when its literal is still null and the expression is
        /// not empty. The variables it names are collected, given values from VariableSet, and
        /// evaluated against the instance document node.
        /// </summary>
        private void init(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            if (this.qname == null && !string.IsNullOrEmpty(this.qnameExpression))
            {
                // Gathers the variable QNames that occur in the expression, so that only those
                // variables are evaluated before the expression itself.
                ISet<System.Xml.XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    this.qnameExpression);

                var expressionVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables,
                    new List<XPath2ExpressionNet.IExpressionVariable>(), false);

                var result =
                    xpath2ExpressionEvaluator.EvaluateExpression(this.qnameExpression, expressionVariables,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode);

                // The qname, linkname and arcname results are read as QNames. The linkrole and
                // arcrole results are read as strings.
                this.qname = result.GetXmlQName();
            }

            if (this.linkrole == null && !string.IsNullOrEmpty(this.linkroleExpression))
            {
                ISet<System.Xml.XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    this.linkroleExpression);

                var expressionVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables,
                    new List<XPath2ExpressionNet.IExpressionVariable>(), false);

                var result =
                    xpath2ExpressionEvaluator.EvaluateExpression(this.linkroleExpression, expressionVariables,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode);

                this.linkrole = result.GetString();
            }

            if (this.linkname == null && !string.IsNullOrEmpty(this.linknameExpression))
            {
                ISet<System.Xml.XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    this.linknameExpression);

                var expressionVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables,
                    new List<XPath2ExpressionNet.IExpressionVariable>(), false);

                var result =
                    xpath2ExpressionEvaluator.EvaluateExpression(this.linknameExpression, expressionVariables,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode);

                this.linkname = result.GetXmlQName();
            }

            if (this.arcrole == null && !string.IsNullOrEmpty(this.arcroleExpression))
            {
                ISet<System.Xml.XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    this.arcroleExpression);

                var expressionVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables,
                    new List<XPath2ExpressionNet.IExpressionVariable>(), false);

                var result =
                    xpath2ExpressionEvaluator.EvaluateExpression(this.arcroleExpression, expressionVariables,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode);

                this.arcrole = result.GetString();
            }

            if (this.arcname == null && !string.IsNullOrEmpty(this.arcnameExpression))
            {
                ISet<System.Xml.XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    this.arcnameExpression);

                var expressionVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables,
                    new List<XPath2ExpressionNet.IExpressionVariable>(), false);

                var result =
                    xpath2ExpressionEvaluator.EvaluateExpression(this.arcnameExpression, expressionVariables,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode);

                this.arcname = result.GetXmlQName();
            }

            // Must run after the expressions are resolved, because GetConcepts reads Linkrole,
            // Qname and arcrole.
            GetConcepts();
        }

        /// <summary>
        /// The concept set is built on the first call, using the evaluator passed then. Later calls
        /// reuse it without resolving the expressions again.
        /// </summary>
        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            IList<IFactItem> itemList)
        {
            if (!this.wasInitialized)
            {
                init(xpath2ExpressionEvaluator);
                this.wasInitialized = true;
            }

            // Non-Fact items are dropped in both branches. A complement filter keeps the facts
            // whose QName is not in the set, so an empty set passes every fact.
            if (!IsComplement)
            {
                return itemList.Where(p =>
                    p is Fact && ConceptQnames.Contains(((Fact) p).Qname)).ToList();
            }

            return itemList.Where(p =>
                p is Fact && !ConceptQnames.Contains(((Fact) p).Qname)).ToList();
        }

        /// <summary>
        /// After the first EvaluateFilter call, the literal-form properties also return the values
        /// resolved from expressions.
        /// </summary>
        public System.Xml.XmlQualifiedName Qname => this.qname;

        public string tQnameExpression => this.qnameExpression;

        public string Variable => this.variable;

        public string Linkrole => this.linkrole;

        public string LinkroleExpression => this.linkroleExpression;

        public System.Xml.XmlQualifiedName Linkname => this.linkname;

        public string getLinknameExpression => this.linknameExpression;

        public string getArcrole => this.arcrole;

        public string getArcroleExpression => this.arcroleExpression;

        public System.Xml.XmlQualifiedName getArcname => this.arcname;

        public string getArcnameExpression => this.arcnameExpression;

        public ConceptRelationAxisEnum getAxis => this.axis;

        public int getGenerations => this.generations;

        public string getTest => this.test;
        
        /// <summary>
        /// Returns the live set itself, not a copy. It is empty until the first EvaluateFilter
        /// call.
        /// </summary>
        public ISet<System.Xml.XmlQualifiedName> ConceptQnames => this.conceptQnames;

        /// <summary>
        /// Walks every link with the filter's role, starting from each locator of the start
        /// concept. Only the axes tested below add anything; the descendant axis leaves the set empty.
        /// </summary>
        private void GetConcepts()
        {
            // Only links carrying the resolved link role are walked. With none, the set stays
            // empty.
            IList<Link> links = Taxonomy.GetTaxonomyLinkByRole(this.Linkrole);
            foreach (Link link in links)
            {
                // The start concept is looked up again for each link. If it cannot be found, every
                // link is skipped and the set stays empty.
                var concept = this.Qname != null ? Taxonomy.GetConceptByQname(this.Qname) : null;
                if (concept == null)
                {
                    continue;
                }
                // A concept may have several locators in one link. Each locator repeats the axis
                // work, and the set removes the duplicates.
                foreach (Locator locator in Taxonomy.GetLocatorByHref(link, concept.href))
                {
                    // The descendant-or-self axis adds the start concept, then goes down generations
                    // levels. With generations 2 that is the start, its children and its
                    // grandchildren; with 0 it is the start only.
                    if (axis == ConceptRelationAxisEnum.descendantorself)
                    {
                        this.conceptQnames.Add(concept.Qname);
                        if (this.generations > 0)
                        {
                            this.AddChildNodes(link, concept.Qname, this.generations - 1);
                        }
                    }

                    // The other -or-self axes add the start concept to what their own axis adds.
                    if (axis == ConceptRelationAxisEnum.childorself || axis == ConceptRelationAxisEnum.parentorself ||
                        axis == ConceptRelationAxisEnum.ancestororself || axis == ConceptRelationAxisEnum.siblingorself)
                    {
                        this.conceptQnames.Add(concept.Qname);
                    }

                    // The child axis adds the direct children only, whatever generations is.
                    if (axis == ConceptRelationAxisEnum.child || axis == ConceptRelationAxisEnum.childorself)
                    {
                        // Passing 0 to AddChildNodes stops after one level.
                        this.AddChildNodes(link, concept.Qname, 0);
                    }

                    // The parent axis adds the direct parents only; the ancestor axis goes up
                    // generations levels, and at least one.
                    if (axis == ConceptRelationAxisEnum.parent || axis == ConceptRelationAxisEnum.parentorself)
                    {
                        this.AddParentNodes(link, concept.Qname, 0);
                    }
                    if (axis == ConceptRelationAxisEnum.ancestor || axis == ConceptRelationAxisEnum.ancestororself)
                    {
                        // AddParentNodes always adds one level and recurses while its count is
                        // above 0. With generations 0 the call gets -1 and adds parents only; with
                        // 3 it gets 2 and adds parents, grandparents and great-grandparents.
                        this.AddParentNodes(link, concept.Qname, this.generations - 1);
                    }

                    // Siblings are the other targets of the arcs that leave a parent of the start
                    // concept. The sibling-or-descendant axis also goes down from each sibling,
                    // generations counting the siblings as the first level.
                    if (axis == ConceptRelationAxisEnum.sibling || axis == ConceptRelationAxisEnum.siblingorself ||
                        axis == ConceptRelationAxisEnum.siblingordescendant)
                    {
                        // Only arcs that end at this locator and carry the filter's arcrole count
                        // as links to a parent.
                        foreach (Arc parentArc in Taxonomy.GetArcByToLabel(link, locator.label).Where(p => this.arcrole.Equals(p.arcrole)))
                        {
                            // All arcs leaving that same parent label with the arcrole lead to the
                            // siblings, plus the start concept itself.
                            foreach (Arc siblingArc in Taxonomy.GetArcByStartLabel(link, parentArc.from).Where(p => this.arcrole.Equals(p.arcrole)))
                            {
                                // Targets that are not concepts are skipped. The start concept is
                                // excluded by QName, so it is added only by the siblingorself
                                // branch above.
                                foreach (Concept sibling in Taxonomy.GetElementByLabel(link, siblingArc.to).OfType<Concept>()
                                    .Where(p => !p.Qname.Equals(concept.Qname)))
                                {
                                    this.conceptQnames.Add(sibling.Qname);
                                    // With generations 3, each sibling is added and AddChildNodes
                                    // gets 1, adding its children and grandchildren. With
                                    // generations 1 or 0, only the siblings are added.
                                    if (axis == ConceptRelationAxisEnum.siblingordescendant && this.generations > 1)
                                    {
                                        this.AddChildNodes(link, sibling.Qname, this.generations - 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the targets of arcs with the filter's arcrole that leave any locator of the concept
        /// in this link. A value n adds n+1 levels: 0 gives the children only, and 1 also gives the
        /// grandchildren.
        /// </summary>
        private void AddChildNodes(Link link, System.Xml.XmlQualifiedName startConceptId, int generations)
        {
            var concept = Taxonomy.GetConceptByQname(startConceptId);
            foreach (Locator locator in Taxonomy.GetLocatorByHref(link, concept.href))
            {
                IList<Arc> arcs = Taxonomy.GetArcByStartLabel(link, locator.label);
                // A null arc list means this locator has no outgoing arcs, and it is skipped.
                if (arcs != null)
                {
                    foreach (Arc arc in arcs.Where(p => this.arcrole.Equals(p.arcrole)).ToList())
                    {
                        foreach (var childElement in Taxonomy.GetElementByLabel(link, arc.to))
                        {
                            // Only concept targets are added and descended into. Other resources
                            // reached by the arc are ignored.
                            if (childElement is Concept child)
                            {
                                this.conceptQnames.Add(child.Qname);
                                if (generations > 0)
                                {
                                    this.AddChildNodes(link, child.Qname, generations - 1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the sources of arcs that end at any locator of the concept in this link and carry
        /// the filter's arcrole. Then it goes up generations more levels, as AddChildNodes goes
        /// down.
        /// </summary>
        private void AddParentNodes(Link link, System.Xml.XmlQualifiedName startConceptId, int generations)
        {
            var concept = Taxonomy.GetConceptByQname(startConceptId);
            foreach (Locator locator in Taxonomy.GetLocatorByHref(link, concept.href))
            {
                foreach (Arc arc in Taxonomy.GetArcByToLabel(link, locator.label).Where(p => this.arcrole.Equals(p.arcrole)))
                {
                    // Only concept sources are added. Any other element at the arc's from label is
                    // skipped.
                    foreach (Concept parent in Taxonomy.GetElementByLabel(link, arc.from).OfType<Concept>())
                    {
                        this.conceptQnames.Add(parent.Qname);
                        if (generations > 0)
                        {
                            this.AddParentNodes(link, parent.Qname, generations - 1);
                        }
                    }
                }
            }
        }
    }
}
