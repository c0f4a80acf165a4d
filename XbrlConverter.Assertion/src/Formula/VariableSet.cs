/*
 * Holds one variable set (an assertion or formula) together with its parameters, fact variables,
 * general variables, group filters and the arcs that name each variable, and prepares those
 * variables for XPath evaluation against the instance document. Resource lookups follow locators
 * into the same or another linkbase document of the DTS. A dependency graph is built over the arc
 * names, with AddVertices before AddEdges, and is later read to find what each variable refers to.
 * For evaluation, DeclareParameters and BindParameters prepare a Saxon compiler and selector.
 * GetListExpresssionVarsFromCartesianProduct and GetVariableVals4Expression turn one combination
 * of facts, plus parameters and general variables, into expression variables. Sequence-bound fact
 * variables are swapped for flattened XDM values, and a map back to their source facts is kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Saxon.Api;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Formula.Filters;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula
{
    public class VariableSet : FormulaResource
    {
        /// <summary>
        /// Logger for the declaring type; BindParameters writes a debug trace through it for every
        /// parameter it binds.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Prefix-to-URI map. A prefixed name is looked up here by its prefix, and the indexer
        /// throws KeyNotFoundException if the prefix has no entry. GetVariableVals4Expression also
        /// hands this same map to the shared expression factory.
        /// </summary>
        internal Dictionary<string, string> namespaces = new Dictionary<string, string>();

        protected readonly Dictionary<string, XdmValue> gVCurrentEvaluationList = new Dictionary<string, XdmValue>();

        internal string nsvariable = "http://xbrl.org/2008/formula/conformance/variable";
        private XNamespace xbrldi = "http://xbrl.org/2006/xbrldi";

        protected int assertionsSatisfied;
        protected int assertionsNotSatisfied;

        protected string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        private string aspectModel;
        public string AspectModel
        {
            get
            {
                return aspectModel;
            }
            set
            {
                aspectModel = value;
                // Both flags are derived only here. "dimensional" sets the first,
                // "non-dimensional" sets the second, and any other value, null included, leaves
                // both false.
                IsAspectModelDimensional = (aspectModel == "dimensional");
                IsAspectModelNonDimensional = (aspectModel == "non-dimensional");
            }
        }

        public bool IsAspectModelDimensional { get; protected set; }
        public bool IsAspectModelNonDimensional { get; protected set; }

        private bool implicitFiltering;
        public bool ImplicitFiltering
        {
            get
            {
                return implicitFiltering;
            }
            set
            {
                implicitFiltering = value;
            }
        }

        private Precondition precondition;
        public Precondition Precondition
        {
            get
            {
                return precondition;
            }
            set
            {
                precondition = value;
            }
        }
        public string Name { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        /// <summary>
        /// The resource an arc points to, when this instance stands for an arc. Code here tests it
        /// with "is Parameter", "is FactVariable" and "is GeneralVariable" to pick how the named
        /// variable is handled.
        /// </summary>
        public FormulaResource Variable { get; set; }

        public List<Parameter> Parameters { get; set; }
        public List<FactVariable> FactVariables { get; set; }
        public List<GeneralVariable> GeneralVariables { get; set; }
        /// <summary>
        /// Each entry is a VariableSet built from an arc. Its Name is the variable's name as used
        /// in expressions, its To is the target label, and its Variable is the resolved resource.
        /// </summary>
        public List<VariableSet> VariableSetArcs { get; set; }
        public List<Filter> GroupFilters { get; set; }
        public Resource LabelAssertion { get; set; }

        public ExtendedLink ParentLink { get { return parentLink; } }
        internal ExtendedLink parentLink;

        internal List<List<FactItem>> sequencesConceptRelationFilter = new List<List<FactItem>>();

        /// <summary>
        /// Name to facts bound one by one; GetVariables4VariableDependentFilterExpression flattens
        /// every list into one XDM value per name.
        /// </summary>
        internal Dictionary<string, List<FactItem>> variableItems;
        internal Dictionary<int, string> variableItemsEvaluationOrders;
        /// <summary>
        /// Position-aligned with every FactItem[] combination, so slot i of such an array belongs
        /// to the variable named at index i here.
        /// </summary>
        internal List<string> variableNamesAsItem;
        /// <summary>
        /// Searched by Name in GetVariableVals4Expression to reach the filters of a sequence
        /// variable; it must be assigned before a referenced sequence variable is evaluated.
        /// </summary>
        internal FactVariableCombinationData[] solitaryFactVariable;
        internal List<List<FactItem>> variableAsItem;
        internal Dictionary<string, Dictionary<string, bool>> PairsFactsSuitableDict;
        /// <summary>
        /// Name to candidate sequences. A sequence is recognised by its first fact, which is what a
        /// combination array carries in that variable's slot.
        /// </summary>
        internal Dictionary<string, List<List<FactItem>>> variableSequences;
        internal Dictionary<int, string> variableSequencesEvaluationOrders;
        /// <summary>
        /// Filled by fillVariableAsSequenceEntries with the one sequence chosen per sequence
        /// variable for the current combination.
        /// </summary>
        internal Dictionary<string, List<FactItem>> variableAsSequenceEntries;
        /// <summary>
        /// Maps the FactItem that wraps a flattened sequence value back to the facts it was built
        /// from.
        /// </summary>
        internal Dictionary<FactItem, List<FactItem>> factXdmArrayToOriginalSequenceFacts;

        public Formula.ImplicitFilter.AspectMatcher AspectMatcher { get; private set; }

        /// <summary>
        /// Static, so every constructor call replaces the DTS seen by all instances, including the
        /// parameter lookups and the instance document root used in evaluation.
        /// </summary>
        internal static Taxonomy.DTS dts;
        internal XPathCompiler compiler;
        /// <summary>
        /// Read by GetVertexThisVariable and GetDependecyVariables, so it has to be assigned before
        /// either is called.
        /// </summary>
        internal Graph dependencyGraph;

        public TimeoutMonitor Monitor = new TimeoutMonitor();

        /// <summary>
        /// A dictionary containing a map of variables combinated dictionary of helpers
        /// used to check whether facts meet the defined aspects of combination of variables
        /// </summary>
        protected IDictionary<Variable, IDictionary<Variable, ImplicitFilter.FactAspectsChecker>> variableFactsCheckers =
            new Dictionary<Variable, IDictionary<Variable, ImplicitFilter.FactAspectsChecker>>();

        /// <summary>
        /// Builds an arc entry. The name comes from the arc element's "name" attribute and is null
        /// when that attribute is absent. The evaluation dictionaries are left null, and namespaces
        /// stays the empty map from its initializer.
        /// </summary>
        public VariableSet(Arc arc, Taxonomy.DTS _dts) : base(arc)
        {
            dts = _dts;
            compiler = dts.DtsProcessor.NewXPathCompiler();
            Parameters = new List<Parameter>();
            FactVariables = new List<FactVariable>();
            GeneralVariables = new List<GeneralVariable>();
            VariableSetArcs = new List<VariableSet>();
            GroupFilters = new List<Filter>();
            AspectMatcher = new Formula.ImplicitFilter.AspectMatcher(dts);
            // The parent extended link's role, kept as text.
            _genLink = arc.ExtendedLinkParent.ExtendedLinkRole.ToString();
            From = arc.FromId;
            To = arc.ToId;
            var xAttr = arc.ArcElement.Attribute("name");
            Name = xAttr?.Value;
            parentLink = arc.ExtendedLinkParent;
        }

        /// <summary>
        /// Builds an assertion or formula from its resource. The namespaces argument is stored by
        /// reference, so this set and the caller share one map. The evaluation dictionaries start
        /// empty here.
        /// </summary>
        internal VariableSet(Resource resource, Dictionary<string, string> namespaces, Taxonomy.DTS _dts) : base(resource)
        {
            dts = _dts;
            compiler = dts.DtsProcessor.NewXPathCompiler();
            this.namespaces = namespaces;
            this.parentLink = resource.ExtendedLinkParent;
            Parameters = new List<Parameter>();
            FactVariables = new List<FactVariable>();
            GeneralVariables = new List<GeneralVariable>();
            VariableSetArcs = new List<VariableSet>();
            GroupFilters = new List<Filter>();

            AspectMatcher = new Formula.ImplicitFilter.AspectMatcher(dts);

            variableSequences = new Dictionary<string, List<List<FactItem>>>();
            variableSequencesEvaluationOrders = new Dictionary<int, string>();
            variableAsSequenceEntries = new Dictionary<string, List<FactItem>>();
            variableItems = new Dictionary<string, List<FactItem>>();
            variableItemsEvaluationOrders = new Dictionary<int, string>();
            variableNamesAsItem = new List<string>();
            variableAsItem = new List<List<FactItem>>();
            factXdmArrayToOriginalSequenceFacts = new Dictionary<FactItem, List<FactItem>>();
        }

        /// <summary>
        /// With locators, each locator resolves to a document, and then every resource carrying the
        /// locator's resource id is collected from every extended link in that document. Without
        /// locators, the arc's ToId is looked up in its own parent link, and an unknown id gives an
        /// empty list.
        /// </summary>
        protected static List<Resource> GetResources(Arc arc, string genLink = null)
        {
            string toId = arc.ToId;
            var resources = new List<Resource>();
            if (arc.ToLocators != null)
            {
                foreach (var locator in arc.ToLocators)
                {
                    // if locator href points to another document
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    LinkbaseDocument doc;

                    if (string.IsNullOrWhiteSpace(documentName))
                        doc = arc.ExtendedLinkParent.ParentDocument;
                    else
                        doc = arc.ExtendedLinkParent.ParentDocument.Dts.LinkbaseDocuments
                            .FirstOrDefault(doc => doc.FileName.Equals(documentName));

                    string resourceId = locator.HrefResourceId;

                    foreach (var extLink in doc.ExtendedLinks)
                    {
                        if (extLink.DictResourceId.TryGetValue(resourceId, out List<Resource> locResources))
                        {
                            resources.AddRange(locResources);
                        }
                    }
                }
            }
            else
            {
                if (arc.ExtendedLinkParent.DictResource.TryGetValue(toId, out List<Resource> existResources))
                {
                    resources.AddRange(existResources);
                }
            }
            return resources;
        }

        /// <summary>
        /// Same resolution as GetResources, but with an explicit locator list and parent link; a
        /// null list yields an empty result.
        /// </summary>
        protected List<Resource> GetResolvedResources(List<Locator> locators, ExtendedLink parent)
        {
            var resources = new List<Resource>();

            if (locators != null)
            {
                foreach (var locator in locators)
                {
                    // if locator href points to another document
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    LinkbaseDocument doc;

                    if (string.IsNullOrWhiteSpace(documentName))
                        doc = parent.ParentDocument;
                    else
                        doc = parent.ParentDocument.Dts.LinkbaseDocuments
                            .FirstOrDefault(doc => doc.FileName.Equals(documentName));

                    string resourceId = locator.HrefResourceId;

                    foreach (var extLink in doc.ExtendedLinks)
                    {
                        if (extLink.DictResourceId.TryGetValue(resourceId, out List<Resource> locResources))
                        {
                            resources.AddRange(locResources);
                        }
                    }
                }
            }
            return resources;
        }

        /// <summary>
        /// Like GetResolvedResources, but each resource is paired with the label of the locator
        /// that reached it, one tuple per resource, so callers can tell which locator produced
        /// what.
        /// </summary>
        protected List<Tuple<Resource, string>> GetResolvedResourcesWithLocLabels(List<Locator> locators, ExtendedLink parent)
        {
            var resources = new List<Tuple<Resource, string>>();

            if (locators != null)
            {
                foreach (var locator in locators)
                {
                    // if locator href points to another document
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    LinkbaseDocument doc;

                    if (string.IsNullOrWhiteSpace(documentName))
                        doc = parent.ParentDocument;
                    else
                        doc = parent.ParentDocument.Dts.LinkbaseDocuments
                            .FirstOrDefault(doc => doc.FileName.Equals(documentName));

                    string resourceId = locator.HrefResourceId;

                    foreach (var extLink in doc.ExtendedLinks)
                    {
                        if (extLink.DictResourceId.TryGetValue(resourceId, out List<Resource> locResources))
                        {
                            foreach (var resource in locResources)
                            {
                                resources.Add(new Tuple<Resource, string>(resource, locator.Label));
                            }
                        }
                    }
                }
            }
            return resources;
        }

        /// <summary>
        /// Filters run in list order, each receiving the previous filter's output, and the variable
        /// records the cover of each filter after it runs. With no filters the input list is
        /// returned as is.
        /// </summary>
        internal List<FactItem> FilteringFacts(VariableSet variableSet, FactVariable factVariable, List<FactItem> itemsToFilter)
        {
            foreach (var filter in factVariable.Filters)
            {
                itemsToFilter = filter.EvaluateFilter(variableSet, itemsToFilter, dts);
                factVariable.SetFilterCover(filter);
            }
            return itemsToFilter;
        }

        /// <summary>
        /// The "as" cast turns any fact that is not a FactItem into a null entry, so the result
        /// keeps the input's count and order.
        /// </summary>
        protected List<FactItem> GetItems(List<Fact> facts)
        {
            var factItems = new List<FactItem>();

            factItems.AddRange(facts.Select(f => f as FactItem));

            return factItems;
        }

        /// <summary>
        /// Declares every known prefix first, so that prefixed parameter names can resolve. Then it
        /// declares one XPath variable per arc whose target is a Parameter. This must run on the
        /// compiler before it compiles expressions that reference those parameters.
        /// </summary>
        internal void DeclareParameters(VariableSet variableSetType, XPathCompiler compiler)
        {
            foreach (var prefix in namespaces.Keys)
            {
                compiler.DeclareNamespace(prefix, namespaces[prefix]);
            }

            foreach (VariableSet variable in variableSetType.VariableSetArcs)
            {
                if (variable.Variable is Parameter)
                {
                    var prefix = variable.Name.GetPrefix();

                    if (prefix.Length > 0)
                    {
                        // Built from the URI of the name's prefix plus the full lexical name, for
                        // example "ex:rate" with namespaces["ex"].
                        compiler.DeclareVariable(new QName(namespaces[prefix], variable.Name));
                    }
                    else
                    {
                        compiler.DeclareVariable(new QName(variable.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Finds the arc with this name, then returns the first fact variable, or failing that the
        /// first general variable, whose label equals the arc target's label. Fact variables
        /// therefore win a label tie, and null means no match.
        /// </summary>
        internal Variable GetVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (VariableSet variableQname in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(variableQname.Name))
                {
                    foreach (FactVariable factVariable in assertionOrFormula.FactVariables)
                    {
                        if (factVariable.Label.Equals(variableQname.Variable?.Label))
                            return factVariable;
                    }
                    foreach (GeneralVariable genvariable in assertionOrFormula.GeneralVariables)
                    {
                        if (genvariable.Label.Equals(variableQname.Variable.Label))
                            return genvariable;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetVariable restricted to fact variables; null when the name or label has
        /// no match.
        /// </summary>
        internal FactVariable GetFactVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (VariableSet variableQname in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(variableQname.Name))
                {
                    foreach (FactVariable factVariable in assertionOrFormula.FactVariables)
                    {
                        if (factVariable.Label.Equals(variableQname.Variable.Label))
                            return factVariable;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Binds only this instance's parameters, matched by the arc's To against the parameter
        /// label. A value whose text parses as a double under the invariant culture is bound as
        /// xs:double: "5" binds 5.0, while "abc" binds the stored value unchanged.
        /// </summary>
        internal void BindParameters(XPathSelector selector, VariableSet variableSet)
        {
            if (0 < Parameters.Count)
            {
                double doubleValue;
                foreach (VariableSet variableArc in variableSet.VariableSetArcs)
                {
                    foreach (Parameter parameter in Parameters)
                    {
                        // Parameters are matched through the arc's To rather than its name, while
                        // the bound QName takes the arc's Name and resolves its prefix in the
                        // argument's namespaces.
                        if (variableArc.To.Equals(parameter.Label))
                        {
                            var prefix = variableArc.Name.GetPrefix();
                            if (prefix.Length > 0)
                            {
                                if (double.TryParse(parameter.Value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
                                {
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], variableArc.Name), new XdmAtomicValue(doubleValue));
                                }
                                else
                                {
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], variableArc.Name), parameter.Value);
                                }
                            }
                            else if (double.TryParse(parameter.Value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
                            {
                                selector.SetVariable(new QName(variableArc.Name), new XdmAtomicValue(doubleValue));
                            }
                            else
                            {
                                selector.SetVariable(new QName(variableArc.Name), parameter.Value);
                            }
                            log.Debug("Formula trace: Parameter " + variableArc.Name + " bound value " + parameter.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads each parameter by name from the taxonomy's configured values. A missing or empty
        /// value sets Value to null, which makes GetVariableVals4Expression evaluate the
        /// parameter's select expression instead.
        /// </summary>
        public void ResetParameters()
        {
            if (Parameters == null)
                return;

            foreach (Parameter p in Parameters)
            {
                var psValue = dts.TaxonomyInfo.ParameterValues?.FirstOrDefault(s => s.Name == p.Name);
                if (psValue != null && !string.IsNullOrEmpty(psValue.Value))
                {
                    // Stored as a string atomic value; BindParameters later rebinds numeric text
                    // as xs:double.
                    p.Value = new XdmAtomicValue(psValue.Value);
                }
                else
                {
                    p.Value = null;
                }
            }
        }

        /// <summary>
        /// Records, for each sequence variable in the combination, the sequence that begins with
        /// the fact in its slot. A fallback fact is recorded as a one-item list. Dictionary.Add
        /// throws if a name is already present, so variableAsSequenceEntries has to be empty before
        /// each call.
        /// </summary>
        internal bool fillVariableAsSequenceEntries(FactItem[] cartesianProductItem)
        {
            if (variableSequences.Count > 0
                &&
                variableNamesAsItem.Count > 0)
            {
                for (int index = 0; index < cartesianProductItem.Length; index++)
                {
                    var firstFactFromSeq = cartesianProductItem[index];

                    if (firstFactFromSeq != null)
                    {
                        var varSetName = variableNamesAsItem[index];

                        if (variableSequences.Keys.Contains(varSetName))
                        {
                            if (firstFactFromSeq.IsFallback)
                            {
                                variableAsSequenceEntries.Add(varSetName, new List<FactItem>() { firstFactFromSeq });
                            }
                            else
                            {
                                // The fact is compared with == against each sequence's first item.
                                // Example: sequences [[f1,f2],[f3]] and slot fact f3 choose [f3].
                                var factsList = variableSequences[varSetName].FirstOrDefault(seq => seq.Count > 0 && seq[0] == firstFactFromSeq);
                                if (factsList != null)
                                {
                                    variableAsSequenceEntries.Add(varSetName, factsList);
                                }
                            }
                        }
                    }
                }
            }

            // True only when every sequence variable got an entry and the array is non-empty.
            // Example: names [a,b], a sequence variable, array [f9,g1] where no sequence starts
            // with f9 gives 0 entries against 1 and returns false. With no sequence variables at
            // all, any non-empty array returns true.
            if (variableSequences.Count != variableAsSequenceEntries.Count)
                return false;

            if (cartesianProductItem.Length == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Ordinal match of arc targets against the variable's label; null when there are no arcs
        /// or none match.
        /// </summary>
        protected VariableSet GetVariableSetArc(VariableSet variableSetType, Variable variable)
        {
            if (variableSetType.VariableSetArcs == null)
                return null;

            return variableSetType.VariableSetArcs.FirstOrDefault(variableSet => string.Equals(variableSet.To, variable.Label, StringComparison.Ordinal));
        }

        /// <summary>
        /// AddEdges draws an edge from a variable to each variable it references, so the out-edges
        /// listed here are this variable's dependencies. An unknown name gives an empty list.
        /// </summary>
        public List<string> GetDependecyVariables(VariableSet variableSet, string thisVariableName)
        {
            var v = GetVertexThisVariable(variableSet, thisVariableName);
            List<string> deps = new();
            if (v != null)
            {
                foreach (var ov in v.outEdges)
                {
                    deps.Add(ov.destination.name);
                }
            }
            return deps;
        }

        /// <summary>
        /// Linear search by exact name over the graph's vertices; null when absent.
        /// </summary>
        public Vertex GetVertexThisVariable(VariableSet variableSet, string thisVariableName)
        {
            foreach (var v in variableSet.dependencyGraph.vertices())
            {
                if (v.name.Equals(thisVariableName))
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the document that holds the given link, returning the first resource with
        /// the label. A blank genLink accepts any role; otherwise the resource's link role text
        /// must equal genLink.
        /// </summary>
        protected Resource GetResource(string resourceLabel, ExtendedLink extendedLinkParent, string genLink)
        {
            foreach (var lnk in ((LinkbaseDocument)extendedLinkParent.ParentDocument).ExtendedLinks)
            {
                foreach (var resource in lnk.Resources)
                {
                    if (resource.Label.Equals(resourceLabel))
                    {
                        if (string.IsNullOrWhiteSpace(genLink) || resource.ExtendedLinkParent.ExtendedLinkRole.ToString().Equals(genLink))
                            return resource;
                    }
                }
            }
            return null;
        }

        protected Resource GetResource(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            return GetResource(resourceLabel, extendedLinkParent, null);
        }

        /// <summary>
        /// Collects every resource in the link's document whose label matches and whose local name
        /// is "message", across all extended links, possibly none.
        /// </summary>
        protected List<Resource> GetMessageResources(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            return ((LinkbaseDocument)extendedLinkParent.ParentDocument).ExtendedLinks
                            .SelectMany(lnk => lnk.Resources)
                            .Where(res => res.Label.Equals(resourceLabel) && res.LocalName.Equals("message"))
                            .ToList();
        }

        /// <summary>
        /// Materializes each enumerable once, so later passes read fixed lists instead of
        /// re-running lazy queries.
        /// </summary>
        protected static List<List<FactItem>> ConvertToList(List<IEnumerable<FactItem>> cartesianProductMembersAllClone)
        {
            var listOfLists = new List<List<FactItem>>();
            foreach (IEnumerable<FactItem> items in cartesianProductMembersAllClone)
            {
                listOfLists.Add(items.ToList());
            }
            return listOfLists;
        }

        /// <summary>
        /// One vertex per arc, named by the arc's Name; AddEdges can only link names added here.
        /// </summary>
        protected void AddVertices(Graph g)
        {
            foreach (VariableSet variableSet in VariableSetArcs)
            {
                Vertex node = new Vertex(variableSet.Name);
                g.addVertex(node);
            }
        }

        /// <summary>
        /// Boolean filters are walked through their sub-filters. A variable-dependent filter gives
        /// an edge when its Variable equals a vertex name. Any other filter is searched as text for
        /// a "$name" reference, and each hit adds an edge from variableName to that vertex.
        /// </summary>
        private void AddFilterDependencies(string variableName, Graph g, Filter filter)
        {
            foreach (var v in g.vertices())
            {
                if (filter is BooleanFilter booleanFilter)
                {
                    foreach (var subFilter in booleanFilter.SubFilters)
                    {
                        AddFilterDependencies(variableName, g, subFilter);
                    }
                    continue;
                }
                if (filter is VariableDependentFilter varFilter)
                {
                    if (varFilter.Variable.Equals(v.name))
                    {
                        g.addEdge(variableName, v.name);
                    }

                }
                else
                {
                    // The lookbehind requires a preceding "$", and at least one non-word character
                    // must follow. With vertex "a", "$a)" and, case-insensitively, "$A " match,
                    // but "$ab)" and a trailing "$a" do not.
                    string pattern = @"(?<=\$)" + v.name + @"(\W+)";
                    if (System.Text.RegularExpressions.Regex.IsMatch(filter.ResourceXElement, pattern, RegexOptions.IgnoreCase))
                    {
                        g.addEdge(variableName, v.name);
                    }
                }
            }
        }

        /// <summary>
        /// Requires AddVertices first, because edges are drawn only to names already present as
        /// vertices. General variables are scanned textually through their select expression,
        /// where a reference may also end the expression.
        /// </summary>
        protected void AddEdges(Graph g)
        {
            foreach (VariableSet variableSet in VariableSetArcs)
            {
                // A fact variable's dependencies come only from its filters, so its select-free
                // definition adds no other edges.
                if (variableSet.Variable is FactVariable factVariable)
                {
                    foreach (Filter filter in factVariable.Filters)
                    {
                        AddFilterDependencies(variableSet.Name, g, filter);
                    }

                }
                if (variableSet.Variable is GeneralVariable generalVariable)
                {
                    foreach (Vertex v in g.vertices())
                    {
                        // Unlike the filter pattern, "$" also accepts a reference at the very end.
                        // For example, select "$a + $b" gives edges to a and b, and so does "1 +
                        // $b".
                        string pattern = @"(?<=\$)" + v.name + @"(\W+|$)";
                        if (System.Text.RegularExpressions.Regex.IsMatch(generalVariable.Select, pattern, RegexOptions.IgnoreCase))
                        {
                            g.addEdge(variableSet.Name, v.name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches one checker per unordered pair of variables. The pair is looked up as
        /// (var1,var2), then as (var2,var1), and only then is a new checker created and stored
        /// under var1, then var2. Calls with (x,y) and (y,x) therefore share one object.
        /// </summary>
        public Formula.ImplicitFilter.FactAspectsChecker GetFactAspectsChecker(Variable var1,
            Variable var2)
        {
            variableFactsCheckers.TryGetValue(var1, out var d);

            if (d != null)
            {
                d.TryGetValue(var2, out var checker);
                if (checker != null)
                {
                    return checker;
                }
            }

            variableFactsCheckers.TryGetValue(var2, out var d2);

            if (d2 != null)
            {
                d2.TryGetValue(var1, out var checker);
                if (checker != null)
                {
                    return checker;
                }
            }


            var fac = new Formula.ImplicitFilter.FactAspectsChecker(
                    var1,
                    var2,
                    this);

            if (d == null)
            {
                d = new Dictionary<Variable, Formula.ImplicitFilter.FactAspectsChecker>();
                variableFactsCheckers.Add(var1, d);
            }

            d.Add(var2, fac);
            return fac;
        }

        /// <summary>
        /// Slot i is named from variableNamesAsItem[i], and null slots are skipped, so unbound
        /// variables do not appear in the result. The numeric wrapper is used for every slot when
        /// getNumericIfAvailable is set; otherwise it is used only for names in the arithmetic set.
        /// </summary>
        public List<IExpressionVariable> GetListExpresssionVarsFromCartesianProduct(FactItem[] factArray, bool getNumericIfAvailable = false, HashSet<string> varsInArifmetciExpression = null)
        {
            List<IExpressionVariable> res = new List<IExpressionVariable>();
            for (int index = 0; index < factArray.Length; index++)
            {
                var fact = factArray[index];
                if (fact != null)
                {
                    var varName = variableNamesAsItem[index];
                    if (getNumericIfAvailable || (varsInArifmetciExpression != null && varsInArifmetciExpression.Contains(varName)))
                    {
                        res.Add(new XPath2ExpressionVariableNumeric(varName, fact));
                    }
                    else
                    {
                        res.Add(new XPath2ExpressionVariable<FactItem>(varName, fact));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Extends factVars with everything the named variables need. First come parameters, each
        /// taken from its value or computed from its select expression. Then come general variables
        /// computed from their select expressions, and fact variables copied from factVars. Last,
        /// each referenced sequence variable is replaced by one flattened XDM value.
        /// </summary>
        public List<IExpressionVariable> GetVariableVals4Expression(List<string> variableNames, List<IExpressionVariable> factVars, bool getNumericIfAvailable = false)
        {
            var expressionContextFactory = XPath2ExpressionContextFactory.Instance;
            var factory = XPath2ExpressionFactory.Instance;

            factory.Namespaces = namespaces;

            // res starts as the caller's own list, so bindings added before the numeric step at
            // the end also appear in factVars. This includes the check against factVars further
            // down.
            List<IExpressionVariable> res = factVars;

            // This set's own parameters come first; a name with no local parameter falls back to
            // the DTS-wide parameters of that name.
            List<Parameter> paramList = Parameters.Where(p => variableNames.Contains(p.Name)).ToList();

            foreach (string variableName in variableNames)
            {
                if (!paramList.Any(p => variableName.Equals(p.Name)))
                {
                    paramList.AddRange(dts.Parameters.Where(p => variableName.Equals(p.Name)).ToList());
                }
            }

            foreach (Parameter param in paramList)
            {
                if (variableNames.Contains(param.Name))
                {
                    if (param.Value != null)
                    {
                        // For names starting with "local" and ending with "address", the text is
                        // URL path encoded, so a value "a b" is bound as "a%20b".
                        if (param.Name.StartsWith("local") && param.Name.EndsWith("address"))
                            res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(HttpUtility.UrlPathEncode(param.Value.ToString()))));
                        else
                            res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(param.Value)));
                    }
                    else
                    {
                        // A parameter without a value is computed from its select expression
                        // against the instance document root. Any variables that expression names
                        // are resolved first by a recursive call on the same list.
                        var expression = factory.GetExpression(param.Select, "");
                        var expVarNames = expression.GetExpressionVariableNames();
                        if (expVarNames?.Count > 0)
                        {
                            res = GetVariableVals4Expression(expVarNames, res);
                            var result = expression.EvaluateExpression(expressionContextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root), res);

                            if (param.Name.StartsWith("local") && param.Name.EndsWith("address"))
                                res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(HttpUtility.UrlPathEncode(result.ToString()))));
                            else
                                res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(result)));
                        }
                        else
                        {
                            var result = expression.EvaluateExpression(expressionContextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root), res);

                            if (param.Name.StartsWith("local") && param.Name.EndsWith("address"))
                                res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(HttpUtility.UrlPathEncode(result.ToString()))));
                            else
                                res.Add(new XPath2ExpressionVariable<FactItem>(param.Name, new FactItem(result)));
                        }
                    }
                }
            }

            // Only names asked for and not yet bound are handled, so a general variable is
            // evaluated at most once per list.
            foreach (VariableSet variableSet in VariableSetArcs)
            {
                if (variableNames.Contains(variableSet.Name) && !factVars.Any(p => p.Name.Equals(variableSet.Name)))
                {
                    // evaluate (general) variable $v's select expression
                    if (variableSet.Variable is GeneralVariable generalVariable)
                    {
                        var expression = factory.GetExpression(generalVariable.Select, "");
                        var expVarNames = expression.GetExpressionVariableNames();
                        if (expVarNames?.Count > 0)
                        {
                            res = GetVariableVals4Expression(expVarNames, res);
                            var result = expression.EvaluateExpression(expressionContextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root), res);

                            // add general variable with name $v and evaluation result to the the list of fact variables etc.
                            res.Add(new XPath2ExpressionVariable<FactItem>(variableSet.Name, new FactItem(result), generalVariable.BindAsSequence));
                        }
                        else
                        {
                            var result = expression.EvaluateExpression(expressionContextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root), res);

                            // add general variable with name $v and evaluation result to the the list of fact variables etc.
                            res.Add(new XPath2ExpressionVariable<FactItem>(variableSet.Name, new FactItem(result), generalVariable.BindAsSequence));
                        }
                    }
                    else if (variableSet.Variable is FactVariable)
                    {
                        // Fact variables are never evaluated here; their values come only from
                        // factVars, and a name without one raises FactVariableValueNotFound
                        // carrying that name.
                        var factVariableValue = factVars.FirstOrDefault(p => p.Name == variableSet.Name) as XPath2ExpressionVariable<FactItem>;

                        if (factVariableValue == null)
                            throw new FactVariableValueNotFound("Значение факт переменной не передано " + variableSet.Name, variableSet.Name);

                        if (!res.Exists(p => p.Name == variableSet.Name))
                            res.Add(new XPath2ExpressionVariable<FactItem>(variableSet.Name, factVariableValue.Value));
                    }
                }
            }

            // Builds a new list, so from here on res no longer aliases factVars. Numeric wrappers
            // are rewrapped as plain FactItem variables that keep their BindAsSequence flag.
            if (getNumericIfAvailable)
                res = res.Select(p => (p is XPath2ExpressionVariableNumeric) ? new XPath2ExpressionVariable<FactItem>(p.Name, ((XPath2ExpressionVariableNumeric)p).Value, p.BindAsSequence) : p).ToList();

            // take care of fact variables that evaluate to a sequence
            foreach (var sequenceName in variableSequences.Keys)
            {
                XPath2ExpressionVariable<FactItem> firstFactFromSeqVariable;
                if (variableNames.Contains(sequenceName))
                {
                    firstFactFromSeqVariable = res.FirstOrDefault(t => t.Name == sequenceName) as XPath2ExpressionVariable<FactItem>;

                    // Picks the candidate sequence whose first fact is the bound fact. When none
                    // matches, the bound fact alone forms the sequence.
                    var seq = variableSequences[sequenceName].FirstOrDefault(seq => seq.Count > 0 && seq[0] == firstFactFromSeqVariable.Value) ??
                        new List<FactItem>() { firstFactFromSeqVariable.Value };

                    var fvCDList = solitaryFactVariable.Where(p => p.Name == sequenceName);

                    FactVariableCombinationData currentFVCD = fvCDList.FirstOrDefault();

                    // Only filters flagged as depending on fact variable values re-check the
                    // chosen sequence, and they use the bindings built so far.
                    if (currentFVCD != null)
                    {
                        if (currentFVCD.Variable.Filters != null)
                        {
                            foreach (var filter in currentFVCD.Variable.Filters)
                            {
                                if (filter.DependOnFactVariableValue)
                                {
                                    seq = filter.CheckSequence(this, seq, res);
                                }
                            }
                        }
                    }

                    var seqMemebers = new List<XdmItem>();

                    // The sequence is flattened only for a non-fallback fact element. Fallback
                    // values and other values keep their single-fact binding.
                    if (!firstFactFromSeqVariable.Value.IsFallback) // do not decompose fallback values
                        if (firstFactFromSeqVariable.Value.IsFactElement)
                        {
                            foreach (var s in seq)
                            {
                                if (getNumericIfAvailable)
                                {
                                    // In numeric mode each fact's items are converted to decimals
                                    // where possible before being appended.
                                    seqMemebers.AddRange(s.GetXdmValue().TryConvertToDecimal());
                                }
                                else
                                {
                                    seqMemebers.AddRange(s.GetXdmValue());
                                }
                            }
                            // All facts' items are concatenated in sequence order. Example:
                            // [f1,f2] binds $a to f1's items followed by f2's items.
                            var fv = new XdmValue(seqMemebers);

                            // Replace sequence variables with their Xdm arrays equivalents.
                            // Original seq must be disposed.
                            var itemsToRemove = res.FindAll(t => t.Name == sequenceName);
                            foreach (var itemToRemove in itemsToRemove)
                            {
                                res.Remove(itemToRemove);
                            }

                            var varValue = new FactItem(fv);

                            // Bound as a sequence, so expressions see $a as the whole list rather
                            // than one fact.
                            res.Add(new XPath2ExpressionVariable<FactItem>(sequenceName, varValue, true));
                            // Keyed by the new wrapper; the check keeps Add from throwing on a key
                            // that is already present.
                            if (!factXdmArrayToOriginalSequenceFacts.ContainsKey(varValue))
                            {
                                factXdmArrayToOriginalSequenceFacts.Add(varValue, seq);
                            }
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds one bound-as-sequence variable per name for variable-dependent filters. An item
        /// variable gets the items of all its facts, and a sequence variable gets every candidate
        /// sequence concatenated. Example: sequences [[f1,f2],[f3]] give $a the items of f1, f2 and
        /// f3. A name present in both maps is added twice.
        /// </summary>
        internal List<IExpressionVariable> GetVariables4VariableDependentFilterExpression()
        {
            List<IExpressionVariable> varList = new List<IExpressionVariable>();
            foreach (var kv in variableItems)
            {
                var varname = kv.Key;
                var seqMemebers = new List<XdmItem>();

                foreach (var s in kv.Value)
                {
                    seqMemebers.AddRange(s.GetXdmValue());
                }
                var fv = new XdmValue(seqMemebers);

                varList.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(varname, new XPath2XdmValueAdapter(fv), true));
            }

            foreach (var kv in variableSequences)
            {
                var varname = kv.Key;

                var seqMemebers = new List<XdmItem>();

                foreach (var g in kv.Value)
                {
                    foreach (var s in g)
                    {
                        seqMemebers.AddRange(s.GetXdmValue());
                    }
                }
                var fv = new XdmValue(seqMemebers);

                varList.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(varname, new XPath2XdmValueAdapter(fv), true));
            }

            return varList;
        }
    }
}
