/*
 * Selects facts whose concept lies on a chosen path through a taxonomy relationship network,
 * starting from one concept. The constructor copies the filter resource's settings, each given
 * either as a literal or as an XPath expression, and throws on missing or mistyped items. On the
 * first EvaluateFilter call, init evaluates any expressions against the instance document.
 * GetConcepts then walks every link with the resolved link role and collects concept names along
 * the chosen axis into conceptQnames, using AddChildNodes and AddParentNodes. Later calls reuse
 * that set and keep facts whose concept is in it, or outside it when the filter is a complement.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters
{
    public class ConceptRelationFilter : ConceptCoverFilter
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type; in this class it only
        /// reports a generations value that cannot be read as a number.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled by GetConcepts and only read afterwards. Because it is a set, a concept reached
        /// along several arcs, locators or links is stored once, and the result of Add tells the
        /// recursive walkers whether a concept is new.
        /// </summary>
        private readonly HashSet<XmlQualifiedName> conceptQnames = new HashSet<XmlQualifiedName>();

        /// <summary>
        /// Each relation setting is a pair of a literal and an expression. The constructor fills at
        /// most one field of each pair, and init later fills the literal from the expression when
        /// only the expression was given.
        /// </summary>
        private XmlQualifiedName qname;
        private string qnameExpression;
        private string variable;
        private string linkrole;
        private string linkroleExpression;
        private XmlQualifiedName linkname;
        private string linknameExpression;
        private string arcrole;
        private string arcroleExpression;
        private XmlQualifiedName arcname;
        private string arcnameExpression;
        private ConceptRelationAxisEnum axis;
        private int generations;
        private string test;
        /// <summary>
        /// Set after the first EvaluateFilter call, so init and the graph walk run once per filter
        /// instance; the values resolved then are kept for every later call.
        /// </summary>
        private bool wasInitialized;

        public ConceptRelationFilter(ITaxonomyXBRL taxonomy, conceptRelation filterResource, Resource resource, Arc arc,
            XbrlTaxonomyNet.Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            // The start concept must be given as a qname, a qname expression or a variable. A
            // missing item, an unexpected element name or a wrong value type throws
            // ArgumentException with no message.
            if (filterResource.Item != null)
            {
                if (filterResource.ItemElementName == ItemChoiceType.Qname)
                {
                    if (filterResource.Item is XmlQualifiedName)
                    {
                        qname = (XmlQualifiedName)filterResource.Item;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else if (filterResource.ItemElementName == ItemChoiceType.QnameExpression)
                {
                    if (filterResource.Item is string)
                    {
                        qnameExpression = (string)filterResource.Item;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else if (filterResource.ItemElementName == ItemChoiceType.Variable)
                {
                    if (filterResource.Item is string)
                    {
                        variable = (string)filterResource.Item;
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
            }
            else
            {
                throw new ArgumentException();
            }

            // The link role is required in one of its two forms and gets the same checks as the
            // start concept.
            if (filterResource.Item1 != null)
            {
                if (filterResource.Item1ElementName == Item1ChoiceType.Linkrole)
                {
                    if (filterResource.Item1 is string)
                    {
                        linkrole = filterResource.Item1;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else if (filterResource.Item1ElementName == Item1ChoiceType.LinkroleExpression)
                {
                    if (filterResource.Item1 is string)
                    {
                        linkroleExpression = filterResource.Item1;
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
            }
            else
            {
                throw new ArgumentException();
            }

            // For the link name the choice is made by the item's runtime type alone: a qualified
            // name is a literal and a string is an expression.
            if (filterResource.Item2 != null)
            {
                if (filterResource.Item2 is XmlQualifiedName)
                {
                    linkname = filterResource.Item2 as XmlQualifiedName;
                }
                else if (filterResource.Item2 is string)
                {
                    linknameExpression = filterResource.Item2 as string;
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

            // The arc role is required in one of its two forms. GetConcepts compares every arc's
            // arcrole against the resolved value.
            if (filterResource.Item3 != null)
            {
                if (filterResource.Item3ElementName == Item3ChoiceType.Arcrole)
                {
                    if (filterResource.Item3 is string)
                    {
                        arcrole = filterResource.Item3;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else if (filterResource.Item3ElementName == Item3ChoiceType.ArcroleExpression)
                {
                    if (filterResource.Item3 is string)
                    {
                        arcroleExpression = filterResource.Item3;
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
            }
            else
            {
                throw new ArgumentException();
            }

            // As with the link name, the runtime type decides between a literal arc name and an
            // expression.
            if (filterResource.Item4 != null)
            {
                if (filterResource.Item4 is XmlQualifiedName)
                {
                    arcname = filterResource.Item4 as XmlQualifiedName;
                }
                else if (filterResource.Item4 is string)
                {
                    arcnameExpression = filterResource.Item4 as string;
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

            // Axis comes from the resource attribute through FromXml, and every branch in
            // GetConcepts tests against this value.
            axis = ConceptRelationAxisEnumExtensions.FromXml(filterResource.axis);

            // An absent or empty generations becomes 0, which the walkers treat as no depth limit.
            // Text that int.TryParse rejects, such as "two", is logged and also becomes 0.
            if (!string.IsNullOrEmpty(filterResource.generations))
            {
                if (int.TryParse(filterResource.generations, out int result))
                {
                    generations = result;
                }
                else
                {
                    log.Error("Ошибка преобразования в число значения аттрибута generations " + filterResource.generations);
                    generations = 0;
                }
            }
            else
            {
                generations = 0;
            }

            test = filterResource.test;
        }

        /// <summary>
        /// Only wraps the constructor, so the constructor's ArgumentException cases apply here too.
        /// </summary>
        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptRelation filterResource, Resource resource, Arc arc,
            XbrlTaxonomyNet.Link link, IParentChild parent)
        {
            return new ConceptRelationFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        /// <summary>
        /// Инициализация свойст фильтра
        /// </summary>
        /// <param name="xpath2ExpressionEvaluator"></param>
        private void init(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            // Each setting is evaluated only when its literal is absent and an expression is
            // present. The variables named in the expression are looked up, given values with no
            // extra bindings, and the expression is evaluated with the instance document's root
            // node as context.
            if (qname == null && !string.IsNullOrEmpty(qnameExpression))
            {
                ISet<XmlQualifiedName> dependOnVariables = xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(qnameExpression);
                var varVals = this.VariableSet.GetVariableVals4Expression(
                                 xpath2ExpressionEvaluator, Taxonomy,
                                 xpath2ExpressionEvaluator.InstanceDocument,
                                 dependOnVariables,
                                 new List<IExpressionVariable>(),
                                 false);

                XPath2Value result = xpath2ExpressionEvaluator.EvaluateExpression(qnameExpression, varVals,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                // The result is read as a qualified name here and for the link and arc names; the
                // link role and arc role results are read as strings.
                qname = result.GetXmlQName();
            }

            if (linkrole == null && !string.IsNullOrEmpty(linkroleExpression))
            {
                ISet<XmlQualifiedName> dependOnVariables = xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(linkroleExpression);
                var varVals = this.VariableSet.GetVariableVals4Expression(
                                 xpath2ExpressionEvaluator, Taxonomy,
                                 xpath2ExpressionEvaluator.InstanceDocument,
                                 dependOnVariables,
                                 new List<IExpressionVariable>(),
                                 false);

                XPath2Value result = xpath2ExpressionEvaluator.EvaluateExpression(linkroleExpression, varVals,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                linkrole = result.GetString();
            }

            if (linkname == null && !string.IsNullOrEmpty(linknameExpression))
            {
                ISet<XmlQualifiedName> dependOnVariables = xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(linknameExpression);
                var varVals = this.VariableSet.GetVariableVals4Expression(
                                 xpath2ExpressionEvaluator, Taxonomy,
                                 xpath2ExpressionEvaluator.InstanceDocument,
                                 dependOnVariables,
                                 new List<IExpressionVariable>(),
                                 false);

                XPath2Value result = xpath2ExpressionEvaluator.EvaluateExpression(linknameExpression, varVals,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                linkname = result.GetXmlQName();
            }

            if (arcrole == null && !string.IsNullOrEmpty(arcroleExpression))
            {
                ISet<XmlQualifiedName> dependOnVariables = xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(arcroleExpression);
                var varVals = this.VariableSet.GetVariableVals4Expression(
                                 xpath2ExpressionEvaluator, Taxonomy,
                                 xpath2ExpressionEvaluator.InstanceDocument,
                                 dependOnVariables,
                                 new List<IExpressionVariable>(),
                                 false);

                XPath2Value result = xpath2ExpressionEvaluator.EvaluateExpression(arcroleExpression, varVals,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                arcrole = result.GetString();
            }

            if (arcname == null && !string.IsNullOrEmpty(arcnameExpression))
            {
                ISet<XmlQualifiedName> dependOnVariables = xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(arcnameExpression);
                var varVals = this.VariableSet.GetVariableVals4Expression(
                                 xpath2ExpressionEvaluator, Taxonomy,
                                 xpath2ExpressionEvaluator.InstanceDocument,
                                 dependOnVariables,
                                 new List<IExpressionVariable>(),
                                 false);

                XPath2Value result = xpath2ExpressionEvaluator.EvaluateExpression(arcnameExpression, varVals,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                arcname = result.GetXmlQName();
            }

            // Runs last because the graph walk reads Qname, Linkrole and the arcrole field, which
            // the steps above may have just filled.
            GetConcepts();
        }
        /// <summary>
        /// Отбор фактов, концепции которых входят (или не входят) в найденный список концепций
        /// </summary>
        /// <param name="xpath2ExpressionEvaluator"></param>
        /// <param name="itemList"></param>
        /// <returns></returns>
        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            IList<IFactItem> itemList)
        {
            // Initialisation needs an evaluator, so it waits for the first call rather than
            // running in the constructor. The flag is set only after init returns, so if init
            // throws, the flag stays false and the next call runs init again, adding to any
            // concepts already collected.
            if (!wasInitialized)
            {
                init(xpath2ExpressionEvaluator);
                wasInitialized = true;
            }
            if (!IsComplement)
            {
                // Items that are not Fact are dropped in both branches, so the complement keeps
                // only facts whose concept name is outside the set, not every item outside it.
                return itemList.Where(p => p is Fact && ConceptQnames.Contains(((Fact)p).Qname)).ToList();
            }
            else
            {
                return itemList.Where(p => p is Fact && !ConceptQnames.Contains(((Fact)p).Qname)).ToList();
            }
        }

        /// <summary>
        /// The getters below return the stored settings. After the first EvaluateFilter call, the
        /// literal getters also hold values resolved from their expressions.
        /// </summary>
        public XmlQualifiedName Qname
        {
            get
            {
                return qname;
            }
        }

        public string QnameExpression
        {
            get
            {
                return qnameExpression;
            }
        }

        public string Variable
        {
            get
            {
                return variable;
            }
        }

        public string Linkrole
        {
            get
            {
                return linkrole;
            }
        }

        public string LinkroleExpression
        {
            get
            {
                return linkroleExpression;
            }
        }

        public XmlQualifiedName Linkname
        {
            get
            {
                return linkname;
            }
        }

        public string LinknameExpression
        {
            get
            {
                return linknameExpression;
            }
        }

        public string Arcrole
        {
            get
            {
                return arcrole;
            }
        }

        public string ArcroleExpression
        {
            get
            {
                return arcroleExpression;
            }
        }

        public XmlQualifiedName Arcname
        {
            get
            {
                return arcname;
            }
        }

        public string ArcnameExpression
        {
            get
            {
                return arcnameExpression;
            }
        }

        public ConceptRelationAxisEnum Axis
        {
            get
            {
                return axis;
            }
        }

        public int Generations
        {
            get
            {
                return generations;
            }
        }

        public string Test
        {
            get
            {
                return test;
            }
        }

        /// <summary>
        /// Список концепций в узлах найденного по фильтру отрезка графа xbrl-линк 
        /// </summary>
        public ISet<XmlQualifiedName> ConceptQnames
        {
            get
            {
                return conceptQnames;
            }
        }

        /// <summary>
        /// Walks the relationship network of every link with the resolved link role and adds the
        /// concept names on the configured axis to conceptQnames. A start concept with several
        /// locators in one link is processed once per locator, and the set removes the duplicates.
        /// </summary>
        private void GetConcepts()
        {
            // Найдем все линки по роли
            IList<XbrlTaxonomyNet.Link> links = Taxonomy.GetTaxonomyLinkByRole(Linkrole);
            // The start concept is looked up by Qname on every pass, and a null result skips the
            // link.
            foreach (var link in links)
            {
                // Найдем концепцию по qname
                XbrlTaxonomyNet.IConcept concept = Qname != null ? Taxonomy.GetConceptByQname(Qname) : null;
                if (concept == null)
                {
                    continue;
                }
                // Найдем все локаторы ссссылающиеся на данную концепцию
                IList<Locator> locators = Taxonomy.GetLocatorByHref(link, concept.href);
                foreach (var loc in locators)
                {
                    // For these axes the start concept is included itself, except for the descendant
                    // axis, and generations counts levels below it. For example, 0 gives all levels,
                    // and 2 gives the children and grandchildren.
                    if (Axis == ConceptRelationAxisEnum.descendant || Axis == ConceptRelationAxisEnum.descendantorself)
                    {
                        // Only descendant-or-self adds the start concept. Because it is already in
                        // the set before the walk, an unlimited walk that cycles back to it stops
                        // there.
                        if (Axis != ConceptRelationAxisEnum.descendant)
                        {
                            conceptQnames.Add(concept.Qname);
                        }
                        // Добирем дочерние узлы в соответствии флагом и себя добавляем если соответсвует условию
                        if (generations > 0)
                        {
                            // Example: generations 2 passes 1, so AddChildNodes adds the children,
                            // recurses with 0 to add the grandchildren, and then stops.
                            AddChildNodes(link, concept.Qname, generations - 1);
                        }
                        else
                        {
                            // A negative value means no depth limit.
                            AddChildNodes(link, concept.Qname, -1);
                        }
                    }
                    // The other -or-self axes add the start concept to what their own axis adds.
                    if (Axis == ConceptRelationAxisEnum.childorself || Axis == ConceptRelationAxisEnum.parentorself ||
                        Axis == ConceptRelationAxisEnum.ancestororself || Axis == ConceptRelationAxisEnum.siblingorself)
                    {
                        conceptQnames.Add(concept.Qname);
                    }
                    // For the child axis the start concept is not included. Only direct children
                    // are added, whatever generations is.
                    if (Axis == ConceptRelationAxisEnum.child || Axis == ConceptRelationAxisEnum.childorself)
                    {
                        // Добавим дочерние концепции
                        AddChildNodes(link, concept.Qname, 0);
                    }
                    // Parent adds the direct parents only; ancestor goes up generations levels as
                    // descendant goes down.
                    if (Axis == ConceptRelationAxisEnum.parent || Axis == ConceptRelationAxisEnum.parentorself)
                    {
                        // Depth 0 means a single level: the direct parents, with no recursion.
                        AddParentNodes(link, concept.Qname, 0);
                    }
                    if (Axis == ConceptRelationAxisEnum.ancestor || Axis == ConceptRelationAxisEnum.ancestororself)
                    {
                        // The same depth rule as the descendant axis. Generations 3 passes 2 and
                        // reaches parents, grandparents and great-grandparents; generations 0
                        // passes -1 for no limit.
                        AddParentNodes(link, concept.Qname, generations > 0 ? generations - 1 : -1);
                    }
                    // Siblings are the other targets of the arcs that leave a parent of the start
                    // concept. Sibling-or-descendant also adds the descendants of each sibling,
                    // generations counting the siblings as the first level: 1 gives the siblings only,
                    // 0 all levels below them.
                    if (Axis == ConceptRelationAxisEnum.sibling || Axis == ConceptRelationAxisEnum.siblingorself ||
                        Axis == ConceptRelationAxisEnum.siblingordescendant)
                    {
                        // Arcs ending at this locator give the parents' labels through their from
                        // values. Only arcs with the filter's arcrole count, at this step and the
                        // next.
                        foreach (Arc parentArc in Taxonomy.GetArcByToLabel(link, loc.label).Where(p => this.arcrole.Equals(p.arcrole)))
                        {
                            // Every arc leaving that parent label leads to a sibling candidate,
                            // including the arc back to the start concept's own locator.
                            foreach (Arc siblingArc in Taxonomy.GetArcByStartLabel(link, parentArc.from).Where(p => this.arcrole.Equals(p.arcrole)))
                            {
                                // Only Concept elements count. The start concept is removed by
                                // name so it is not its own sibling; the or-self axis has already
                                // added it above.
                                foreach (Concept sibling in Taxonomy.GetElementByLabel(link, siblingArc.to).OfType<Concept>()
                                    .Where(p => !p.Qname.Equals(concept.Qname)))
                                {
                                    conceptQnames.Add(sibling.Qname);
                                    // Example: generations 3 passes 1 for each sibling, which adds
                                    // its children and grandchildren, three levels counting the
                                    // siblings. Generations 1 skips this step, and 0 passes -1.
                                    if (Axis == ConceptRelationAxisEnum.siblingordescendant && generations != 1)
                                    {
                                        AddChildNodes(link, sibling.Qname, generations > 1 ? generations - 2 : -1);
                                    }
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Adds every Concept that is an arc target of a locator for startConceptId within the
        /// given link, then recurses while generations is above 0. Each call adds one level, so a
        /// call with generations g reaches g + 1 levels. A negative generations means no depth
        /// limit; then the recursion stops at concepts already in the set, even if the network has cycles.
        /// </summary>
        private void AddChildNodes(XbrlTaxonomyNet.Link link, XmlQualifiedName startConceptId, int generations)
        {
            // Найдем концепцию по qname
            XbrlTaxonomyNet.IConcept concept = Taxonomy.GetConceptByQname(startConceptId);
            // Найдем все локаторы ссссылающиеся на данную концепцию
            IList<Locator> locators = Taxonomy.GetLocatorByHref(link, concept.href);
            // A concept can have several locators in one link, and the arcs from each of them are
            // followed.
            foreach (var loc in locators)
            {
                // Для текущего элемента ищем на локатор находим все дуги начало которых равно метке локатора
                IList<Arc> arcs = Taxonomy.GetArcByStartLabel(link, loc.label);
                // A null result from the arc lookup is skipped instead of being enumerated.
                if (arcs != null)
                {
                    // Only arcs whose arcrole equals the filter's resolved arcrole are followed.
                    var filteredArcs = arcs.Where(p=> this.arcrole.Equals(p.arcrole)).ToList();                   
                    {
                        foreach (Arc arc in filteredArcs)
                        {
                            // Получим все элементы по ref
                            IList<IElement> elements = Taxonomy.GetElementByLabel(link, arc.to);
                            // An arc's to label can resolve to several elements. Only Concept
                            // elements are added and walked further.
                            foreach (IElement elem in elements)
                            {
                                if (elem is Concept)
                                {
                                    // Add returns false for a name that is already collected,
                                    // whether this walk or an earlier step added it.
                                    bool added = conceptQnames.Add(((Concept)elem).Qname);
                                    // Если запросили несколько уровней глубины нужно рекурсивно пройти по узлам
                                    if (generations > 0 || (generations < 0 && added))
                                    {
                                        // A positive depth counts down and stops after the call
                                        // that receives 0. A negative depth never reaches 0, so
                                        // the walk continues only from newly added concepts, which
                                        // ends it at cycles and at concepts already collected.
                                        AddChildNodes(link, ((Concept)elem).Qname, generations - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every Concept that is an arc source for a locator of startConceptId within the given
        /// link, with the filter's arcrole, and goes up the way AddChildNodes goes down: each call
        /// adds one level, and a negative generations means no depth limit.
        /// </summary>
        private void AddParentNodes(XbrlTaxonomyNet.Link link, XmlQualifiedName startConceptId, int generations)
        {
            XbrlTaxonomyNet.IConcept concept = Taxonomy.GetConceptByQname(startConceptId);
            // Finds the locators of the concept in this link and then the arcs ending at each
            // locator's label, the reverse of the child walk.
            foreach (var loc in Taxonomy.GetLocatorByHref(link, concept.href))
            {
                foreach (Arc arc in Taxonomy.GetArcByToLabel(link, loc.label).Where(p => this.arcrole.Equals(p.arcrole)))
                {
                    // The from label can also resolve to elements that are not concepts, and
                    // OfType drops them.
                    foreach (Concept parent in Taxonomy.GetElementByLabel(link, arc.from).OfType<Concept>())
                    {
                        bool added = conceptQnames.Add(parent.Qname);
                        // With a positive depth, a parent reached twice is walked again, which
                        // only repeats additions to the set. With an unlimited depth, the walk
                        // stops at a parent that was already collected.
                        if (generations > 0 || (generations < 0 && added))
                        {
                            AddParentNodes(link, parent.Qname, generations - 1);
                        }
                    }
                }
            }
        }
    }
}
