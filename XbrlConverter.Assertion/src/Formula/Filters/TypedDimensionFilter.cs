/*
 * Filters facts by whether their context carries a typed dimension member for one configured
 * dimension, optionally also requiring an XPath test, evaluated with that member element as
 * context, to be true. Evaluation has two stages. EvaluateFilter resolves the filter's dimension
 * QName and, when the test does not depend on other fact variables, decides each fact in one pass.
 * When the test does depend on them, EvaluateFilter checks only the dimension name, and CheckMatch
 * or CheckSequence later re-run the test with the bound values of those variables. Complement
 * inverts every decision.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The Typed Dimension Filter
    /// </summary>
    public class TypedDimensionFilter : DimensionsCoverFilter
    {
        /// <summary>
        /// Captured at construction only so that DependOnFactVariableValue can analyse the test
        /// against it; the evaluation methods use their own variableSet parameter.
        /// </summary>
        VariableSet variableSet;
        /// <summary>
        /// True when there is no test attribute or the decoded test is blank. In that case any
        /// typed member of the right dimension matches.
        /// </summary>
        private readonly bool emptyTest;
        /// <summary>
        /// The dimension
        /// </summary>
        private string _dimension;
        public string Dimension
        {
            get
            {
                return _dimension;
            }
            set
            {
                _dimension = value;
            }
        }
        /// <summary>
        /// The test
        /// </summary>
        private string _test;
        public string Test
        {
            get
            {
                return _test;
            }
            set
            {
                _test = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedDimensionFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="dts">The dts.</param>
        public TypedDimensionFilter(Resource resource, VariableSet variableSet, DTS dts) : base(resource, dts)
        {
            this.variableSet = variableSet;
            // The dimension is taken from the first qname element under a dimension element
            // anywhere below the resource, matched by local names. Its text is kept as written,
            // untrimmed, and is only resolved to a namespace at evaluation time. If no such
            // element exists, _dimension stays null.
            XElement qnameElement = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (qnameElement is not null)
            {
                this._dimension = qnameElement.Value;
            }
            var attribute = resource.ResourceXElement.Attribute("test");
            if (attribute != null)
            {
                string tempTest = attribute.Value.TrimEnd().TrimStart();
                tempTest = Regex.Replace(tempTest, @"\s+", " ");
                // Whitespace is normalised before entity decoding, so a test read as "x &gt; 1"
                // becomes "x > 1".
                this._test = WebUtility.HtmlDecode(tempTest);
                emptyTest = String.IsNullOrWhiteSpace(this._test);
            }
            else
            {
                emptyTest = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [depend on fact variable value].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [depend on fact variable value]; otherwise, <c>false</c>.
        /// </value>
        private bool dependOnFactVariableValueIsSet = false;
        private bool dependOnFactVariableValue = false;
        /// <summary>
        /// Computed on first read and then cached through dependOnFactVariableValueIsSet. A null or
        /// empty test leaves it false without any analysis. Because the value is cached, assigning
        /// Test afterwards does not change it.
        /// </summary>
        public override bool DependOnFactVariableValue
        {
            get
            {
                if (dependOnFactVariableValueIsSet)
                {
                    return dependOnFactVariableValue;
                }
                if (!string.IsNullOrEmpty(this._test))
                {
                    dependOnFactVariableValue = CheckIfFilterVariableDependent(variableSet, this._test);
                }
                dependOnFactVariableValueIsSet = true;
                return dependOnFactVariableValue;
            }
        }

        /// <summary>
        /// Gets the aspect include dimension.
        /// </summary>
        /// <value>
        /// The aspect include dimension.
        /// </value>
        private List<string> aspectIncludeDimension;
        public override List<string> AspectIncludeDimension
        {
            get
            {
                if (Cover)
                {
                    // The list holding Dimension is built once and then reused, so a later change
                    // to Dimension is not reflected. Without Cover the property returns null
                    // rather than an empty list.
                    return this.aspectIncludeDimension ?? (this.aspectIncludeDimension = new List<string>() { this.Dimension });
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="itemsToFilter">The items to filter.</param>
        /// <param name="dts">The DTS.</param>
        /// <returns></returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> result = new List<FactItem>();
            DateTime methodStart = DateTime.Now;
            string variableName = GetVariableName(Label, variableSet);
            List<string> dependOnVariableList = variableSet.GetDependecyVariables(variableSet, variableName);
            // The formula namespaces are stored on the filter and set on the shared
            // XPath2ExpressionFactory instance before any test is evaluated.
            this.namespaces = dts.DtsFormula.Namespaces;
            XPath2ExpressionFactory.Instance.Namespaces = namespaces;
            bool testResult = false;
            bool match;
            // Resolves the filter's dimension QName once per call. A prefix is looked up first in
            // the linkbase document's namespace manager and then in the DTS manager, while an
            // unprefixed name takes the linkbase target namespace. For example, "dim:Region" with
            // dim bound to N becomes {N}Region.
            String filterPrefix = _dimension.GetPrefix();
            String filterLocalName = _dimension.GetLocalName();
            string expressionNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
            if (filterPrefix is not null && !filterPrefix.Equals(String.Empty))
            {
                expressionNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(filterPrefix);
                if (string.IsNullOrEmpty(expressionNamespace))
                {
                    expressionNamespace = dts.NamsepaceManager.LookupNamespace(filterPrefix);
                }
            }
            XmlQualifiedName filterXmlQualifiedName = new XmlQualifiedName(filterLocalName, expressionNamespace);
            foreach (FactItem item in itemsToFilter)
            {
                Context context = item.ContextRef;
                List<XElement> typedMembers = context.TypedMembers;
                // A fact with no typed dimension members can never match, so it is kept only in
                // complement mode.
                if (context.TypedMembers.Count == 0)
                {
                    if (Complement)
                    {
                        result.Add(item);
                    }
                }
                else
                {
                    match = false;
                    foreach (var dimXElement in context.TypedMembers)
                    {
                        // Each member's dimension attribute is resolved against the fact's own
                        // instance namespace manager, and an unprefixed name falls back to the
                        // linkbase target namespace. A missing attribute is read as an empty
                        // string.
                        string dimension = (string)dimXElement.Attribute("dimension") ?? string.Empty;
                        filterPrefix = dimension.GetPrefix();
                        filterLocalName = dimension.GetLocalName();
                        expressionNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                        if (filterPrefix is not null && !filterPrefix.Equals(String.Empty))
                        {
                            expressionNamespace = item.ParentInstance.NamespaceManager.LookupNamespace(filterPrefix);
                        }
                        XmlQualifiedName xmlQualifiedName = new XmlQualifiedName(filterLocalName, expressionNamespace);
                        // The test runs only when it is non-empty and independent of other
                        // variables, and it runs for every member before the name comparison. A
                        // variable-dependent test counts as passed here and is applied later by
                        // CheckMatch or CheckSequence.
                        if (emptyTest == false)
                        {
                            if (!DependOnFactVariableValue)
                            {
                                testResult = EvaluateExpression<bool>(_test, variableSet, dimXElement);
                            }
                            else
                            {
                                testResult = true;
                            }
                        }
                        else
                        {
                            testResult = true;
                        }
                        // The scan stops at the first member whose resolved QName equals the
                        // filter's and whose test passed.
                        if (xmlQualifiedName.Equals(filterXmlQualifiedName) && (emptyTest || DependOnFactVariableValue || testResult))
                        {
                            match = true;
                            break;
                        }
                    }
                    // Because && binds tighter than ||, a fact is kept when match differs from
                    // Complement: matched facts in normal mode, unmatched facts in complement
                    // mode.
                    if (!Complement && match || Complement && !match)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Re-applies a variable-dependent test to one candidate fact, using the values of the
        /// variables it depends on. It returns true at once for an independent filter, because
        /// EvaluateFilter has already decided those facts.
        /// </summary>
        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            //this is the filter dependent on not only the concept type fact variable
            if (!DependOnFactVariableValue)
            {
                return true;
            }

            DateTime methodStart = DateTime.Now;
            string variableName = GetVariableName(Label, variableSet);
            List<string> dependOnVariableList = variableSet.GetDependecyVariables(variableSet, variableName);
            this.namespaces = dts.DtsFormula.Namespaces;
            XPath2ExpressionFactory.Instance.Namespaces = namespaces;
            bool testResult = false;
            bool match = false;
            // This local shadows the field and is recomputed from _test with the same
            // blank-means-empty rule.
            bool emptyTest = String.IsNullOrWhiteSpace(_test);
            bool result = false;

            String filterPrefix = _dimension.GetPrefix();
            String filterLocalName = _dimension.GetLocalName();
            string expressionNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
            if (filterPrefix is not null && !filterPrefix.Equals(String.Empty))
            {
                expressionNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(filterPrefix);
                if (string.IsNullOrEmpty(expressionNamespace))
                {
                    expressionNamespace = dts.NamsepaceManager.LookupNamespace(filterPrefix);
                }
            }
            List<FactItem> tempItems = new List<FactItem>();

            // Finds the solitary fact variable that owns this filter, either directly or nested
            // inside one of its boolean filters. The filter must be reachable in one of these
            // ways, because the result's Name is read next.
            FactVariableCombinationData variableCombinationData = variableSet.solitaryFactVariable.Where(p => p.Variable.Filters.Contains(this)).FirstOrDefault();
            if (variableCombinationData is null)
            {
                variableCombinationData = variableSet.solitaryFactVariable.Where(p => p.Variable.Filters.Where(p1 => p1 is BooleanFilter).Select(p2 => p2 as BooleanFilter).Where(p3 => IsBooleanFilterContainSubfilter(p3, this)).Any()).FirstOrDefault();
            }
            // When the owning variable has recorded sequences and the candidate is a non-fallback
            // fact element heading one of them, every fact in that sequence is tested. Otherwise
            // only the candidate itself is tested.
            if (!variableSet.variableSequences.TryGetValue(variableCombinationData.Name, out List<List<FactItem>> factsList))
            {
                tempItems.Add(itemToFilter);
            }
            else if (itemToFilter != null)
            {
                // find the sequence that starts with this itemToFilter
                List<FactItem> seq = factsList.FirstOrDefault(seq => seq.Count > 0 && seq[0] == itemToFilter);
                if (seq != null && !itemToFilter.IsFallback && itemToFilter.IsFactElement)
                {
                    foreach (FactItem item in seq)
                    {
                        tempItems.Add(item);
                    }

                }
                else
                {
                    tempItems.Add(itemToFilter);
                }
            }
            else
            {
                tempItems.Add(itemToFilter);
            }
            // match is never reset between facts, so one matching fact in the sequence is enough.
            // However, any fact without typed members ends the check at once with the Complement
            // value, regardless of earlier matches.
            foreach (FactItem item in tempItems)
            {
                XmlQualifiedName xmlQualifiedName = new XmlQualifiedName(filterLocalName, expressionNamespace);
                Context context = item.ContextRef;
                List<XElement> typedMembers = context.TypedMembers;
                if (context.TypedMembers.Count == 0)
                {
                    if (Complement)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    foreach (var dimXElement in context.TypedMembers)
                    {
                        string dimension = (string)dimXElement.Attribute("dimension") ?? string.Empty;
                        string memberPrefix = dimension.GetPrefix();
                        string memberLocalName = dimension.GetLocalName();
                        string memberNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                        if (memberPrefix is not null && !memberPrefix.Equals(String.Empty))
                        {
                            memberNamespace = item.ParentInstance.NamespaceManager.LookupNamespace(memberPrefix);
                        }
                        XmlQualifiedName xmlQualifiedName2 = new XmlQualifiedName(memberLocalName, memberNamespace);
                        XPath2ExpressionFactory.Instance.Namespaces = namespaces;
                        if (!emptyTest)
                        {
                            // Unlike in EvaluateFilter, the test here also receives the dependent
                            // variable values, converted into expression variables by
                            // GetListExpresssionVarsFromCartesianProduct.
                            testResult = EvaluateExpression<bool>(_test, variableSet, dimXElement, variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues));
                        }
                        if (xmlQualifiedName2.Equals(xmlQualifiedName) && (emptyTest || testResult))
                        {
                            match = true;
                            break;
                        }
                    }
                }
            }
            // For example, in normal mode a sequence whose second fact has a typed member of the
            // filter dimension that passes the test returns true; in complement mode the same
            // sequence returns false.
            return !Complement ? match : !match;
        }

        /// <summary>
        /// Filters a whole list against one binding of the dependent variables. The list is
        /// returned unchanged when the filter does not depend on other variables or has no test.
        /// </summary>
        internal override List<FactItem> CheckSequence(VariableSet variableSet, List<FactItem> itemsToFilter, List<IExpressionVariable> dependentVariableValues)
        {
            if (!DependOnFactVariableValue || String.IsNullOrEmpty(Test))
            {
                return itemsToFilter;
            }
            string variableName = GetVariableName(Label, variableSet);
            List<string> dependOnVariableList = variableSet.GetDependecyVariables(variableSet, variableName);
            this.namespaces = dts.DtsFormula.Namespaces;
            XPath2ExpressionFactory.Instance.Namespaces = namespaces;
            bool testResult = false;
            bool emptyTest = String.IsNullOrWhiteSpace(_test);
            bool match = false;

            // Resolves the filter dimension the same way as EvaluateFilter: the linkbase prefix
            // first, then the DTS prefix, then the target namespace when there is no prefix.
            String filterPrefix = _dimension.GetPrefix();
            String filterLocalName = _dimension.GetLocalName();
            string expressionNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
            if (filterPrefix is not null && !filterPrefix.Equals(String.Empty))
            {
                expressionNamespace = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(filterPrefix);
                if (string.IsNullOrEmpty(expressionNamespace))
                {
                    expressionNamespace = dts.NamsepaceManager.LookupNamespace(filterPrefix);
                }
            }
            List<FactItem> result = new List<FactItem>();
            try
            {
                MyExtensions.GetVaribles(Test);
                XPath2ExpressionFactory.Instance.Namespaces = namespaces;
                // The test is parsed once and its variable values are resolved once from
                // dependentVariableValues, then reused for every fact and member below.
                var variableExpression = XPath2ExpressionFactory.Instance.GetExpression(this.Test);
                var variables = variableSet.GetVariableVals4Expression(variableExpression.GetExpressionVariableNames(), dependentVariableValues);
                foreach (FactItem item in itemsToFilter)
                {
                    // Fallback facts are skipped, so they are dropped from the result in both
                    // normal and complement mode.
                    if (!item.IsFallback)
                    {
                        match = false;

                        XmlQualifiedName xmlQualifiedName = new XmlQualifiedName(filterLocalName, expressionNamespace);
                        Context context = item.ContextRef;
                        List<XElement> typedMembers = context.TypedMembers;
                        // As in EvaluateFilter, a fact with no typed members survives only in
                        // complement mode.
                        if (context.TypedMembers.Count == 0)
                        {
                            if (Complement)
                            {
                                result.Add(item);
                            }
                        }
                        else
                        {
                            foreach (var dimXElement in context.TypedMembers)
                            {
                                string dimension = (string)dimXElement.Attribute("dimension") ?? string.Empty;
                                string memberPrefix = dimension.GetPrefix();
                                string memberLocalName = dimension.GetLocalName();
                                string memberNamespace = variableSet.ParentLink.ParentDocument.TargetNamespace;
                                if (memberPrefix is not null && !memberPrefix.Equals(String.Empty))
                                {
                                    memberNamespace = item.ParentInstance.NamespaceManager.LookupNamespace(memberPrefix);
                                }
                                XmlQualifiedName xmlQualifiedName2 = new XmlQualifiedName(memberLocalName, memberNamespace);
                                XPath2ExpressionFactory.Instance.Namespaces = namespaces;
                                if (!emptyTest)
                                {
                                    // If this evaluation raises the atomic-zero type error handled
                                    // below, the answer for the whole list is empty, not just for
                                    // this fact.
                                    testResult = this.EvaluateExpression<bool>(_test, variableSet, dimXElement, variables);
                                }
                                if (xmlQualifiedName2.Equals(xmlQualifiedName) && (emptyTest || testResult) )
                                {
                                    match = true;
                                    break;
                                }
                            }
                            // Same rule as in EvaluateFilter: a fact is kept when match differs
                            // from Complement.
                            if ((Complement && !match) || (!Complement && match))
                            {
                                result.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This one type error, an atomic 0 passed where a node was required, empties the
                // result; any other failure is rethrown.
                if (ex.Message.StartsWith($"The required item type of the first argument of") && ex.Message.EndsWith("the supplied value 0 is an atomic value"))
                {
                    return new List<FactItem>();
                }
                else
                {
                    throw;
                }
            }
            return result;
        }
    }
}
