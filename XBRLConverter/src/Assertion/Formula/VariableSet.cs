/*
 * Holds a formula variable set in two roles. Built from an arc, it records one variable binding:
 * From, To and the optional name attribute. Built from a resource, it is the assertion or formula
 * that owns lists of such arcs, fact variables, general variables, parameters and filters, plus
 * the evaluation state for them. Resources behind arcs and locators are found through the shared
 * DTS, parameters are declared and bound into Saxon XPath, and a dependency graph built from
 * filter and select text orders general variable evaluation. Candidate fact pairs are compared
 * aspect by aspect unless a fact variable covers that aspect, and pair results can be cached.
 */
using XBRLConverter.Assertion.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using log4net;
using Saxon.Api;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using System.IO;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Expression;
using log4net.Plugin;

namespace XBRLConverter.Assertion.Formula
{
    public class VariableSet : FormulaResource
    {
        /// <summary>
        /// One logger per declaring type; BindParameters writes its parameter traces through it at
        /// debug level.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal Dictionary<string, string> namespaces = new Dictionary<string, string>();
        /// <summary>
        /// Static, so every constructor call replaces the DTS that all VariableSet instances use
        /// for filters, dimension defaults, concept lookup and the instance document.
        /// </summary>
        internal static DTS dts;
        /// <summary>
        /// Each instance gets its own XPath compiler from the DTS processor, while
        /// DeclareParameters declares into whichever compiler it is handed.
        /// </summary>
        internal XPathCompiler compiler;
        /// <summary>
        /// Created only by the resource constructor and left null for arc-built instances, which is
        /// why BindParameters checks it before recording a trace.
        /// </summary>
        internal Dictionary<string, string> parameterDictionary;
        /// <summary>
        /// Vertices are arc names, and an edge runs from a variable to each variable it references.
        /// GetVertexThisVariable reads it directly, so it must be assigned and filled before any
        /// dependency lookup.
        /// </summary>
        internal Graph dependencyGraph;

        internal Dictionary<string, List<FactItem>> variableItems; // keeps current evaluation items of each "variable set" variables
        internal Dictionary<int, string> variableItemsEvaluationOrders;

        /// <summary>
        /// Position x of this list names the variable for element x of a cartesian-product row in
        /// both fillVariableAsSequenceEntries and GetListExpresssionVarsFromCartesianProduct, so
        /// rows must be built in this same order.
        /// </summary>
        internal List<string> variableNamesAsItem;
        internal FactVariableCombinationData[] solitaryFactVariable;
        internal List<List<FactItem>> variableAsItem;
        internal Dictionary<string, Dictionary<string, bool>> PairsFactsSuitableDict = null;

        /// <summary>
        /// For each sequence variable, every candidate sequence of facts; the first item of a
        /// sequence is what identifies it when a cartesian row picks an entry.
        /// </summary>
        internal Dictionary<string, List<List<FactItem>>> variableSequences;
        internal Dictionary<int, string> variableSequencesEvaluationOrders;

        /// <summary>
        /// Filled by fillVariableAsSequenceEntries with the sequence chosen for each sequence
        /// variable; nothing in this class clears it, so adding the same variable name again
        /// throws.
        /// </summary>
        internal Dictionary<string, List<FactItem>> variableAsSequenceEntries;

        protected readonly Dictionary<string, XdmValue> gVCurrentEvaluationList = new Dictionary<string, XdmValue>(); // keeps current evaluation items of each general variables to handle $i[$i] predicates

        internal string nsvariable = "http://xbrl.org/2008/formula/conformance/variable";
        /// <summary>
        /// Namespace of the explicitMember and typedMember elements that the non-XDT segment and
        /// scenario checks strip before comparing.
        /// </summary>
        XNamespace xbrldi = "http://xbrl.org/2006/xbrldi";

        internal List<List<FactItem>> sequencesConceptRelationFilter = new List<List<FactItem>>();
        protected int assertionsSatisfied;
        protected int assertionsNotSatisfied;

        protected string message;
        private string aspectModel;
        private bool implicitFiltering;
        private Precondition precondition;
        internal ExtendedLink parentLink;

        /// <summary>
        /// Four-level cache keyed by first fact, its variable, second fact, then its variable, so
        /// (f1, v1, f2, v2) and (f2, v2, f1, v1) are stored separately.
        /// </summary>
        protected Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>> PairsFactsSuitableDict2 =
           new Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>>();

        #region Properties
        // common attributes
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        public string AspectModel
        {
            get { return aspectModel; }
            set
            {
                aspectModel = value;
                // Both flags are derived from the string on every assignment; any other value,
                // including null, leaves both false, and MatchUncoveredAspectInternal then uses
                // the complete segment and scenario checks and skips the dimension check.
                IsAspectModelDimensional = aspectModel == "dimensional" ? true : false;
                IsAspectModelNonDimensional = aspectModel == "non-dimensional" ? true : false;
            }
        }
        public bool IsAspectModelDimensional { get; protected set; }
        public bool IsAspectModelNonDimensional { get; protected set; }
        public bool ImplicitFiltering
        {
            get { return implicitFiltering; }
            set { implicitFiltering = value; }
        }
        public Precondition Precondition
        {
            get { return precondition; }
            set { precondition = value; }
        }

        // Arc attributes
        // only for variable:variableArc 
        public string Name { get; set; }

        // common to formula:Arc's
        public string From { get; set; }
        public string To { get; set; }
        /// <summary>
        /// Resource bound by this arc; GetVariable and GetFactVariable compare its Label with the
        /// owner's fact and general variable labels.
        /// </summary>
        public FormulaResource Variable { get; set; }
        public List<Parameter> Parameters { get; set; }
        public List<FactVariable> FactVariables { get; set; }
        public List<GeneralVariable> GeneralVariables { get; set; } 
        /// <summary>
        /// Arc-built VariableSets belonging to an assertion or formula: each one's Name is the
        /// variable name and its To is the label of the bound resource.
        /// </summary>
        public List<VariableSet> VariableSetArcs { get; set; }

        // group filters
        public List<Filter> GroupFilters { get; set; }

        public Resource LabelAssertion { get; set; }

        public ExtendedLink ParentLink
        {
            get { return parentLink; }
        }

      
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the arc side of a binding. The arc's from and to labels become From and To, and
        /// the role of the arc's extended link is kept in _genLink. The evaluation dictionaries and
        /// parameterDictionary stay null in this form.
        /// </summary>
        public VariableSet(Arc arc, DTS _dts) : base(arc)
        {
            dts = _dts;
            this.compiler = dts.DtsProcessor.NewXPathCompiler();
            Parameters = new List<Parameter>();
            FactVariables = new List<FactVariable>();
            GeneralVariables = new List<GeneralVariable>();
            VariableSetArcs = new List<VariableSet>();
            GroupFilters = new List<Filter>();

            _genLink = arc.ExtendedLinkParent.ExtendedLinkRole.ToString();
            From = arc.FromId;
            To = arc.ToId;
            XAttribute nameAttribute;
            // A missing name attribute leaves Name null instead of throwing.
            Name = (nameAttribute = arc.ArcElement.Attribute(XName.Get("name"))) != null ? nameAttribute.Value : null;
            this.parentLink = arc.ExtendedLinkParent;
        }

        /// <summary>
        /// Builds the assertion or formula itself from its resource. It keeps the given namespace
        /// map by reference rather than copying it, and creates the empty evaluation collections
        /// that the matching and expression methods later fill.
        /// </summary>
        internal VariableSet(Resource resource, Dictionary<string, string> namespaces, DTS _dts) : base(resource, null)
        {
            dts = _dts;
            this.compiler = dts.DtsProcessor.NewXPathCompiler();
            this.namespaces = namespaces;
            this.parentLink = resource.ExtendedLinkParent;
            Parameters = new List<Parameter>();
            FactVariables = new List<FactVariable>();
            GeneralVariables = new List<GeneralVariable>();
            VariableSetArcs = new List<VariableSet>();
            GroupFilters = new List<Filter>();

            parameterDictionary = new Dictionary<string, string>(); // keep bound values as variable-value for tracing 
            variableSequences = new Dictionary<string, List<List<FactItem>>>();
            variableSequencesEvaluationOrders = new Dictionary<int, string>();
            variableAsSequenceEntries = new Dictionary<string, List<FactItem>>();
            variableItems = new Dictionary<string, List<FactItem>>();
            variableItemsEvaluationOrders = new Dictionary<int, string>();
            variableNamesAsItem = new List<string>();
            variableAsItem = new List<List<FactItem>>();
        }
        #endregion // Constructors

        #region Methods


        /// <summary>
        /// Static and independent of instance state. With locators, each locator is resolved
        /// through its href into resources; without them, the arc's to label is looked up in its
        /// own extended link. The genLink argument plays no part in the lookup.
        /// </summary>
        protected static List<Resource> GetResources(Arc arc, string genLink = null)
        {
            // get resources of arc
            var resourceLabel = arc.ToId;
            var variables = new List<Resource>();
            if (arc.ToLocators != null)
            {
                foreach (var locator in arc.ToLocators)
                {
                    // An href with no file part points into the arc's own document; otherwise the
                    // linkbase whose FileName equals that file name is searched, so 'a/b/f.xml' is
                    // looked up as 'f.xml'.
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    var extendedLinkParent = string.IsNullOrWhiteSpace(documentName) 
                        ? arc.ExtendedLinkParent.ParentDocument
                        : arc.ExtendedLinkParent.ParentDocument.Dts.LinkbaseDocuments.FirstOrDefault(doc => doc.FileName.Equals(documentName));
                    string resourceId = locator.HrefResourceId;
                    // Every extended link of that document is searched, so resources sharing the
                    // id in several links are all returned, in link order.
                    foreach (var lnk in extendedLinkParent.ExtendedLinks)
                    {
                        List<Resource> resourceTemp = null;
                        if (lnk.DictResourceId.TryGetValue(resourceId, out resourceTemp))
                        {
                            variables.AddRange(resourceTemp);
                        }
                    }
                }
            }
            else
            {
                List<Resource> resources;
                // An unknown label leaves the result empty rather than failing.
                if (arc.ExtendedLinkParent.DictResource.TryGetValue(resourceLabel, out resources))
                {
                    variables.AddRange(resources);
                }
            }
            return variables;
        }


        /// <summary>
        /// Same href resolution as GetResources, but the locators and parent link are passed in and
        /// there is no label fallback: null locators give an empty list.
        /// </summary>
        protected List<Resource> GetResolvedResources(List<Locator> locators, ExtendedLink parent)
        {
            var variables = new List<Resource>();
            if (locators != null)
            {
                foreach (var locator in locators)
                {
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    var extendedLinkParent = string.IsNullOrWhiteSpace(documentName)
                        ? parent.ParentDocument
                        : parent.ParentDocument.Dts.LinkbaseDocuments.FirstOrDefault(doc => doc.FileName.Equals(documentName));
                    string resourceId = locator.HrefResourceId;
                    foreach (var lnk in extendedLinkParent.ExtendedLinks)
                    {
                        List<Resource> resourceTemp = null;
                        if (lnk.DictResourceId.TryGetValue(resourceId, out resourceTemp))
                        {
                            variables.AddRange(resourceTemp);
                        }
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Like GetResolvedResources, but each resource is paired with the label of the locator
        /// that reached it, so a resource reached by two locators appears twice with different
        /// labels.
        /// </summary>
        protected List<Tuple<Resource, string>> GetResolvedResourcesWithLocLabels(List<Locator> locators, ExtendedLink parent)
        {
            var variables = new List<Tuple<Resource, string>>();
            if (locators != null)
            {
                foreach (var locator in locators)
                {
                    string documentName = Path.GetFileName(locator.HrefDocumentUri ?? "");
                    var extendedLinkParent = string.IsNullOrWhiteSpace(documentName)
                        ? parent.ParentDocument
                        : parent.ParentDocument.Dts.LinkbaseDocuments.FirstOrDefault(doc => doc.FileName.Equals(documentName));
                    string resourceId = locator.HrefResourceId;
                    foreach (var lnk in extendedLinkParent.ExtendedLinks)
                    {
                        List<Resource> resourceTemp = null;
                        if (lnk.DictResourceId.TryGetValue(resourceId, out resourceTemp))
                        {
                            foreach(var r in resourceTemp)
                                variables.Add(new Tuple<Resource, string>(r, locator.Label));
                        }
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Runs the variable's filters over the candidate facts and returns what is left; the
        /// caller's list variable is not reassigned, only the returned list reflects the filtering.
        /// </summary>
        internal List<FactItem> FilteringFacts(VariableSet variableSet, FactVariable factVariable, List<FactItem> itemsToFilter)
        {
            foreach (var filter in factVariable.Filters)
            {
                // Filters run in list order and each one receives the previous filter's output, so
                // with 10 facts, a first filter keeping 4 and a second keeping 1, the method
                // returns 1 fact.
                itemsToFilter = filter.EvaluateFilter(variableSet, itemsToFilter, dts);
                // Called once per filter, right after that filter has run on the current items.
                factVariable.SetFilterCover(filter);
            }

            return itemsToFilter;
        }


        protected List<FactItem> GetItems(List<Fact> facts)
        {
            var items = new List<FactItem>();
            // The as cast turns any Fact that is not a FactItem into a null entry instead of
            // dropping it, so the result always has as many entries as facts.
            items.AddRange(facts.Select(f => f as FactItem));

            return items;
        }

        /// <summary>
        /// Declares every namespace of this set and then one XPath variable per parameter arc of
        /// variableSetType, so compiled expressions can refer to parameters by name.
        /// </summary>
        internal void DeclareParameters(VariableSet variableSetType, XPathCompiler compiler)
        {
            // Namespaces are declared first so that prefixed names in expressions compiled later
            // resolve.
            foreach (var k in namespaces.Keys)
            {
                compiler.DeclareNamespace(k, namespaces[k]);
            }

            foreach (VariableSet variableSet in variableSetType.VariableSetArcs)
            {
                if (variableSet.Variable is Parameter)
                {
                    // A prefixed name takes its URI from this set's namespace map, and a prefix
                    // missing from the map throws KeyNotFoundException; an unprefixed name is
                    // declared in no namespace.
                    string prefix = variableSet.Name.GetPrefix();
                    if (prefix.Length > 0)
                    {
                        compiler.DeclareVariable(new QName(namespaces[prefix], variableSet.Name));
                    }
                    else
                    {
                        compiler.DeclareVariable(new QName(variableSet.Name));
                    }
                }
            }
        }


        /// <summary>
        /// Finds an arc whose Name equals name, then returns the fact variable, or failing that the
        /// general variable, whose Label equals the arc's bound resource label. Fact variables win
        /// when both carry the label, and null means no arc or variable matched.
        /// </summary>
        internal Variable GetVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (var variableSet in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(variableSet.Name))
                {
                    foreach (var fVar in assertionOrFormula.FactVariables)
                    {
                        if (fVar.Label.Equals(variableSet.Variable.Label))
                            return fVar;
                    }
                    foreach (var gVar in assertionOrFormula.GeneralVariables)
                    {
                        if (gVar.Label.Equals(variableSet.Variable.Label))
                            return gVar;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Same search as GetVariable limited to fact variables, so a name bound to a general
        /// variable gives null.
        /// </summary>
        internal FactVariable GetFactVariable(string name, VariableSet assertionOrFormula)
        {
            foreach (VariableSet variableSet in assertionOrFormula.VariableSetArcs)
            {
                if (name.Equals(variableSet.Name))
                {
                    foreach (FactVariable fVar in assertionOrFormula.FactVariables)
                    {
                        if (fVar.Label.Equals(variableSet.Variable.Label))
                            return fVar;
                    }
                }
            }

            return null;
        }

   
        /// <summary>
        /// bind XPath variables using parameters
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="variableSet"></param>
        internal void BindParameters(XPathSelector selector, VariableSet variableSet)
        {
            // Nothing is bound when this instance has no parameters. Parameters come from this
            // instance while the arcs are read from variableSet, and an arc binds a parameter when
            // its To equals the parameter's label.
            if (0 < Parameters.Count)
            {
                double number;
                foreach (VariableSet variableSetType in variableSet.VariableSetArcs)
                {
                    foreach (var par in Parameters)
                    {
                        if (variableSetType.To.Equals(par.Label))
                        {
                            string prefix = variableSetType.Name.GetPrefix();
                            if (prefix.Length > 0)
                            {
                                // A value that double.TryParse accepts, under the current culture,
                                // is bound as a numeric atomic value and anything else as a
                                // string: '10' becomes 10.0 while 'abc' stays the string 'abc'.
                                if (double.TryParse(par.Value, out number))
                                {
                                    // The QName uses the URI mapped to the prefix in variableSet's
                                    // namespaces, together with the full prefixed name.
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], variableSetType.Name), new XdmAtomicValue(number));
                                }
                                else
                                {
                                    selector.SetVariable(new QName(variableSet.namespaces[prefix], variableSetType.Name), new XdmAtomicValue(par.Value));
                                }
                            }
                            else
                            {
                                if (double.TryParse(par.Value, out number))
                                {
                                    selector.SetVariable(new QName(variableSetType.Name), new XdmAtomicValue(number));
                                }
                                else
                                {
                                    selector.SetVariable(new QName(variableSetType.Name), new XdmAtomicValue(par.Value));
                                }
                            }

                            log.Debug("Formula trace: Parameter " + variableSetType.Name + " bound value " + par.Value);
                            // Only the resource-built form owns this dictionary; Dictionary.Add
                            // throws if the same name is recorded twice, for example when
                            // BindParameters runs twice on one instance.
                            if (parameterDictionary != null) // dictionary for tracing formula
                                parameterDictionary.Add(variableSetType.Name, par.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the typed dimension members of two facts' contexts, ignoring dimensions covered
        /// by either variable. A dimension is uncovered for a variable when it is absent from
        /// AspectIncludeDimension and AspectExcludeDimension is empty or lists it; only dimensions
        /// uncovered for both are compared. Example: include {A}, exclude {} covers A and nothing
        /// else; include {}, exclude {B} leaves only B uncovered.
        /// </summary>
        private bool CompareTypedDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2)
        {
            Context c1 = itemToCompare1.ContextRef;
            Context c2 = itemToCompare2.ContextRef;
            var memberElementList1 = c1.TypedMembers;
            var memberElementList2 = c2.TypedMembers;
            // Two contexts without typed members match at once.
            if (memberElementList1.Count == 0 && memberElementList2.Count == 0)
            {
                return true;
            }

            // swap so that the first list is the longer one
            if (memberElementList1.Count < memberElementList2.Count)
            {
                // Only the member lists swap and the variables keep their order, which changes no
                // result because every coverage test checks both variables and DeepEquals is
                // symmetric.
                memberElementList1 = itemToCompare2.ContextRef.TypedMembers;
                memberElementList2 = itemToCompare1.ContextRef.TypedMembers;
            }

            // Dimensions of the shorter list still waiting for a partner; after the main loop,
            // whatever remains occurs only on that side.
            var xElements = new List<string>();

            foreach (var t2 in memberElementList2)
            {
                string d2 = t2.Attribute("dimension") != null ? (string)t2.Attribute("dimension") : string.Empty;
                xElements.Add(d2);
            }

            foreach (var t1 in memberElementList1)
            {
                string d1 = t1.Attribute("dimension") != null ? (string)t1.Attribute("dimension") : string.Empty;
                if (!factVariable1.AspectIncludeDimension.Contains(d1)
                    && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(d1))
                )
                {
                    if (!factVariable2.AspectIncludeDimension.Contains(d1)
                        && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(d1))
                    )
                    {
                        // An uncovered dimension of the longer side must occur on the other side
                        // with a deep-equal member element; finding no partner fails the match.
                        bool included = false;

                        foreach (var t2 in memberElementList2)
                        {
                            string d2 = t2.Attribute("dimension") != null ? (string)t2.Attribute("dimension") : string.Empty;
                            if (d1 != d2)
                            {
                                continue;
                            }

                            included = true;
                            xElements.Remove(d2);

                            if (!factVariable1.AspectIncludeDimension.Contains(d2)
                                && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(d2))
                            )
                            {
                                if (!factVariable2.AspectIncludeDimension.Contains(d2)
                                    && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(d2))
                                )
                                {
                                    if (!XNode.DeepEquals(t1, t2))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }

                        if (included)
                        {
                            continue;
                        }

                        return false;
                    }
                }
                // Covered or matched dimensions leave the pending list, so the final pass sees
                // only dimensions found solely in the shorter list.
                xElements.Remove(d1);
            }

            // A dimension found only in the shorter list fails the match when it is uncovered for
            // both variables: context 1 with A and B against context 2 with only C leaves C here.
            if (xElements.Count > 0)
            {
                foreach (var xElement in xElements)
                {
                    if (!factVariable1.AspectIncludeDimension.Contains(xElement)
                        && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(xElement))
                    )
                    {
                        if (!factVariable2.AspectIncludeDimension.Contains(xElement)
                            && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(xElement))
                        )
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares explicit dimension members with the same coverage rule as the typed comparison.
        /// A dimension present on only one side can still match if its member equals the
        /// dimension's default from the DTS. Example: with D uncovered, context 1 holding D=M and
        /// context 2 lacking D match only when M is the default of D for the first fact's concept.
        /// </summary>
        private bool CompareExplicitDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2)
        {
            var memberElementList1 = itemToCompare1.ContextRef.ExplicitMembers;
            var memberElementList2 = itemToCompare2.ContextRef.ExplicitMembers;
            if (memberElementList1.Count == 0 && memberElementList2.Count == 0)
            {
                return true;
            }

            // swap so that the first list is the longer one
            if (memberElementList1.Count < memberElementList2.Count)
            {
                memberElementList1 = itemToCompare2.ContextRef.ExplicitMembers;
                memberElementList2 = itemToCompare1.ContextRef.ExplicitMembers;
            }

            int restItemsToCheck = memberElementList1.Count;
            var xElements = new List<string>();

            foreach (var t2 in memberElementList2)
            {
                string d2 = t2.Attribute("dimension") != null ? (string)t2.Attribute("dimension") : string.Empty;
                xElements.Add(d2);
            }

            foreach (var t1 in memberElementList1)
            {
                string d1 = t1.Attribute("dimension") != null ? (string)t1.Attribute("dimension") : string.Empty;

                bool included = false;

                foreach (var t2 in memberElementList2)
                {
                    string d2 = t2.Attribute("dimension") != null ? (string)t2.Attribute("dimension") : string.Empty;
                    if (d1 != d2)
                    {
                        continue;
                    }

                    included = true;

                    // The same dimension on both sides needs deep-equal member elements unless one
                    // of the variables covers it.
                    if (!factVariable1.AspectIncludeDimension.Contains(d2)
                        && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(d2))
                    )
                    {
                        if (!factVariable2.AspectIncludeDimension.Contains(d2)
                            && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(d2))
                        )
                        {
                            if (!XNode.DeepEquals(t1, t2))
                            {
                                return false;
                            }
                        }
                    }

                    restItemsToCheck--;
                    xElements.Remove(d2);
                }

                // A dimension found only on the longer side compares its member text with the
                // default the DTS gives for itemToCompare1's concept and that dimension.
                if (!included)
                {
                    if (!factVariable1.AspectIncludeDimension.Contains(d1)
                        && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(d1))
                    )
                    {
                        if (!factVariable2.AspectIncludeDimension.Contains(d1)
                            && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(d1))
                        )
                        {
                            if (t1.Value != dts.GetDimensionValueDefault(itemToCompare1.Concept, d1))
                            {
                                return false;
                            }
                        }
                    }

                    restItemsToCheck--;
                    xElements.Remove(d1);
                }
            }

            // Dimensions found only on the shorter side are compared with the one-argument default
            // lookup, which takes no concept.
            if (xElements.Count() > 0)
            {
                foreach (var t2 in memberElementList2)
                {
                    string d2 = t2.Attribute("dimension") != null ? (string)t2.Attribute("dimension") : string.Empty;

                    foreach (var dimension in xElements)
                    {
                        if (dimension != d2)
                        {
                            continue;
                        }

                        if (!factVariable1.AspectIncludeDimension.Contains(d2)
                            && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(d2))
                        )
                        {
                            if (!factVariable2.AspectIncludeDimension.Contains(d2)
                                && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(d2))
                            )
                            {
                                if (t2.Value != dts.GetDimensionValueDefault(d2))
                                {
                                    return false;
                                }
                            }
                        }

                        restItemsToCheck--;
                    }
                }
            }

            // Any shorter-side dimension still pending and uncovered for both variables then fails
            // the match.
            if (xElements.Count() > 0)
            {
                foreach (var xElement in xElements)
                {
                    if (!factVariable1.AspectIncludeDimension.Contains(xElement)
                        && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(xElement))
                    )
                    {
                        if (!factVariable2.AspectIncludeDimension.Contains(xElement)
                            && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(xElement))
                        )
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// variable set may have more than one factvariable which is a source for implicit matching
        /// each item from the items list (derived from the cartesian product of factvariables items) taken as a sample
        /// for all other item from the list
        /// </summary>
        /// <returns></returns>
        internal bool ImplicitlyMatchItems(FactItem[] cartesianProductItem,
                                            List<string> variableNamesAsItem,
                                            Dictionary<string, List<List<FactItem>>> variableSequences,
                                            Dictionary<string, XdmAtomicValue> variableFallBack,
                                            VariableSet assertionOrFormula)
        {
            // Delegates to fillVariableAsSequenceEntries. Any exception, such as a duplicate key
            // from a second Add for one variable or an index beyond variableNamesAsItem, is
            // written to the console and reported as no match.
            try
            {
                return fillVariableAsSequenceEntries(cartesianProductItem);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Picks, for each sequence variable, the sequence that matches the current
        /// cartesian-product row, and reports whether every sequence variable got one.
        /// </summary>
        internal bool fillVariableAsSequenceEntries(FactItem[] cartesianProductItem)
        {
            // With no sequence variables or no item variable names, nothing is added here.
            if (variableSequences.Count > 0 && variableNamesAsItem.Count > 0)
            {
                // check if chosen item exists for one of the sequences and set it as the entry for the sequence
                for (int x = 0; x < cartesianProductItem.Length; x++)
                {
                    FactItem firstFactFromSeq = cartesianProductItem[x];
                    if (firstFactFromSeq != null)
                    {
                        // Row position x belongs to variableNamesAsItem[x], so a row longer than
                        // that list throws ArgumentOutOfRangeException, and null positions are
                        // skipped.
                        var varName = variableNamesAsItem[x];
                        //check if the chosen item's variable is one of the sequences'
                        if (variableSequences.Keys.Contains(varName))
                        {
                            // A fallback item has no real sequence behind it, so it becomes a
                            // one-item entry by itself.
                            if (firstFactFromSeq.IsFallback)
                            {
                                variableAsSequenceEntries.Add(varName, new List<FactItem>() { firstFactFromSeq });
                            }
                            else
                            {
                                //get the sequence of the chosen item has the same item with it
                                var seqOfChosenItem = variableSequences[varName].FirstOrDefault(seq => seq.Count > 0 && seq[0] == firstFactFromSeq);

                                // Sequences are identified by their first item compared with ==;
                                // when none starts with the chosen item, the variable gets no
                                // entry and the count check below fails.
                                if (seqOfChosenItem != null)
                                {
                                    variableAsSequenceEntries.Add(varName, seqOfChosenItem);
                                }
                            }
                        }
                    }
                }

            }

            // Two sequence variables with only one entry give 1 != 2 and false; with no sequence
            // variables and no entries the counts are equal.
            if (variableSequences.Count != variableAsSequenceEntries.Count)
            {
                return false;
            }

            if (cartesianProductItem.Length == 0 && variableSequences == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// matches the aspects of two items that are not covered by their fact variables
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        internal bool MatchUncoveredAspect(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            // Forwards unchanged to MatchUncoveredAspect2, which adds the fallback shortcut.
            return MatchUncoveredAspect2(item1, item2, assertionOrFormula, factVariable1, factVariable2);
        }

        internal bool MatchUncoveredAspect2(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            // A fallback item on either side matches without any aspect being checked.
            if (item1.IsFallback || item2.IsFallback)
            {
                return true;
            }

            return MatchUncoveredAspectInternal(item1, item2, assertionOrFormula, factVariable1, factVariable2);
        }

        internal bool MatchUncoveredAspectInternal(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2)
        {
            // The value "all" in AspectsCoveredInFilter skips the concept, unit, period, entity
            // identifier, segment and scenario checks.
            // The dimension check still runs.
            bool factVariable1IsAllAspectsCovered = factVariable1.AspectsCoveredInFilter.Contains("all");
            bool factVariable2IsAllAspectsCovered = factVariable2.AspectsCoveredInFilter.Contains("all");

            // In case of the aspect model, the uncovered aspects MUST be effectively ignored.
            if (!factVariable1IsAllAspectsCovered && !factVariable2IsAllAspectsCovered)
            {
                // Checks run in a fixed order and stop at the first mismatch: concept, unit,
                // period, entity identifier, then segment and scenario.
                if (!MatchConcept(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }

                if (!MatchUnit(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }

                if (!MatchPeriod(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }

                if (!MatchIdentifier(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }

                // The dimensional model compares segment and scenario without their XDT members,
                // which MatchDimension checks separately below; any other model compares them
                // whole.
                if (assertionOrFormula.IsAspectModelDimensional)
                {
                    if (!MatchNonXDTSegment(item1, item2, factVariable1, factVariable2)
                        || !MatchNonXDTScenario(item1, item2, factVariable1, factVariable2))
                    {
                        return false;
                    }
                }
                else if (!MatchCompleteSegment(item1, item2, factVariable1, factVariable2)
                    || !MatchCompleteScenario(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
            }

            if (assertionOrFormula.IsAspectModelDimensional)
            {
                if (!MatchDimension(item1, item2, factVariable1, factVariable2))
                {
                    return false;
                }
            }

            return true;
        }

        private bool MatchPeriod(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsPeriodCovered = IsAspectCovered(factVariable1, "period");
            bool factVariable2IsPeriodCovered = IsAspectCovered(factVariable2, "period");

            // The period matches when either variable covers it; otherwise the two period elements
            // must be structurally identical XML, so an instant never equals a duration.
            return
                factVariable1IsPeriodCovered
                || factVariable2IsPeriodCovered
                || XNode.DeepEquals(itemToCompare1.ContextRef.PeriodElement, itemToCompare2.ContextRef.PeriodElement);
        }

        private bool MatchConcept(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsConceptCovered = IsAspectCovered(factVariable1, "concept");
            bool factVariable2IsConceptCovered = IsAspectCovered(factVariable2, "concept");

            // Concepts are compared by Id only when neither variable covers the concept aspect.
            if (!factVariable1IsConceptCovered
                && !factVariable2IsConceptCovered
                && !itemToCompare1.Concept.Id.Equals(itemToCompare2.Concept.Id)
            )
            {
                return false;
            }

            return true;
        }

        private bool MatchUnit(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsUnitCovered = IsAspectCovered(factVariable1, "unit");
            bool factVariable2IsUnitCovered = IsAspectCovered(factVariable2, "unit");

            if (!factVariable1IsUnitCovered
                && !factVariable2IsUnitCovered
            )
            {
                // Two numeric items must have equal units, a numeric and a non-numeric item never
                // match, and two non-numeric items pass without any unit comparison.
                bool item1Numeric = itemToCompare1.Concept.IsNumeric;
                bool item2Numeric = itemToCompare2.Concept.IsNumeric;
                if (item1Numeric && item2Numeric)
                {
                    if (!itemToCompare1.UnitEquals(itemToCompare2))
                    {
                        return false;
                    }
                }
                else if (item1Numeric && !item2Numeric || !item1Numeric && item2Numeric)// if one is numeric other one should be also numeric
                {
                    return false;
                }
            }

            return true;
        }

        private bool MatchIdentifier(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            // When neither variable covers entity-identifier, the contexts' Identifier values must
            // be Equal.
            bool factVariable1IsIdentifierCovered = IsAspectCovered(factVariable1, "entity-identifier");
            bool factVariable2IsIdentifierCovered = IsAspectCovered(factVariable2, "entity-identifier");

            // entity identifier matching
            if (!factVariable1IsIdentifierCovered
                && !factVariable2IsIdentifierCovered
                && !itemToCompare1.ContextRef.Identifier.Equals(itemToCompare2.ContextRef.Identifier)
            )
            {
                return false;
            }

            return true;
        }

        private bool MatchCompleteScenario(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsCompleteScenarioCovered = IsAspectCovered(factVariable1, "complete-scenario");
            bool factVariable2IsCompleteScenarioCovered = IsAspectCovered(factVariable2, "complete-scenario");

            // complete scenario matching
            if (!factVariable1IsCompleteScenarioCovered
                && !factVariable2IsCompleteScenarioCovered
            )
            {
                // Both scenarios absent counts as a match, exactly one absent fails, and two
                // present ones must be deep-equal XML.
                if (itemToCompare1.ContextRef.ScenarioElement != null && itemToCompare2.ContextRef.ScenarioElement == null
                    || itemToCompare1.ContextRef.ScenarioElement == null && itemToCompare2.ContextRef.ScenarioElement != null)
                {
                    return false;
                }
                if (itemToCompare1.ContextRef.ScenarioElement != null && itemToCompare2.ContextRef.ScenarioElement != null
                    && !XNode.DeepEquals(itemToCompare1.ContextRef.ScenarioElement, itemToCompare2.ContextRef.ScenarioElement))
                {
                    return false;
                }
            }

            return true;
        }

        private bool MatchCompleteSegment(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsCompleteSegmentCovered = IsAspectCovered(factVariable1, "complete-segment");
            bool factVariable2IsCompleteSegmentCovered = IsAspectCovered(factVariable2, "complete-segment");

            // complete segment matching
            if (!factVariable1IsCompleteSegmentCovered
                && !factVariable2IsCompleteSegmentCovered
            )
            {
                // Same rule as the scenario check: both missing matches, one missing fails, and
                // otherwise deep equality decides.
                if (itemToCompare1.ContextRef.SegmentElement != null && itemToCompare2.ContextRef.SegmentElement == null
                || itemToCompare1.ContextRef.SegmentElement == null && itemToCompare2.ContextRef.SegmentElement != null)
                {
                    return false;
                }
                if (itemToCompare1.ContextRef.SegmentElement != null && itemToCompare2.ContextRef.SegmentElement != null
                    && !XNode.DeepEquals(itemToCompare1.ContextRef.SegmentElement, itemToCompare2.ContextRef.SegmentElement))
                {
                    return false;
                }
            }

            return true;
        }

        private bool MatchNonXDTSegment(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsNonXDTSegmentCovered = IsAspectCovered(factVariable1, "non-XDT-segment");
            bool factVariable2IsNonXDTSegmentCovered = IsAspectCovered(factVariable2, "non-XDT-segment");

            // non-XDT segment matching
            if (!factVariable1IsNonXDTSegmentCovered
                && !factVariable2IsNonXDTSegmentCovered
            )
            {
                // Works on a deep copy, so removing the dimension members leaves the context's own
                // segment untouched; a missing segment is replaced by an empty segment element.
                var d1 = new XElement(itemToCompare1.ContextRef.SegmentElement ?? new XElement("segment"));
                // Explicit and typed members are removed because MatchDimension compares them, not
                // this check.
                d1.Descendants(xbrldi + "explicitMember").Remove();
                d1.Descendants(xbrldi + "typedMember").Remove();

                var d2 = new XElement(itemToCompare2.ContextRef.SegmentElement ?? new XElement("segment"));
                d2.Descendants(xbrldi + "explicitMember").Remove();
                d2.Descendants(xbrldi + "typedMember").Remove();

                d1.Value = d1.Value.Trim();
                d2.Value = d2.Value.Trim();

                if (d1.HasElements || d1.HasAttributes
                    || d2.HasElements || d2.HasAttributes)
                {
                    if (!XNode.DeepEquals(d1, d2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool MatchNonXDTScenario(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            bool factVariable1IsNonXDTScenarioCovered = IsAspectCovered(factVariable1, "non-XDT-scenario");
            bool factVariable2IsNonXDTScenarioCovered = IsAspectCovered(factVariable2, "non-XDT-scenario");

            // non-XDT scenario matching
            if (!factVariable1IsNonXDTScenarioCovered
                && !factVariable2IsNonXDTScenarioCovered
            )
            {
                // Same copy-and-strip steps as the segment check, applied to the scenario
                // elements.
                var d1 = new XElement(itemToCompare1.ContextRef.ScenarioElement ?? new XElement("scenario"));
                d1.Descendants(xbrldi + "explicitMember").Remove();
                d1.Descendants(xbrldi + "typedMember").Remove();

                var d2 = new XElement(itemToCompare2.ContextRef.ScenarioElement ?? new XElement("scenario"));
                d2.Descendants(xbrldi + "explicitMember").Remove();
                d2.Descendants(xbrldi + "typedMember").Remove();

                d1.Value = d1.Value.Trim();
                d2.Value = d2.Value.Trim();

                if (d1.HasElements || d1.HasAttributes
                    || d2.HasElements || d2.HasAttributes)
                {
                    if (!XNode.DeepEquals(d1, d2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool MatchDimension(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2)
        {
            // Explicit members are compared before typed ones, and a mismatch in either fails the
            // match.
            if (!CompareExplicitDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2))
            {
                return false;
            }
            if (!CompareTypedDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2))
            {
                return false;
            }

            return true;
        }

        protected VariableSet GetVariableSetArc(VariableSet variableSetType, Variable variable)
        {
            if(variableSetType.VariableSetArcs==null)
            {
                return null;
            }
            // Returns the first arc whose To equals the variable's label by ordinal comparison, or
            // null when there is none or the arc list is null.
            return variableSetType.VariableSetArcs.FirstOrDefault(variableSet => string.Equals(variableSet.To, variable.Label, StringComparison.Ordinal));
        }

        /// <summary>
        /// finds the variables the given variable depends on
        /// </summary>
        /// <param name="variableSet"></param>
        /// <param name="thisVariableName"></param>
        /// <returns>List of variables that should be evaluated first</returns>
        public List<string> GetDependecyVariables(VariableSet variableSet, string thisVariableName)
        {
            // Each out-edge of the variable's vertex names a variable it references, as added by
            // AddEdges and AddFilterDependencies. Only direct dependencies are returned, an
            // unknown name gives an empty list, and GetVariableVals4Expression reaches indirect
            // ones by recursion.
            var thisVertex = GetVertexThisVariable(variableSet, thisVariableName);
            var dependencyVariables = new List<string>();
            if (thisVertex != null)
            {
                foreach (var edge in thisVertex.outEdges)
                {
                    dependencyVariables.Add(edge.destination.name);
                }
            }

            return dependencyVariables;
        }

        public Vertex GetVertexThisVariable(VariableSet variableSet, string thisVariableName)
        {
            // Linear scan comparing names exactly and case-sensitively; null when no vertex has
            // that name.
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
        /// is aspect covered
        /// </summary>
        /// <param name="aspect">concept, entity-identifier, location, period, unit, complete-segment, complete-scenario, non-XDT-segment, non-XDT-scenario or what we added(all)</param>
        /// <returns></returns>
        private bool IsAspectCovered(FactVariable factVariable, string aspect)
        {
            // Plain membership test: 'all' is not expanded here, which is why
            // MatchUncoveredAspectInternal tests it separately.
            if (factVariable.AspectsCoveredInFilter.Contains(aspect))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// finds out item is tuple or not
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetLocation(FactItem item)
        {
            string location = "not-tuple";

            // The concept is looked up by the fact element's namespace and local name, and only
            // the tuple substitution group yields 'tuple'.
            if (dts.GetConceptByName(item.FactElement.Name.NamespaceName, item.FactElement.Name.LocalName).SubstitutionGroup == Concept.EnumSubstitutionGroup.tuple)
            {
                location = "tuple";
            }

            return location;
        }

        protected Resource GetResource(string resourceLabel, ExtendedLink extendedLinkParent, string genLink)
        {
            // Searches every extended link of the document that holds extendedLinkParent, not only
            // that link, and returns the first resource whose label matches and, when genLink is
            // given, whose link role string equals it.
            foreach (var exLink in extendedLinkParent.ParentDocument.ExtendedLinks)
            {
                foreach (var resource in exLink.Resources) // formula resources ids
                {
                    if (resource.Label.Equals(resourceLabel))
                    {
                        if(string.IsNullOrWhiteSpace(genLink) || resource.ExtendedLinkParent.ExtendedLinkRole.ToString().Equals(genLink))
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

        protected List<Resource> GetMessageResources(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            // Collects every resource of the document with this label whose local name is message,
            // in link order; an empty list means there are none.
            return
                extendedLinkParent.ParentDocument.ExtendedLinks.SelectMany(lnk => lnk.Resources)
                .Where(res => res.Label.Equals(resourceLabel) && res.LocalName.Equals("message")).ToList();
        }

        protected static List<List<FactItem>> ConvertToList(List<IEnumerable<FactItem>> cartesianProductMembersAllClone)
        {
            // Each enumerable is materialized once with ToList, so a lazy sequence is evaluated
            // here and later reads see fixed lists.
            var conceptRelationFilterFacts = new List<List<FactItem>>();
            foreach (var enuf in cartesianProductMembersAllClone)
            {
                conceptRelationFilterFacts.Add(enuf.ToList());
            }

            return conceptRelationFilterFacts;
        }

        protected void AddVertices(Graph g)
        {
            // Adds one vertex per arc name. AddEdges and AddFilterDependencies walk these
            // vertices, so this must run first.
            foreach (var variableSet in this.VariableSetArcs)
            {
                var vertex = new Vertex(variableSet.Name);
                g.addVertex(vertex);
            }
        }

        /// <summary>
        /// Adds an edge from variableName to each vertex the filter refers to. Boolean filters
        /// recurse into their sub-filters, variable-dependent filters name their variable directly,
        /// and any other filter is searched as text for '$name'.
        /// </summary>
        private void AddFilterDependencies(string variableName, Graph g, Filter filter)
        {
            foreach (var vertex in g.vertices())
            {
                if (filter is BooleanFilter)
                {
                    var booleanFilter = filter as BooleanFilter;
                    foreach (var subFilter in booleanFilter.SubFilters)
                    {
                        AddFilterDependencies(variableName, g, subFilter);
                    }
                }
                else if (filter is VariableDependentFilter)
                {
                    var variableDependentFilter = filter as VariableDependentFilter;
                    // Equals on the vertex name, so the case must agree here, unlike the text
                    // search below.
                    if (variableDependentFilter.Variable.Equals(vertex.name))
                    {
                        g.addEdge(variableName, vertex.name);
                    }
                }
                else
                {
                    //xpath
                    string variableRegEx = "(?<=\\$)" + vertex.name + "(\\W+)";
                    // The pattern needs '$' right before the name and at least one non-word
                    // character after it, ignoring case: for vertex 'a', '$A + 1' matches, while
                    // '$ab', '$a_b' and '$a' at the very end of the text do not.
                    if (Regex.IsMatch(filter.ResourceXElement, variableRegEx, RegexOptions.IgnoreCase))
                    {
                        g.addEdge(variableName, vertex.name);
                    }
                }
            }
        }

        protected void AddEdges(Graph g)
        {
            foreach (var variableSet in this.VariableSetArcs)
            {
                // Fact variables take their dependencies from their filters, and general variables
                // from their select expression below.
                if (variableSet.Variable is FactVariable)
                {
                    var factVariable = variableSet.Variable as FactVariable;
                    foreach (var filter in factVariable.Filters)
                    {
                        AddFilterDependencies(variableSet.Name, g, filter);
                    }
                }

                if (variableSet.Variable is GeneralVariable)
                {
                    var gVar = variableSet.Variable as GeneralVariable;

                    foreach (var vertex in g.vertices())
                    {
                        // A general variable depends on any vertex whose name appears as "$name"
                        // followed by a non-word character or the end of its select expression.
                        // The match ignores case.
                        string variableRegEx = "(?<=\\$)" + vertex.name + "(\\W+|$)";
                        if (System.Text.RegularExpressions.Regex.IsMatch(gVar.Select, variableRegEx, RegexOptions.IgnoreCase))
                        {
                            // Example: select 'count($items) + $n' adds edges to items and n, but
                            // not to a vertex named item, since 's' is a word character.
                            g.addEdge(variableSet.Name, vertex.name);
                        }
                    }
                }
            }
        }

        public List<IExpressionVariable> GetListExpresssionVarsFromCartesianProduct(FactItem[] factArray, bool getNumericIfAvailable = false)
        {

            // Builds one expression variable per non-null row position, named by
            // variableNamesAsItem at the same index; null positions are skipped, so the result can
            // be shorter than the row.
            var factVars = new List<IExpressionVariable>();
            for (int x = 0; x < factArray.Length; x++)
            {
                var item = factArray[x];
                if (item != null)
                {
                    var varName = variableNamesAsItem[x];
                    // The numeric variant is used when the caller asks for numeric values, and the
                    // plain FactItem variant otherwise.
                    if(getNumericIfAvailable)
                        factVars.Add(new XPath2ExpressionVariableNumeric(varName, item, false));
                    else
                        factVars.Add(new XPath2ExpressionVariable<FactItem>(varName, item, false));
                }
            }

            return factVars;
        }

        public List<IExpressionVariable> GetVariableVals4Expression(List<string> variableNames, List<IExpressionVariable> factVars, bool getNumericIfAvailable = false)
        {
            var contextFactory = XPath2ExpressionContextFactory.Instance;
            var expressionFactory = XPath2ExpressionFactory.Instance;
            // The factory obtained from Instance receives this set's namespace map before any
            // expression is built.
            expressionFactory.Namespaces = namespaces;

            List<IExpressionVariable> vars4Expr = factVars;
            foreach (var variableSet in VariableSetArcs)
            {
                // Parameters bound by an arc are added as string atomic values without the double
                // parsing BindParameters applies, and whether or not their names appear in
                // variableNames. vars4Expr and factVars are the same list, so additions through
                // either name reach the caller's list.
                foreach (var par in Parameters)
                {
                    if (variableSet.To.Equals(par.Label))
                    {
                        factVars.Add(new XPath2ExpressionVariable<FactItem>(variableSet.Name,
                            new FactItem(new XdmAtomicValue(par.Value)), false));
                    }
                }
            }

            //variables other than fact variables will be calculated here and the order will be by dependency

            foreach (var variableSetType in VariableSetArcs)
            {
                // Only variables named in variableNames are evaluated. Arcs are visited in
                // VariableSetArcs order rather than dependency order, so dependencies are resolved
                // by the recursive call below.
                if (variableNames.Contains(variableSetType.Name))
                {
                    if (variableSetType.Variable is GeneralVariable)
                    {
                        var gVar = variableSetType.Variable as GeneralVariable;

                        var prefix = variableSetType.Name.GetPrefix();

                        var dependecyVariables = GetDependecyVariables(this, variableSetType.Name);
                        // A general variable with dependencies first has them evaluated
                        // recursively into the same list, then its select runs against the
                        // instance document's root with every binding so far; BindAsSequence is
                        // passed along with the result.
                        if (dependecyVariables?.Count > 0)
                        {
                            vars4Expr = GetVariableVals4Expression(dependecyVariables, vars4Expr);

                            var expr = expressionFactory.GetExpression(gVar.Select);
                            var xdmValue = expr.EvaluateExpression(contextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root), vars4Expr);

                            vars4Expr.Add(new XPath2ExpressionVariable<FactItem>(variableSetType.Name,
                                new FactItem(xdmValue), gVar.BindAsSequence));
                        }
                        else
                        {
                            var expr = expressionFactory.GetExpression(gVar.Select);
                            var xdmValue = expr.EvaluateExpression(contextFactory.GetExpressionContext(dts.InstanceXbrlDoc.ThisXDocument.Root),vars4Expr);

                            vars4Expr.Add(new XPath2ExpressionVariable<FactItem>(variableSetType.Name,
                                new FactItem(xdmValue), gVar.BindAsSequence));
                        }
                    }
                    else // for fact variables evaluate the filter values before evaluating other variable type
                    {
                        if (variableSetType.Variable is FactVariable)
                        {
                            var fVar = variableSetType.Variable as FactVariable;
                            var fact = factVars.FirstOrDefault(p =>
                                p.Name == variableSetType.Name) as XPath2ExpressionVariable<FactItem> ;
                            // A fact variable must already be supplied in factVars, for example by
                            // GetListExpresssionVarsFromCartesianProduct; otherwise
                            // FactVariableValueNotFound is thrown carrying the variable name.
                            if (fact == null)
                            {
                                throw new FactVariableValueNotFound("Значение факт переменной не передано " + variableSetType.Name, variableSetType.Name);
                            }

                            if (!vars4Expr.Exists(p =>
                                p.Name == variableSetType.Name))
                            {
                                vars4Expr.Add(new XPath2ExpressionVariable<FactItem>(variableSetType.Name,
                                    fact.Value, false));
                            }
                        }
                    }
                }
            }

            // add all other sequence variables calculated before
            foreach (var sequenceName in variableSequences.Keys)
            {
                if (variableNames.Contains(sequenceName))
                {
                    // The row's current binding for a sequence variable is its first item, and the
                    // sequence starting with that same item is the one expanded below.
                    var firstFactFromSeq =
                        vars4Expr.FirstOrDefault(t => t.Name == sequenceName) as XPath2ExpressionVariable<
                            FactItem>;
                    var chosenSeq = variableSequences[sequenceName].FirstOrDefault(seq => seq.Count > 0 && seq[0] == firstFactFromSeq.Value);

                    var list = new ArrayList();
                    if (!firstFactFromSeq.Value.IsFallback) // dont prefer fallback items as sequence items
                    {
                        // Only fact-element items are expanded; any other item keeps its single
                        // binding.
                        if (firstFactFromSeq.Value.IsFactElement)
                        {
                            foreach (var chosenItem in chosenSeq)
                            {
                                // When numeric values are asked for, each value is passed through
                                // TryConvertToDecimal first.
                                if (getNumericIfAvailable)
                                {
                                    list.Add(chosenItem.GetXdmValue().TryConvertToDecimal());
                                }
                                else
                                {
                                    list.Add(chosenItem.GetXdmValue());
                                }
                            }

                            var val = new XdmValue(list);

                            // Every earlier binding of the name is removed so the expression sees
                            // one sequence-bound variable: a chosen sequence [f1, f2, f3] replaces
                            // the single f1 with a three-item sequence.
                            foreach(var fnd in vars4Expr.FindAll(t => t.Name == sequenceName))
                                vars4Expr.Remove(fnd);

                            vars4Expr.Add(new XPath2ExpressionVariable<FactItem>(sequenceName, new FactItem(val), true));
                        }
                    }
                }
            }

            return vars4Expr;
        }

        internal List<IExpressionVariable> GetVariables4VariableDependentFilterExpression()
        {
            // Binds every item variable and every sequence variable as a sequence of all its
            // candidate values, independent of which cartesian row is current.
            var varsToBind = new List<IExpressionVariable>();

            foreach (var item in variableItems)
            {
                var varName = item.Key;
                var list = new ArrayList();
                foreach (var chosenItem in item.Value)
                {
                    list.Add(chosenItem.GetXdmValue());
                }

                varsToBind.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(varName, new XPath2XdmValueAdapter(new XdmValue(list)), true));
            }

            foreach (var sequence in variableSequences)
            {
                var seqName = sequence.Key;
                var prefix = seqName.GetPrefix();

                var list = new ArrayList();
                // All candidate sequences are flattened into one value, so [[f1, f2], [f3]]
                // becomes the sequence (f1, f2, f3).
                foreach (var seq in sequence.Value)
                    foreach (var chosenItem in seq)
                    {
                        list.Add(chosenItem.GetXdmValue());
                    }

                varsToBind.Add(new XPath2ExpressionVariable<XPath2XdmValueAdapter>(seqName, new XPath2XdmValueAdapter(new XdmValue(list)), true));
            }

            return varsToBind;
        }

        private bool TryGetCachedPairResult(FactItem f1, FactItem f2, FactVariable v1, FactVariable v2, out bool result)
        {
            result = false;
            Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>> d1;
            Dictionary<FactItem, Dictionary<FactVariable, bool>> d2;
            Dictionary<FactVariable, bool> d3;
            // A hit needs all four keys in this order. On a miss, result is false and so is the
            // return value, so callers must read the return value to tell a cached false from no
            // entry.
            if (
                PairsFactsSuitableDict2.TryGetValue(f1, out d1)
                && d1.TryGetValue(v1, out d2)
                && d2.TryGetValue(f2, out d3)
                && d3.TryGetValue(v2, out result)
                )
                return true;
            else
                return false;
        }

        private void SetCachedPairResult(FactItem f1, FactItem f2, FactVariable v1, FactVariable v2, bool newResult)
        {
            Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>> d1;
            Dictionary<FactItem, Dictionary<FactVariable, bool>> d2;
            Dictionary<FactVariable, bool> d3;

            // Creates each missing level on the way down, then stores or overwrites the flag, so a
            // later call with the same four keys replaces the earlier result.
            if (!PairsFactsSuitableDict2.TryGetValue(f1, out d1))
            {
                d1 = new Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>();
                PairsFactsSuitableDict2.Add(f1, d1);
            }

            if (!d1.TryGetValue(v1, out d2))
            {
                d2 = new Dictionary<FactItem, Dictionary<FactVariable, bool>>();
                d1.Add(v1, d2);
            }

            if (!d2.TryGetValue(f2, out d3))
            {
                d3 = new Dictionary<FactVariable, bool>();
                d2.Add(f2, d3);
            }

            bool result;
            if (!d3.TryGetValue(v2, out result))
            {
                d3.Add(v2, newResult);
            }
            else
            {
                d3[v2] = newResult;
            }
        }

        #endregion
    }
}
