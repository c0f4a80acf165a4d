/*
 * Evaluates XPath 2 expressions and taxonomy parameters against an instance document, and lists
 * the choices a form can offer for open aspects and tables. Taxonomy must be set before any other
 * member is used, since each of them reads from it. The expression and context factories and the
 * parameter variable list are built lazily on first use and kept, so EvaluateExpression and the
 * parameter values it uses stay tied to InstanceDocument until RefreshParameters discards them.
 * GetOpenAspects answers periods with fixed candidates, typed dimensions with one generated value
 * and explicit dimensions by walking definition links; ListTables builds a sorted, cached list of
 * table roles and captions.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XPath2ExpressionNet;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet
{
    public class InformationProvider : IInformationProvider
    {
        /// <summary>
        /// Cached parameter variables; null means they are rebuilt on the next read of Parameters.
        /// </summary>
        protected List<IExpressionVariable> _parameters;
        private Processor _processor;
        protected IExpressionFactory _expressionFactory;
        protected IExpressionContextFactory _expressionContextFactory;
        /// <summary>
        /// Cached result of ListTables; once filled it is returned unchanged on every later read.
        /// </summary>
        protected List<Tuple<string, string>> _listTables = null;

        /// <summary>
        /// Таксономия
        /// </summary>
        public ITaxonomyXBRL Taxonomy { get; set; }

        /// <summary>
        /// Parameter stores its set values under this item, so an override that returns a different
        /// document gives the parameters a separate set of values.
        /// </summary>
        public virtual XdmItem InstanceDocument { get { return Taxonomy.GetEmptyInstanceDocument(Processor); } }

        /// <summary>
        /// Обновить значения параметров
        /// </summary>
        public void RefreshParameters()
        {
            // Each parameter's value for this provider's current document is dropped before the
            // cached list is cleared, so the next read of Parameters evaluates every select
            // expression again.
            foreach (Parameter param in Taxonomy.Parameters)
            {
                param.ClearValue(this);
            }

            _parameters = null;
        }

        /// <summary>
        /// Параметры таксономии
        /// </summary>
        public virtual List<IExpressionVariable> Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    // Each parameter becomes a variable named by its QName, holding the value
                    // GetValue returns for this provider. GetValue does not keep what it
                    // evaluates, so this list is where computed values are held until
                    // RefreshParameters.
                    _parameters = new List<IExpressionVariable>();
                    foreach (Parameter param in Taxonomy.Parameters)
                    {
                        _parameters.Add(new XPath2ExpressionVariable(param.Name
                                                                   , param.GetValue(this)
                                                                   , false)
                        );
                    }
                }
                return _parameters;
            }
        }


        public Processor Processor
        {
            get
            {
                // All providers share the single processor held by the XPath2Processor singleton.
                return XPath2Processor.Instance.Processor;
            }
        }

        public virtual IExpressionFactory ExpressionFactory
        {
            get
            {
                if (_expressionFactory == null)
                {
                    // The taxonomy's namespace manager is assigned once, when the factory is
                    // created, so assigning a different Taxonomy later does not change the
                    // prefixes this factory resolves.
                    _expressionFactory = new XPath2ExpressionFactory(null);
                    _expressionFactory.Namespaces = Taxonomy.NamespaceManager;
                }
                return _expressionFactory;
            }
        }

        public virtual IExpressionContextFactory ExpressionContextFactory
        {
            get
            {
                if (_expressionContextFactory == null)
                {
                    _expressionContextFactory = new XPath2ExpressionContextFactory(null);
                }
                return _expressionContextFactory;
            }
        }

        /// <summary>
        /// Вычислить выражение
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public virtual string EvaluateExpression(string expression)
        {
            // The expression is compiled with an empty second argument, where Parameter passes its
            // file path. It is then evaluated against the instance document with all taxonomy
            // parameters in scope, and the result is read as a string.
            var compiledExpression = ExpressionFactory.GetExpression(expression, "");
            return compiledExpression.EvaluateExpression<string>(ExpressionContextFactory.GetExpressionContext(InstanceDocument), Parameters);
        }

        /// <summary>
        /// Получить возможные значения открытого аспекта
        /// </summary>
        /// <param name="aspectName"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public virtual List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // Разбор имени аспекта в QName
            XmlQualifiedName GetQname(string aspectNameString)
            {
                // The local name is the text after the last colon and the namespace is everything
                // before it, so "a:b:Dim" gives local name "Dim" and namespace "a:b"; a name
                // without a colon gets an empty namespace.
                XmlQualifiedName qname = null;
                if (aspectNameString.Contains(":"))
                {
                    var parts = aspectNameString.Split(':');
                    var localName = parts[parts.Length - 1];
                    var namespaceUri = aspectNameString.Substring(0, aspectNameString.Length - localName.Length - 1);
                    qname = new XmlQualifiedName(localName, namespaceUri);
                }
                else
                {
                    qname = new XmlQualifiedName(aspectNameString);
                }
                return qname;
            }

            // These standard aspects have no candidate list here and raise an exception instead of
            // returning an empty result.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
            {
                throw new NotImplementedException("Не поддерживается " + aspectName);
            }

            // Период
            if (aspectName == "period")
            {
                // Period candidates do not depend on the taxonomy: one duration and one instant
                // are built from the fixed date literals, each with a new GUID as node id and no
                // parent id.
                var periods = new List<TupleOpenAspectNode>();
                var durationPeriod = new Aspect.AspectPeriod(this, new Aspect.AspectPeriodDuration(this, "xs:date('2018-01-01')", "xs:date('2018-12-31')"));
                periods.Add(new TupleOpenAspectNode(durationPeriod, Guid.NewGuid().ToString(), null, false));
                var instantPeriod = new Aspect.AspectPeriod(this, new Aspect.AspectPeriodInstant(this, "xs:date('2017-12-31')"));
                periods.Add(new TupleOpenAspectNode(instantPeriod, Guid.NewGuid().ToString(), null, false));
                return periods;
            }

            // Any aspect name other than those handled above is treated as the QName of a
            // dimension concept.
            var dimensionQname = GetQname(aspectName);
            var dimension = Taxonomy.GetConceptByQname(dimensionQname);

            // Типизированное измерение
            if (dimension.TypedDomainRef != null && !dimension.TypedDomainRef.Equals(string.Empty))
            {
                // A dimension with a non-empty typed domain reference is typed; it yields one
                // candidate, and the explicit search below is skipped.
                var typedNodes = new List<TupleOpenAspectNode>();
                var document = new XmlDocument();
                var domainElements = Taxonomy.GetElementByHref(dimension.TypedDomainRef);
                XmlQualifiedName domainQname = null;

                // The first element at the domain reference that is a Concept supplies the element
                // name for the typed value; other elements found there are ignored.
                foreach (var domainElement in domainElements)
                {
                    var domainConcept = domainElement as Concept;
                    if (domainConcept != null)
                    {
                        domainQname = domainConcept.Qname;
                        break;
                    }
                }

                if (domainQname == null)
                {
                    throw new Exception("Не найдено имя элемента для домена " + dimension.TypedDomainRef);
                }

                // The typed value is an element in the domain's namespace holding the fixed text
                // shown, wrapped in a single typed dimension aspect.
                var typedValue = document.CreateElement(domainQname.Name, domainQname.Namespace);
                typedValue.AppendChild(document.CreateTextNode("test"));
                var typedAspect = new Aspect.AspectTypedDimension(this, dimensionQname, false, typedValue, null);
                typedNodes.Add(new TupleOpenAspectNode(typedAspect, Guid.NewGuid().ToString(), null, false));
                return typedNodes;
            }

            // Явное измерение - поиск членов домена в ссылках определений
            var explicitNodes = new List<TupleOpenAspectNode>();
            bool isFound = false;

            // The search runs over the definition links of every role until it has handled the
            // first locator that points at the dimension and has a dimension-domain arc to a
            // locator; the break checks below then end all three outer loops.
            foreach (var linksByRole in Taxonomy.LinksByRole)
            {
                foreach (var link in Taxonomy.GetTaxonomyLinkByRole(linksByRole.Key)
                                             .Where(p => p.link is XML.www_xbrl_org_2003_linkbase.definitionLink))
                {
                    // Locators are matched against the dimension concept's href within this link
                    // only.
                    var locators = Taxonomy.GetLocatorByHref(link, dimension.href);
                    if (locators.Any())
                    {
                        foreach (var locator in locators)
                        {
                            var domainArcs = Taxonomy.GetArcByStartLabel(link, locator.label);
                            if (domainArcs != null && domainArcs.Any())
                            {
                                // Arcroles are compared as exact strings, so only dimension-domain
                                // arcs lead to a domain here.
                                foreach (var domainArc in domainArcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain"))
                                {
                                    foreach (var domainElement in Taxonomy.GetElementByLabelInsideLink(link, domainArc.to))
                                    {
                                        // Only locator targets are followed; a resource at the end
                                        // of the arc is skipped and does not count as found.
                                        var domainLocator = domainElement as Locator;
                                        if (domainLocator == null)
                                            continue;

                                        var memberArcs = Taxonomy.GetArcByStartLabel(link, domainLocator.label);
                                        if (memberArcs != null && memberArcs.Any())
                                        {
                                            // Only direct domain-member arcs from the domain are
                                            // read, so members nested under other members are not
                                            // listed; each target that is a Concept becomes one
                                            // explicit dimension candidate.
                                            foreach (var memberArc in memberArcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member"))
                                            {
                                                foreach (var memberElement in Taxonomy.GetElementByLabel(link, memberArc.to))
                                                {
                                                    var memberConcept = memberElement as Concept;
                                                    if (memberConcept != null)
                                                    {
                                                        var memberAspect = new Aspect.AspectExplicitDimension(this, dimensionQname, false, memberConcept.Qname, null);
                                                        explicitNodes.Add(new TupleOpenAspectNode(memberAspect, Guid.NewGuid().ToString(), null, false));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A domain with no outgoing arcs at all is itself the
                                            // only value, taken from the concept its href points
                                            // to. A domain whose arcs include no domain-member arc
                                            // adds nothing.
                                            foreach (var hrefElement in Taxonomy.GetElementByHref(domainLocator.href))
                                            {
                                                var domainConcept = hrefElement as Concept;
                                                if (domainConcept != null)
                                                {
                                                    var domainAspect = new Aspect.AspectExplicitDimension(this, dimensionQname, false, domainConcept.Qname, null);
                                                    explicitNodes.Add(new TupleOpenAspectNode(domainAspect, Guid.NewGuid().ToString(), null, false));
                                                }
                                            }
                                        }

                                        // isFound is set even when no candidate was added, so the
                                        // search still stops after this locator and can return an
                                        // empty list.
                                        isFound = true;
                                    }
                                }
                            }

                            if (isFound)
                                break;
                        }
                    }

                    if (isFound)
                        break;
                }

                if (isFound)
                    break;
            }

            // The list is empty when the dimension is not reached through any definition link.
            return explicitNodes;
        }

        /// <summary>
        /// Выбор отображаемых на форме таблиц
        /// </summary>
        public virtual IList<Tuple<string, string>> ListTables
        {
           get
            {
                // The list is computed once per provider; later changes to the taxonomy do not
                // show up in it.
                if (_listTables != null)
                    return _listTables;

                List<Tuple<string, string>> lstTps = new List<Tuple<string, string>>();

                // Each tuple pairs a table with its element and its link, and the link's role
                // becomes the first item of the result entry.
                var tableElements = Taxonomy.FindElementsOfType<tabletype>(Taxonomy.Links).ToArray();
                foreach (var tableElementTuple in tableElements)
                {
    
                    IHrefElement elementIH = tableElementTuple.Item2.Item1 as IHrefElement;
                    // Tables whose element has no href are left out of the list.
                    if (null == elementIH) continue;

                    // The caption is the first Russian label that has the standard label role for
                    // the element's href.
                    var elementLabelRu = Taxonomy.GetElementLabelByHref(elementIH.href,"ru",
                                                                    "http://www.xbrl.org/2008/role/label")
                                                 .FirstOrDefault();
                    string href_tablerole = tableElementTuple.Item2.Item2.role;
                  

                    // Without such a label, the definition of the schema role type registered for
                    // the link role is used, if there is one.
                    if (null == elementLabelRu) //простановка описания по опв_тейбл_роллс
                    {
                        SchemaRoleType srt;
                        if (Taxonomy.SchemaRoleTypes.TryGetValue(href_tablerole, out srt)) 
                            elementLabelRu = srt.definition;
                    }

                    // Each entry is (role, caption). With neither a label nor a definition, the
                    // caption falls back to the role, "#" and the table id, so role R and id T
                    // give "R#T".
                    lstTps.Add(Tuple.Create(href_tablerole, elementLabelRu ?? href_tablerole + "#" + tableElementTuple.Item1.id)); //это будет по идее ссылка на LD-тейбл и его описание. при отсутствии - конкатенация href_table#id-LD-Table 
                }

                // Entries are sorted by caption using the default string comparison.
                _listTables = lstTps.OrderBy(p => p.Item2).ToList();
                return _listTables;
            }
        }


    }
}
