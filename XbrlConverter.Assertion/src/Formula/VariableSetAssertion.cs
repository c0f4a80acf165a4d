/*
 * Reads one XBRL formula assertion from its linkbase and prepares it for evaluation, then
 * evaluates it against instance facts and reports each outcome. The constructor takes the
 * assertion's attributes and follows its arcs to find its label, severities, variables,
 * parameters, precondition, messages and filters. It looks for these arcs in the assertion's own
 * extended link and in every extended link of the same linkbase document that has a locator
 * pointing at the assertion's id. EvaluateFactVariables then narrows the instance facts and binds
 * them to fact variables in dependency order. HandleNewCombinationExpression expands each
 * combination of bound facts, checks the precondition and the test, and passes every result to
 * BuildMessage4Expression, which fills message templates and hands the result to the
 * FormulaProcessor.
 */
using log4net;
using log4net.Util;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Formula.Filters;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula
{
    /// <summary>
    /// Base for concrete assertion kinds, which implement EvaluateAssertion; ExistenceAssertion is
    /// one of them and gets extra reporting in BuildMessage4Expression.
    /// </summary>
    public abstract class VariableSetAssertion : VariableSet
    {
        /// <summary>
        /// Arcs with the satisfied-message or unsatisfied-message role, gathered from the
        /// assertion's own link and from every link that points at the assertion, in the order they
        /// are met.
        /// </summary>
        private List<Arc> assertionToMessageArcs;
        private string elementLabel;
        /// <summary>
        /// Messages to fill and report when the test evaluates to true; kept separate from
        /// MessageUnsatisfied so BuildMessage4Expression can pick a list from the outcome alone.
        /// </summary>
        private List<Message> messageSatisfied;
        /// <summary>
        /// XPath test text taken from the "test" attribute; the constructor rewrites a bare "."
        /// before anything evaluates it.
        /// </summary>
        protected string test;
        /// <summary>
        /// Fallback value for each fact variable, keyed by variable name and filled in
        /// EvaluateFactVariables; entries are added with Add, so the same name coming twice throws.
        /// </summary>
        internal Dictionary<string, XdmValue> variableFallBack;

        // Регулярные выражения для определения лишних символов "()" в выражении проверяемого условия
        private const string nodeChecksInTestRegExpr = @"\(*(((\(*(\$+\w+\-*\w*(\s*=\s*\" + "\"" + @"\w\" + "\"" + @")*))\)*))*(\s+(and|or)*)*\)*";

        // Регулярное выражение для определения переменных в арифметической операции, в результате вычисления приводимой к десятичному формату.
        // Переменные в такой операции должны иметь тип xs:decimal и не принимать значения NaN.
        private const string arifmeticExprRegEx = @"(?:\$+\w+\-*\w*)\w(?:\s*(\/|-|\*|=|\+)\s*" +
                                                        @" (?:\$+\w+\-*\w*))+";

        /// <summary>
        /// Names of the variables used in Test, plus those used in the precondition test. The list
        /// is built on the first HandleNewCombinationExpression call and reused on later calls.
        /// </summary>
        private List<string> testVars;
        /// <summary>
        /// Variable names from the precondition test, read once; they are also appended into
        /// testVars so that one lookup covers both expressions.
        /// </summary>
        private List<string> precondVars;

        /// <summary>
        /// Runs the concrete assertion kind against an instance; the shared pieces it can use are
        /// EvaluateFactVariables, HandleNewCombinationExpression and BuildMessage4Expression.
        /// </summary>
        public abstract void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor);

        public List<Arc> AssertionToMessageArcs
        {
            get
            {
                return assertionToMessageArcs;
            }
            set
            {
                assertionToMessageArcs = value;
            }
        }

        public string ElementLabel
        {
            get
            {
                return elementLabel;
            }
            set
            {
                elementLabel = value;
            }
        }

        public List<Message> MessageSatisfied
        {
            get
            {
                return messageSatisfied;
            }
            set
            {
                messageSatisfied = value;
            }
        }

        /// <summary>
        /// Both severities stay null when no severity arc is found; BuildMessage4Expression checks
        /// for null before reading them.
        /// </summary>
        public MessageSeverity MessageSatisfiedSeverity { get; set; }
        public List<Message> MessageUnsatisfied { get; set; }
        public MessageSeverity MessageUnsatisfiedSeverity { get; set; }

        public string Test
        {
            get
            {
                return test;
            }
            set
            {
                test = value;
            }
        }

        /// <summary>
        /// The base constructor runs first, so Label, Parameters, FactVariables, GeneralVariables,
        /// VariableSetArcs and GroupFilters are available here. Work then goes in a fixed order:
        /// attributes, arcs from the own link, leftover link parameters, arcs from links that point
        /// at this assertion, fact-variable filters, and finally group filters. Filters are built
        /// last because Filter.CreateFilter receives this half-built assertion and its parameters.
        /// </summary>
        protected VariableSetAssertion(Resource resourceAssertion, Dictionary<string,string> namespaces, Taxonomy.DTS _dts)
            : base(resourceAssertion, namespaces, _dts)
        {
            // These lists are created before any arc is read, because the message branches below
            // call Add and AddRange on them.
            AssertionToMessageArcs = new List<Arc>();

            MessageSatisfied = new List<Message>();
            MessageUnsatisfied = new List<Message>();

            #region Read attributes
            // Attributes are matched by local name only, so any prefix or namespace is accepted;
            // attributes with other names are ignored. An attribute that is missing leaves the
            // matching property at whatever the base set.
            foreach (XAttribute at in resourceAssertion.ResourceXElement.Attributes())
            {
                if (at.Name.LocalName.Equals("aspectModel"))
                {
                    AspectModel = at.Value;
                }
                else if (at.Name.LocalName.Equals("implicitFiltering"))
                {
                    // Boolean.Parse accepts only "true" or "false" in any letter case, with
                    // surrounding spaces allowed. Any other value, such as "1", throws and aborts
                    // the constructor.
                    ImplicitFiltering = Boolean.Parse(at.Value);
                }
                else if (at.Name.LocalName.Equals("test"))
                {
                    Test = at.Value;
                }
                else if (at.Name.LocalName.Equals("id"))
                {
                    Id = at.Value;
                }
            }
            // A test of "." alone is rewritten to compare the context item with zero. For example,
            // a context value of 5 then satisfies the test, while 0 does not.
            if (Test == ".") { Test = ". gt 0"; }
            #endregion

            // The role of the assertion's extended link, kept as a string in the base's _genLink
            // field.
            _genLink = resourceAssertion.ExtendedLinkParent.ExtendedLinkRole.ToString();

            ExtendedLink xel = resourceAssertion.ExtendedLinkParent;

            List<Resource> resources = xel.Resources;
            List<Arc> arcs = null;

            // Arcs leaving this assertion are keyed by its xlink label; when none exist, arcs
            // stays null and both this loop and the group-filter loop near the end are skipped.
            xel.DictArcs.TryGetValue(Label, out arcs);

            if (arcs != null)
            {
                foreach (Arc arc in arcs)
                {
                    ArcRole arcRole = arc.RoleType;

                    if (arcRole == ArcRole.arcRoleElementLabel)
                    {
                        // A target that is a resource in the link is used directly; otherwise only
                        // the first resource that a locator resolves to is taken. LabelAssertion
                        // is assigned even when the target is not a label, but ElementLabel
                        // changes only for "label" elements.
                        LabelAssertion = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, xel).FirstOrDefault());

                        if ((LabelAssertion?.LocalName ?? "") == "label")
                        {
                            ElementLabel = LabelAssertion.Content;
                        }
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionSatisfiedSeverity)
                    {
                        // Severity is built from the arc's locator; a later severity arc of the
                        // same role replaces an earlier one.
                        MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                    {
                        MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }

                    else if (arcRole == ArcRole.arcRoleVariableSet)
                    {
                        // A failure while building one variable arc is logged at Info level and
                        // the loop moves on to the next arc. Any VariableSet already added to
                        // VariableSetArcs before the failure stays there.
                        try
                        {
                            VariableSet vs = new VariableSet(arc, VariableSet.dts);
                            VariableSetArcs.Add(vs);

                            List<Resource> variableRes = null;
                            // Targets come from two places: resources in this link that share the
                            // arc's "to" label, and resources reached through its locators.
                            xel.DictResource.TryGetValue(arc.ToId, out variableRes);

                            if (variableRes == null)
                            {
                                variableRes = new List<Resource>();
                            }

                            // A resolved resource is added only if none already present has the
                            // same parent link and Id, so a resource reached both ways is
                            // processed once.
                            foreach (var r in GetResolvedResources(arc.ToLocators, xel))
                            {
                                if (!variableRes.Any(p => p.ExtendedLinkParent == r.ExtendedLinkParent && p.Id == r.Id))
                                {
                                    variableRes.Add(r);
                                }
                            }

                            // Each target is classed by local name. When one arc has several
                            // targets, vs.Variable ends up holding the last variable created.
                            foreach (Resource res in variableRes)
                            {
                                if (res.LocalName.Equals("parameter"))
                                {
                                    var parameter = new Parameter(res, this);

                                    #region Установка пользовательских значений для параметров
                                    // A value the user supplied for a parameter of the same name
                                    // replaces the default. When ParameterValues is null, no entry
                                    // matches, or the value is empty, Value is set to null.
                                    ParameterValue pv = VariableSet.dts.TaxonomyInfo.ParameterValues?.FirstOrDefault(s => s.Name == parameter.Name);

                                    if (pv != null && !string.IsNullOrEmpty(pv.Value))
                                    {
                                        parameter.Value = new XdmAtomicValue(pv.Value);
                                    }
                                    else
                                    {
                                        parameter.Value = null;
                                    }
                                    #endregion

                                    // Parameters reached through a variable arc are added without
                                    // a check for duplicate names; only the later loop over link
                                    // parameters checks names.
                                    Parameters.Add(parameter);

                                    vs.Variable = parameter;
                                }

                                if (res.LocalName.Equals("factVariable"))
                                {
                                    var factVariable = new FactVariable(res);

                                    FactVariables.Add(factVariable);

                                    vs.Variable = factVariable;
                                }

                                if (res.LocalName.Equals("generalVariable"))
                                {
                                    var generalVariable = new GeneralVariable(res);

                                    GeneralVariables.Add(generalVariable);
                                    vs.Variable = generalVariable;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Only the message is logged, not the stack trace, and the message is
                            // tagged with the assertion label.
                            log.Info($"f16 err {Label}\n {e.Message}");
                        }

                    }
                    else if (arcRole == ArcRole.arcRoleVariableSetPrecondition)
                    {
                        // Only one Precondition is kept; a later precondition arc replaces the
                        // earlier one, and targets with another local name are ignored.
                        Resource precondition = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, xel).FirstOrDefault());

                        if ((precondition?.LocalName ?? "") == "precondition")
                        {
                            Precondition = new Precondition(precondition);
                        }
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionSatisfiedMessage)
                    {
                        // The arc is recorded even if it leads to no message. Messages are
                        // gathered the same two ways as variables but are not deduplicated, so a
                        // resource reached both ways is added twice.
                        AssertionToMessageArcs.Add(arc);
                        List<Resource> res = null;
                        xel.DictResource.TryGetValue(arc.ToId, out res);

                        if (res == null)
                        {
                            res = new List<Resource>();
                        }

                        res = res.Concat(GetResolvedResources(arc.ToLocators, xel)).ToList();

                        // Only "message" elements are kept; other resources on the arc are dropped
                        // before Message objects are built.
                        res = res.Where(res => res.LocalName.Equals("message")).ToList();

                        if (res != null && res.Count > 0)
                            MessageSatisfied.AddRange(res.Select(res => new Message(res)));
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                    {
                        AssertionToMessageArcs.Add(arc);
                        List<Resource> res = null;
                        xel.DictResource.TryGetValue(arc.ToId, out res);

                        if (res == null)
                        {
                            res = new List<Resource>();
                        }

                        res = res.Concat(GetResolvedResources(arc.ToLocators, xel)).ToList();

                        res = res.Where(res => res.LocalName.Equals("message")).ToList();

                        if (res != null && res.Count > 0)
                            MessageUnsatisfied.AddRange(res.Select(res => new Message(res)));
                    }
                }
            }

            // Parameter resources declared in this link but not reached through any variable arc
            // are also loaded. The check is by resource label here and by parameter name below.
            foreach (Resource resParam in resources.Where(p => p.LocalName.Equals("parameter") && !Parameters.Any(r => r.ResourceName.Equals(p.Label))))
            {
                if (!Parameters.Any(r => r.ResourceName.Equals(resParam.Label)))
                {
                    Parameter parameterLocal = new Parameter(resParam, this);

                    #region Установка пользовательских значений для параметров
                    ParameterValue pv = VariableSet.dts.TaxonomyInfo.ParameterValues?.FirstOrDefault(s => s.Name == parameterLocal.Name);

                    if (pv != null && !string.IsNullOrEmpty(pv.Value))
                    {
                        parameterLocal.Value = new XdmAtomicValue(pv.Value);
                    }
                    else
                    {
                        parameterLocal.Value = null;
                    }
                    #endregion

                    if (!Parameters.Any(s => s.Name == parameterLocal.Name)) // если параметра с таким именем еще нет
                    {
                        Parameters.Add(parameterLocal);

                        // dts.Parameters is shared across the whole DTS; the first parameter
                        // registered under a name stays there, and later assertions do not replace
                        // it.
                        if (!VariableSet.dts.Parameters.Any(pp => pp.Name == parameterLocal.Name))
                        {
                            VariableSet.dts.Parameters.Add(parameterLocal);
                        }
                    }
                }
            }

            // Shared by the arc lookups in the rest of the constructor; each TryGetValue
            // overwrites it, setting it to null when a label has no arcs.
            List<Arc> arcsInAssertion = null;

            // Second pass: every extended link in the same linkbase document that has a locator
            // whose href is "#" followed by this assertion's Id. For Id "a1", that means locators
            // with href "#a1". The parent document must be a LinkbaseDocument, or the cast throws.
            foreach (ExtendedLink xeli in ((LinkbaseDocument)xel.ParentDocument).ExtendedLinks)
            {
                List<Locator> locsThisAssertion = xeli.Locators.Where(loc => loc.Href == ("#" + Id)).ToList();

                if (locsThisAssertion.Any())
                {
                    resources = xeli.Resources;

                    foreach (Locator l in locsThisAssertion)
                    {
                        // In these links the assertion appears as a locator, so its arcs are keyed
                        // by that locator's label, not by the assertion's own label.
                        xeli.DictArcs.TryGetValue(l.Label, out arcsInAssertion);

                        if (arcsInAssertion != null)
                        {
                            foreach (Arc arc in arcsInAssertion)
                            {
                                ArcRole arcRole = arc.RoleType;

                                if (arcRole == ArcRole.arcRoleElementLabel)
                                {
                                    LabelAssertion = arc.ToResource ?? GetResolvedResources(arc.ToLocators, xeli).FirstOrDefault();

                                    if ((LabelAssertion?.LocalName ?? "") == "label")
                                    {
                                        ElementLabel = LabelAssertion.Content;
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionSatisfiedSeverity)
                                {
                                    MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                                {
                                    MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }

                                else if (arcRole == ArcRole.arcRoleVariableSet)
                                {
                                    // Unlike the first pass, this branch has no try, so an
                                    // exception here leaves the constructor.
                                    VariableSet vs = new VariableSet(arc, VariableSet.dts);
                                    VariableSetArcs.Add(vs);

                                    List<Resource> variableRes = null;
                                    xeli.DictResource.TryGetValue(arc.ToId, out variableRes);

                                    if (variableRes == null)
                                    {
                                        variableRes = new List<Resource>();
                                    }

                                    // Resources found by "to" label and through locators are
                                    // simply joined; no duplicate check is made in this pass.
                                    variableRes = variableRes.Concat(GetResolvedResources(arc.ToLocators, xeli)).ToList();

                                    foreach (Resource res1 in variableRes)
                                    {
                                        if (res1.LocalName.Equals("parameter"))
                                        {
                                            var parameter = new Parameter(res1, this);

                                            #region Установка пользовательских значений для параметров
                                            ParameterValue pv = VariableSet.dts.TaxonomyInfo.ParameterValues?.FirstOrDefault(s => s.Name == parameter.Name);

                                            if (pv != null && !string.IsNullOrEmpty(pv.Value))
                                            {
                                                parameter.Value = new XdmAtomicValue(pv.Value);
                                            }
                                            else
                                            {
                                                parameter.Value = null;
                                            }
                                            #endregion

                                            Parameters.Add(parameter);

                                            vs.Variable = parameter;
                                        }

                                        if (res1.LocalName.Equals("factVariable"))
                                        {
                                            var factVariable = new FactVariable(res1);

                                            FactVariables.Add(factVariable);
                                            vs.Variable = factVariable;
                                        }

                                        if (res1.LocalName.Equals("generalVariable"))
                                        {
                                            var generalVariable = new GeneralVariable(res1);

                                            GeneralVariables.Add(generalVariable);
                                            vs.Variable = generalVariable;
                                        }
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleVariableSetPrecondition)
                                {
                                    Resource precondition = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, xeli).FirstOrDefault());

                                    if ((precondition?.LocalName ?? "") == "precondition")
                                    {
                                        Precondition = new Precondition(precondition);
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionSatisfiedMessage)
                                {
                                    AssertionToMessageArcs.Add(arc);
                                    List<Resource> res1 = null;
                                    xeli.DictResource.TryGetValue(arc.ToId, out res1);

                                    if (res1 == null)
                                    {
                                        res1 = new List<Resource>();
                                    }

                                    res1 = res1.Concat(GetResolvedResources(arc.ToLocators, xeli)).ToList();

                                    res1 = res1.Where(res => res.LocalName.Equals("message")).ToList();

                                    if (res1 != null && res1.Count > 0)
                                        MessageSatisfied.AddRange(res1.Select(res => new Message(res)));
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                                {
                                    AssertionToMessageArcs.Add(arc);
                                    List<Resource> res1 = null;
                                    xeli.DictResource.TryGetValue(arc.ToId, out res1);

                                    if (res1 == null)
                                    {
                                        res1 = new List<Resource>();
                                    }

                                    res1 = res1.Concat(GetResolvedResources(arc.ToLocators, xeli)).ToList();

                                    res1 = res1.Where(res => res.LocalName.Equals("message")).ToList();

                                    if (res1 != null && res1.Count > 0)
                                        MessageUnsatisfied.AddRange(res1.Select(res => new Message(res)));
                                }
                            }
                        }
                    }
                }
            }
            #region Построение объектов фильтров
            // Holds the id of the variable whose filters are being built, so the log can name it.
            // Each variable has its own try, so one exception does not stop filter building for
            // later variables.
            string failedFactId = "";

            try
            {
                foreach (FactVariable factVariable in FactVariables)
                {
                    try
                    {
                    failedFactId = factVariable.Id;

                    List<Arc> arc = null;

                    // Filter arcs are first looked up in the variable's own link, keyed by the
                    // variable's label.
                    factVariable.ExtLink.DictArcs.TryGetValue(factVariable.Label, out arc);

                    if (arc != null)
                    {
                        foreach (Arc a in arc)
                        {
                            if (a.RoleType == ArcRole.arcRoleVariableFilter)
                            {
                                List<Resource> filters = null;

                                factVariable.ExtLink.DictResource.TryGetValue(a.ToId, out filters);

                                if (filters == null)
                                {
                                    filters = new List<Resource>();
                                }

                                // Every target of a filter arc becomes a filter, both the
                                // resources that share its "to" label and those reached through
                                // locators.
                                filters = filters.Concat(GetResolvedResources(a.ToLocators, factVariable.ExtLink)).ToList();

                                foreach (Resource r in filters)
                                {
                                    Filter f = Filter.CreateFilter(a, r, this, VariableSet.dts, factVariable);
                                    // The arc is added once per filter, so Filters and
                                    // VariableFilterArcs stay the same length, and the arc for
                                    // Filters[i] is always VariableFilterArcs[i].
                                    factVariable.Filters.Add(f);
                                    factVariable.VariableFilterArcs.Add(a);
                                }
                            }
                        }
                    }

                    // Filters may also be attached in other links through locators that point at
                    // the variable; for Id "v1" this looks for href "#v1" in every link of the
                    // assertion's linkbase document.
                    string hrefOfVariableLocators = "#" + factVariable.Id;

                    foreach (ExtendedLink xeli in ((LinkbaseDocument)xel.ParentDocument).ExtendedLinks)
                    {
                        List<Locator> locsFvFilters = xeli.Locators.Where(loc => loc.Href == hrefOfVariableLocators).ToList();

                        if (locsFvFilters.Any())
                        {
                            foreach (Locator l in locsFvFilters)
                            {
                                xeli.DictArcs.TryGetValue(l.Label, out arcsInAssertion);

                                if (arcsInAssertion != null)
                                {
                                    foreach (Arc a in arcsInAssertion)
                                    {
                                        if (a.RoleType == ArcRole.arcRoleVariableFilter)
                                        {
                                            List<Resource> filters = null;

                                            xeli.DictResource.TryGetValue(a.ToId, out filters);

                                            if (filters == null)
                                            {
                                                filters = new List<Resource>();
                                            }

                                            filters = filters.Concat(GetResolvedResources(a.ToLocators, xeli)).ToList();

                                            foreach (Resource r in filters)
                                            {
                                                Filter f = Filter.CreateFilter(a, r, this, VariableSet.dts, factVariable);
                                                factVariable.Filters.Add(f);
                                                factVariable.VariableFilterArcs.Add(a);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                    }
                    catch (Exception e)
                    {
                        log.Info($"FactVariable build {Label} FactId={failedFactId}\n {e.Message}");
                    }
                }
            }
            catch (Exception e)
            {
                log.Info($"FactVariable build {Label} FactId={failedFactId}\n {e.Message}");
            }
            #endregion

            #region Построение групповых (общих) фильтров
            // Group filters apply to the whole set of variables. Each arc contributes only its
            // first target, unlike fact-variable filters, which take every target. No fact
            // variable is passed to CreateFilter.
            if (arcs != null)
            {
                foreach (Arc a in arcs)
                {
                    if (a.RoleType == ArcRole.arcRoleVariableSetFilter)
                    {
                        Resource filter = (a.ToResource ?? GetResolvedResources(a.ToLocators, xel).FirstOrDefault());

                        if (filter != null)
                        {
                            GroupFilters.Add(Filter.CreateFilter(a, filter, this, VariableSet.dts, null));
                        }
                    }
                }
            }

            // Group-filter arcs are also gathered from links that point at this assertion, in the
            // same way as the second arc pass above.
            foreach (ExtendedLink xeli in ((LinkbaseDocument)xel.ParentDocument).ExtendedLinks)
            {
                List<Locator> locsThisAssertion = xeli.Locators.Where(loc => loc.Href == ("#" + Id)).ToList();

                if (locsThisAssertion.Any())
                {
                    foreach (Locator l in locsThisAssertion)
                    {
                        xeli.DictArcs.TryGetValue(l.Label, out arcsInAssertion);

                        if (arcsInAssertion != null)
                        {
                            foreach (Arc a in arcsInAssertion)
                            {
                                if (a.RoleType == ArcRole.arcRoleVariableSetFilter)
                                {
                                    Resource filter = (a.ToResource ?? GetResolvedResources(a.ToLocators, xeli).FirstOrDefault());

                                    if (filter != null)
                                    {
                                        GroupFilters.Add(Filter.CreateFilter(a, filter, this, VariableSet.dts, null));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }    // VariableSetAssertion()


        /// <summary>
        /// Binds facts to fact variables. The instance facts are narrowed first by every group
        /// filter, then by each variable's own filters, with variables taken in dependency order.
        /// Single-bound variables go into variableItems, and variables bound as a sequence are
        /// grouped into variableSequences. A variable's fallback, if any, goes into
        /// variableFallBack. A second walk over the same order assigns each fact variable a running
        /// index in the evaluation-order maps.
        /// </summary>
        internal void EvaluateFactVariables(Dictionary<string, List<FactItem>> variableItems, Dictionary<string, List<List<FactItem>>> variableSequences)
        {
            List<FactItem> facts = GetItems(InstanceDocument.Instance.Facts);
            // Group filters are applied in the order they were built, each one working on the
            // output of the one before, so they combine as an AND.
            foreach (var filter in GroupFilters) { facts = filter.EvaluateFilter(this, facts, VariableSet.dts); }

            #region Prepare execution order for vars, based on dependencies
            // The dependency graph is filled with one vertex per variable and with edges for their
            // dependencies before resolution starts.
            AddVertices(dependencyGraph);
            AddEdges(dependencyGraph);

            // Resolution starts from vertices with no incoming edges, that is, variables that
            // nothing points at.
            List<Vertex> verticesInDegreeZero = dependencyGraph.GetVerticesInDegreeZero().ToList();

            List<Vertex> graph = new List<Vertex>();
            List<Vertex> vertextSequence = new List<Vertex>();
            foreach (var item in verticesInDegreeZero)
            {
                // DependencyResolve appends vertices to graph in resolution order; both loops
                // below walk graph in that order.
                dependencyGraph.DependencyResolve(item, ref graph, ref vertextSequence);
            }

            int j = 0;
            Dictionary<Vertex, Tuple<List<FactItem>, FactVariable>> itemsAndVariableByVertex = new();

            foreach (var item in graph)
            {
                // Vertices are looked up by name; parameters and general variables are not
                // FactVariable, so they get no facts and no order index.
                Variable variable = GetVariable(item.name, this);

                if (variable is FactVariable)
                {
                    FactVariable fvar = (variable as FactVariable);

                    List<FactItem> factVariableItems = FilteringFacts(this, variable as FactVariable, facts);

                    itemsAndVariableByVertex.Add(item, new Tuple<List<FactItem>, FactVariable>(factVariableItems, fvar));

                    // The vertex weight records how many facts the variable matched after
                    // filtering.
                    item.myWeight = factVariableItems.Count;

                    if (!fvar.BindAsSequence)
                    {
                        // When the same name comes twice, the first binding is kept here; sequence
                        // bindings use Add and would throw on a repeated name.
                        if (!variableItems.ContainsKey(item.name))
                        {
                            variableItems.Add(item.name, factVariableItems);
                        }
                    }
                    else
                    {
                        List<List<FactItem>> sequences = new();
                        EvaluateSourceSequence(fvar, factVariableItems, sequences);
                        variableSequences.Add(item.name, sequences);
                    }

                    // Fallback rules: the text "()" gives the empty sequence; otherwise a parsed
                    // FallbackValue is used as an atomic value; otherwise the fallback text is
                    // evaluated as XPath against the instance root with no variables, and the
                    // string result is wrapped.
                    if (!string.IsNullOrEmpty(fvar.FallbackString))
                    {
                        if (fvar.FallbackString == "()")
                        {
                            variableFallBack.Add(item.name, Saxon.Api.XdmEmptySequence.INSTANCE);
                        }
                        else if (fvar.FallbackValue != null)
                        {
                            variableFallBack.Add(item.name, new XdmAtomicValue(fvar.FallbackValue.Value));
                        }
                        else
                        {
                            XbrlConverter.Assertion.Expression.IExpressionContextFactory xpath2ExpressionContextFactory = XbrlConverter.Assertion.Expression.XPath2ExpressionContextFactory.Instance;
                            XbrlConverter.Assertion.Expression.IExpressionFactory xpath2ExpressionFactory = XbrlConverter.Assertion.Expression.XPath2ExpressionFactory.Instance;
                            string ret = xpath2ExpressionFactory.GetExpression(fvar.FallbackString, "").EvaluateExpression<string>(xpath2ExpressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), new List<IExpressionVariable>());

                            variableFallBack.Add(item.name, new XdmAtomicValue(ret));
                        }
                    }
                }
            }

            // The two parameters are bound to new, empty dictionaries; the caller's dictionaries
            // keep what the first loop added.
            variableItems = new Dictionary<string, List<FactItem>>();
            variableSequences = new Dictionary<string, List<List<FactItem>>>();

            foreach (var item in graph)
            {
                if (itemsAndVariableByVertex.ContainsKey(item))
                {
                    Tuple<List<FactItem>, FactVariable> itemsAndVariable = itemsAndVariableByVertex[item];
                    List<FactItem> items = itemsAndVariable.Item1;
                    FactVariable fVar = itemsAndVariable.Item2;

                    if (!fVar.BindAsSequence)
                    {
                        variableItems.Add(item.name, items);
                        // j counts single and sequence variables together. For the order x
                        // (single), s (sequence), y (single), this gives
                        // variableItemsEvaluationOrders {0: x, 2: y} and
                        // variableSequencesEvaluationOrders {1: s}.
                        variableItemsEvaluationOrders.Add(j, item.name);
                    }
                    else
                    {
                        List<List<FactItem>> sequences = new();
                        EvaluateSourceSequence(fVar, items, sequences);
                        variableSequences.Add(item.name, sequences);
                        variableSequencesEvaluationOrders.Add(j, item.name);
                    }

                    j++;
                }
            }
            #endregion
        }

        /// <summary>
        /// Splits a sequence-bound variable's facts into groups that match on all aspects the
        /// filters leave uncovered. When the covered aspects include "all", every fact forms one
        /// group. An empty input adds no group.
        /// </summary>
        private void EvaluateSourceSequence(FactVariable factVariable, List<FactItem> factVariableItems,
                                            List<List<FactItem>> sequences)
        {
            if (factVariable.AspectsCoveredInFilter.Contains("all"))
            {
                sequences.Add(factVariableItems);
                return;
            }

            List<FactItem> fs = factVariableItems;

            // A greedy split: the first remaining fact is used as the key, every other fact is
            // compared with it alone, matches join its group, and the rest carry on. For facts A,
            // B, C where only B matches A, the groups are [A, B] and then [C]. Each pass removes
            // at least the key, so the loop ends, and each fact lands in exactly one group.
            while (fs.Count > 0)
            {
                FactItem first = fs[0];
                List<FactItem> notMatched = new List<FactItem>();
                List<FactItem> matched = new List<FactItem>{first};

                foreach (var f in fs)
                {
                    if (first != f)
                    {
                        if (GetFactAspectsChecker(factVariable, factVariable).MatchUncoveredAspect(first, f))
                        {
                            matched.Add(f);
                        }
                        else
                        {
                            notMatched.Add(f);
                        }
                    }
                }

                sequences.Add(matched);
                fs = notMatched;
            }
        }

        /// <summary>
        /// Fills one logged variable entry from the fact it used. The entry gets a label role,
        /// concept and context data, a printable value and the unit name, and is then appended to
        /// the result.
        /// </summary>
        private void AddVariableInfoToEvaluationResult(AssertionEvaluationResult evaluationResult, LogAssertionVariableData currentVariable,
                                                        FactItem usedFact)
        {
            // The standard label role is the default; facts with no context, forever periods or
            // duration periods keep it.
            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";

            if (usedFact.ContextRef != null)
            {
                if (usedFact.ContextRef.IsForeverPeriod)
                {
                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";
                }
                else if (usedFact.ContextRef.IsDurationPeriod)
                {
                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";
                }
                else if (usedFact.ContextRef.IsInstantPeriod)
                {
                    // Find out relation to filters using factVariableSetArcs. 
                    // factVariables will have proper filters and variableObjectRefPairs can be used to find matching variable names.
                    // Then, we can iterate filters of each factVariable.
                    // Then based on the filters, we can set above labelRole correctly.

                    foreach (VariableSet varSet in VariableSetArcs)
                    {
                        // For an instant fact, the variable arc with the same name leads to the
                        // fact variable whose label is that arc's target. The filters of that
                        // variable then decide between the period-start and period-end label
                        // roles.
                        if (varSet.Name == currentVariable.VariableName)
                        {
                            foreach (FactVariable factVariableLocal in FactVariables)
                            {
                                if (factVariableLocal.Label == varSet.To)
                                {
                                    foreach (Filter filter in factVariableLocal.Filters)
                                    {
                                        if (filter is InstantDurationFilter)
                                        {
                                            // An instant-duration filter with a start or end
                                            // boundary sets the matching role. Any other boundary
                                            // keeps the current role.
                                            switch (((InstantDurationFilter)filter).Boundary)
                                            {
                                                case "start":
                                                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                                    break;

                                                case "end":
                                                    currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                                    break;
                                            }

                                            // Scanning stops at the first instant-duration filter,
                                            // whatever its boundary. Period-start and period-end
                                            // filters do not stop the scan, so the last of them
                                            // wins.
                                            break;
                                        }
                                        else if (filter is PeriodStartFilter)
                                        {
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                        }
                                        else if (filter is PeriodEndFilter)
                                        {
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                        }
                                    }

                                    break;
                                }
                            }

                            break;
                        }
                    }
                }
            }

            currentVariable.Concept.LoadData(usedFact.Concept);
            currentVariable.Context.LoadData(usedFact.ContextRef);

            try
            {
                if (!usedFact.IsFallback)
                {
                    // For a fact that is not a fallback, the first node of its XDM value gives the
                    // string. A null string, or the empty-sequence type name, is shown as empty.
                    string xdmValue = usedFact.GetXdmValue().GetEnumerator().GetFirst<XdmNode>().GetStringValue();
                    currentVariable.Value = (xdmValue == null || xdmValue == "Saxon.Api.XdmEmptySequence") ? "" : xdmValue;
                }
                else
                {
                    string xdmValue = usedFact.Value;

                    if (xdmValue == null || xdmValue == "Saxon.Api.XdmEmptySequence")
                    {
                        currentVariable.Value = "";
                    }
                    else if (xdmValue == "Saxon.Api.XdmValue" && usedFact.GetXdmValue().GetList().Count > 0)
                    {
                        // A fallback that holds a multi-item value is joined with commas. Items a
                        // and b build ",a,b", and Substring(1) drops the leading comma to give
                        // "a,b".
                        string combinedXdmValue = "";
                        foreach (XdmItem item in usedFact.GetXdmValue().GetList())
                        {
                            combinedXdmValue += $",{item}";
                        }

                        currentVariable.Value = combinedXdmValue.Substring(1);
                    }
                    else
                    {
                        currentVariable.Value = xdmValue;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the value is logged as an error, and the raw Value
                // string is used instead.
                log.Error($"Ошибка получения значения из {usedFact.Value}", e);
                currentVariable.Value = usedFact.Value;
            }
            currentVariable.UnitName = usedFact.UnitRefName;

            evaluationResult.Variables.Add(currentVariable);
        }

        private HashSet<string> GetVarsInArifmetciExpression(string test)
        {
            return new HashSet<string>();
        }

        private bool GetNumericIfAvailable(string test)
        {
            return false;
        }

        /// <summary>
        /// Evaluates the assertion for one combination of facts. A single fact may hold several
        /// items, and each item then yields its own row of variables. Each row is checked against
        /// the precondition and then the test, and its result is reported. k counts the rows that
        /// passed the precondition; it is passed by reference so the count continues across calls
        /// and is shown in log properties. The method returns false at the first exception, after
        /// counting the assertion as not satisfied; otherwise it returns true.
        /// </summary>
        protected bool HandleNewCombinationExpression(FormulaProcessor formulaProcessor, ref int k, FactItem[] usedFacts)
        {
            IExpressionContextFactory xpath2ExpressionContextFactory = XPath2ExpressionContextFactory.Instance;

            IExpressionFactory xpath2ExpressionFactory = XPath2ExpressionFactory.Instance;

            // The shared factory is given this assertion's namespace prefixes before any
            // expression is parsed.
            xpath2ExpressionFactory.Namespaces = namespaces;

            bool getNumericIfAvailable4Precondition = false;
            bool getNumericIfAvailable4Assertion = false;

            HashSet<string> varsInArifmeticExpressionPrecondition = new();
            HashSet<string> varsInArifmeticExpressionAssertion = new();

            // The test's variable names are read only once per instance. Precondition names are
            // appended to the same list, so bindings are gathered for both expressions at once.
            if (testVars == null)
            {
                // testVars формируются однократно
                testVars = Test.GetVaribles();

                if (Precondition != null && precondVars == null)
                {
                    // precondVars формируются однократно
                    precondVars = Precondition.Test.GetVaribles();
                    testVars.AddRange(precondVars);
                }
            }

            //  cartesian product list
            List<List<IExpressionVariable>> cartesianVariableEvaluator = new();
            // Starts the product with a single empty row, so that the first variable has something
            // to be appended to.
            cartesianVariableEvaluator.Add(new());

            // The facts of this combination are turned into expression variables, and then only
            // those named in testVars are used.
            List<IExpressionVariable> listExpresssionVars = GetListExpresssionVarsFromCartesianProduct(usedFacts, false);

            foreach (IExpressionVariable expressionVariable in GetVariableVals4Expression(testVars, listExpresssionVars, false))
            {
                if (!expressionVariable.BindAsSequence)
                {
                    if (expressionVariable is XPath2ExpressionVariable<FactItem> expressionVariable1)
                    {
                        XdmValue value = expressionVariable1.Value.GetXdmValue();

                        // A single-bound fact variable whose value has several items multiplies
                        // the rows. Each existing row is copied once per item, with a new FactItem
                        // wrapping that item. Two rows and a variable with three items give six
                        // rows. Values with zero or one item, sequence-bound variables and other
                        // kinds of variable are appended to every row unchanged.
                        if (value.Count > 1)
                        {
                            // The rows are copied aside because the list is cleared and refilled
                            // while they are being read.
                            var temp = new List<List<IExpressionVariable>>(cartesianVariableEvaluator);
                            cartesianVariableEvaluator.Clear();

                            foreach (var item in temp)
                            {
                                var enumerator = value.GetEnumerator();

                                while (enumerator.MoveNext())
                                {
                                    if (enumerator.Current is XdmItem xdmItem)
                                    {
                                        List<IExpressionVariable> newItem = new List<IExpressionVariable>(item);

                                        newItem.Add(new XPath2ExpressionVariable<FactItem>(expressionVariable.Name, new FactItem(xdmItem), expressionVariable.BindAsSequence));

                                        cartesianVariableEvaluator.Add(newItem);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (List<IExpressionVariable> item in cartesianVariableEvaluator)
                            {
                                item.Add(expressionVariable);
                            }
                        }
                    }
                    else
                    {
                        foreach (List<IExpressionVariable> item in cartesianVariableEvaluator)
                        {
                            item.Add(expressionVariable);
                        }
                    }
                }
                else
                {
                    foreach (List<IExpressionVariable> item in cartesianVariableEvaluator)
                    {
                        item.Add(expressionVariable);
                    }
                }
            }

            foreach (List<IExpressionVariable> variableEvaluator in cartesianVariableEvaluator)
            {
                // With no precondition, every row goes on to the test.
                bool preconditionEvaluationResult = true;

                if (Precondition != null)
                {
                    try
                    {
                        // log4net global properties label every log line written during this
                        // evaluation with the assertion id and counter; the precondition and the
                        // test get distinct labels.
                        GlobalContext.Properties["assertionId"] = $"{Id} (precondition {k})";

                        IExpression expression = xpath2ExpressionFactory.GetExpression(Precondition.Test, "");

                        varsInArifmeticExpressionPrecondition = GetVarsInArifmetciExpression(Precondition.Test);
                        getNumericIfAvailable4Precondition = GetNumericIfAvailable(Precondition.Test);

                        List<IExpressionVariable> factTestVars = variableEvaluator;

                        // Because && binds tighter than ||, a variable is kept unchanged if it is
                        // already numeric, if it does not wrap a FactItem, or if numeric values
                        // were not asked for and its name is not in the arithmetic set. Every
                        // other variable is rewrapped as a numeric variable.
                        if (getNumericIfAvailable4Precondition || varsInArifmeticExpressionPrecondition.Count > 0)
                        {
                            factTestVars = (from p in factTestVars
                                            select (p is XPath2ExpressionVariableNumeric
                                                || !(p is XPath2ExpressionVariable<FactItem>)
                                                || !getNumericIfAvailable4Precondition
                                                && !varsInArifmeticExpressionPrecondition.Contains(p.Name)
                                                        ? p
                                                        : new XPath2ExpressionVariableNumeric(p.Name,
                                                                                        ((XPath2ExpressionVariable<FactItem>)p).Value,
                                                                                        p.BindAsSequence,
                                                                                        varsInArifmeticExpressionPrecondition.Count > 0)))
                                                .ToList();

                            // Sequence-bound variables are then converted item by item to
                            // decimals.
                            factTestVars = GetVarsWithNumericSequences(factTestVars);
                        }

                        // The precondition is evaluated with the instance root as context and the
                        // current row as variables.
                        preconditionEvaluationResult = expression.EvaluateExpression<bool>(xpath2ExpressionContextFactory.
                                                            GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), factTestVars);
                    }
                    catch (Exception e)
                    {
                        // An exception ends the whole call; the remaining rows are not evaluated,
                        // and the assertion is counted once as not satisfied.
                        GlobalContext.Properties["satisfied"] = "Exception";

                        formulaProcessor.LogAssertionException(this, e, $"Assertion:{Precondition.Test} \n message:{e.Message}");
                        formulaProcessor.assertionsNotSatisfied++;
                        return false;
                    }
                }

                bool evaluateResult = false;

                // A row that fails the precondition produces no result and no message, changes no
                // counter, and does not advance k.
                if (preconditionEvaluationResult)
                {
                    GlobalContext.Properties["assertionId"] = $"{Id} (evaluation {k})";

                    try
                    {
                        varsInArifmeticExpressionAssertion = GetVarsInArifmetciExpression(Test);
                        getNumericIfAvailable4Assertion = GetNumericIfAvailable(Test);

                        // The test is parsed again for each row, using the factory and namespaces
                        // set up above.
                        IExpression expression = xpath2ExpressionFactory.GetExpression(Test, "");

                        List<IExpressionVariable> factTestVars = variableEvaluator;

                        if (getNumericIfAvailable4Assertion || varsInArifmeticExpressionAssertion.Count > 0)
                        {
                            factTestVars = (from p in factTestVars
                                            select (p is XPath2ExpressionVariableNumeric || !(p is XPath2ExpressionVariable<FactItem>)
                                                    || !getNumericIfAvailable4Assertion
                                                    && !varsInArifmeticExpressionAssertion.Contains(p.Name)
                                                            ? p
                                                            : new XPath2ExpressionVariableNumeric(p.Name,
                                                                                            ((XPath2ExpressionVariable<FactItem>)p).Value,
                                                                                            p.BindAsSequence,
                                                                                            varsInArifmeticExpressionAssertion.Count > 0)))
                                                .ToList();

                            factTestVars = GetVarsWithNumericSequences(factTestVars);
                        }

                        evaluateResult = expression.EvaluateExpression<bool>(xpath2ExpressionContextFactory.
                                                            GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), factTestVars);
                    }
                    catch (Exception e)
                    {
                        GlobalContext.Properties["satisfied"] = "Exception";

                        formulaProcessor.LogAssertionException(this, e, $"Assertion:{Test} \n message:{e.Message}");
                        formulaProcessor.assertionsNotSatisfied++;
                        return false;
                    }

                    // Each row that passed the precondition is reported with its own variables, so
                    // one combination of facts can give several results.
                    BuildMessage4Expression(evaluateResult, formulaProcessor, variableEvaluator);

                    k++;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the list in the same order. Each sequence-bound variable is replaced by a
        /// numeric variable over the decimal conversions of its items. Other variables are passed
        /// through as they are.
        /// </summary>
        private List<IExpressionVariable> GetVarsWithNumericSequences(List<IExpressionVariable> vars)
        {
            // Конвертируем sequence переменные в numeric
            var factTestVars = new List<IExpressionVariable>();

            foreach (IExpressionVariable factTestVar in vars)
            {
                if (factTestVar.BindAsSequence)
                {
                    List<XdmItem> newSequence = new ();

                    foreach (XdmValue xdmItem in factTestVar.GetXdmValue())
                    {
                        if (xdmItem != null)
                        {
                            // Items are converted one by one; any item that is null is skipped.
                            newSequence.AddRange(xdmItem.TryConvertToDecimal(factTestVar.BindAsSequence, true));
                        }
                    }

                    FactItem bindSequence = new FactItem(new XdmValue(newSequence));

                    factTestVars.Add(new XPath2ExpressionVariableNumeric(factTestVar.Name, bindSequence, factTestVar.BindAsSequence, false));
                }
                else
                {
                    factTestVars.Add(factTestVar);
                }
            }

            return factTestVars;
        }

        /// <summary>
        /// Turns one evaluation into an AssertionEvaluationResult. The outcome chooses which
        /// counter rises, which severity and message list apply, and what goes into the log
        /// property "satisfied". Messages are filled with the row's variables. The variables and
        /// their facts are recorded, and the result is handed to the FormulaProcessor.
        /// </summary>
        protected void BuildMessage4Expression(bool evaluateResult, FormulaProcessor formulaProcessor,
                                                List<IExpressionVariable> factVars)
        {
            AssertionEvaluationResult assertionEvaluationResult = new();
            assertionEvaluationResult.Test = Test;
            assertionEvaluationResult.IsSatisfied = evaluateResult;

            List<Message> messages = null;
            MessageSeverity severity = null;

            if (evaluateResult)
            {
                GlobalContext.Properties["satisfied"] = "yes";
                formulaProcessor.assertionsSatisfied++;
                severity = MessageSatisfiedSeverity;
                messages = MessageSatisfied;
            }
            else
            {
                GlobalContext.Properties["satisfied"] = "no";
                formulaProcessor.assertionsNotSatisfied++;
                // A single unsatisfied result marks the whole DTS as failing formula validation;
                // nothing in this class sets it back to true.
                VariableSet.dts.ValidatedFormula = false;
                severity = MessageUnsatisfiedSeverity;
                messages = MessageUnsatisfied;
            }

            // With no severity arc for this outcome, the severity id and title are left unset.
            if (severity != null)
            {
                assertionEvaluationResult.TaxonomySeverityId = severity.HrefResourceId;
                assertionEvaluationResult.TaxonomySeverityTitle = severity.Title;
            }

            if (messages != null)
            {
                // Each message of the chosen list becomes one taxonomy message with its role and
                // language. Null entries are skipped.
                foreach (Message m in messages)
                {
                    if (m != null)
                    {
                        assertionEvaluationResult.Messages.Add(new Utilities.TaxonomyMessage()
                                                                    {
                                                                        TaxonomyMessageString = CompileMessage4Expression(m, factVars),
                                                                        MessageRoleString = m.Role,
                                                                        Lang = m.Lang
                                                                    });
                    }
                }
            }

            LogAssertionVariableData currentVariable = null;

            // Only variables backed by a FactItem are logged; others, such as parameters, do not
            // appear in the result.
            foreach (IExpressionVariable variableVal in factVars)
            {
                if (variableVal is XPath2ExpressionVariable<FactItem> xPath2Variable)
                {
                    // A sequence variable whose value can be traced back to its original facts is
                    // logged once per fact, with index names. For a variable s with two facts,
                    // this gives entries "s[0]" and "s[1]".
                    if (variableSequences.Keys.Contains(variableVal.Name)
                        && factXdmArrayToOriginalSequenceFacts.TryGetValue(xPath2Variable.Value, out List<FactItem> sequenceFacts))
                    {
                        for (int i = 0; i < sequenceFacts.Count; i++)
                        {
                            currentVariable = new LogAssertionVariableData { VariableName = $"{variableVal.Name}[{i}]" };
                            AddVariableInfoToEvaluationResult(assertionEvaluationResult, currentVariable, sequenceFacts[i]);
                        }
                    }
                    else
                    {
                        currentVariable = new LogAssertionVariableData { VariableName = variableVal.Name };
                        AddVariableInfoToEvaluationResult(assertionEvaluationResult, currentVariable, xPath2Variable.Value);
                    }
                }
            }

            // For existence assertions, an entry is also added for every concept name listed in
            // any concept-name filter of the fact variables. These entries carry the name only,
            // with no value or context.
            if (this is ExistenceAssertion)
            {
                foreach (FactVariable factVariable in FactVariables)
                {
                    foreach (Filter filter in factVariable.Filters)
                    {
                        if (filter is ConceptNameFilter conceptNameFilter)
                        {
                            foreach (string name in conceptNameFilter.ConceptNameValues)
                            {
                                currentVariable = new LogAssertionVariableData { VariableName = name };
                                assertionEvaluationResult.Variables.Add(currentVariable);
                            }
                        }
                    }
                }
            }

            // The FormulaProcessor receives one result per call, including its messages and
            // variables.
            formulaProcessor.LogAssertionEvaluationResult(this, assertionEvaluationResult);
        }

        /// <summary>
        /// Fills a message template. Each brace-delimited part is evaluated as XPath with the
        /// variables it names, taken from factVars. The result replaces every occurrence of that
        /// part's text. With $a bound to 5, "Total {$a} differs" becomes "Total 5 differs".
        /// </summary>
        internal string CompileMessage4Expression(Message assertionMessage, List<IExpressionVariable> factVars)
        {
            IExpressionContextFactory xpath2ExpressionContextFactory = XPath2ExpressionContextFactory.Instance;

            IExpressionFactory xpath2ExpressionFactory = XPath2ExpressionFactory.Instance;

            xpath2ExpressionFactory.Namespaces = namespaces;

            // Matches are found in the original template, so replacing earlier parts does not
            // shift or hide later matches.
            string assertMessage = assertionMessage.Content;
            // match all {} without max expansion
            for (Match mRec = Regex.Match(assertMessage, @"\{[^}]*\}"); mRec.Success; mRec = mRec.NextMatch())
            {
                // Every brace inside the match is removed, not just the outer pair. Because a
                // match stops at the first closing brace, "{x{y}" yields the expression "xy".
                string mRecExpr = mRec.Value.Replace("{", "").Replace("}", "");

                try
                {
                    IExpression xpath2Expression = xpath2ExpressionFactory.GetExpression(mRecExpr, "");

                    // Each placeholder chooses its variables from the full factVars list.
                    List<IExpressionVariable> messageVars = GetVariableVals4Expression(xpath2Expression.GetExpressionVariableNames(), factVars);

                    string strEvaluated = xpath2Expression.EvaluateExpression<string>(xpath2ExpressionContextFactory.
                                                GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), messageVars);

                    // Replace swaps every copy of the same placeholder text, so a repeated
                    // placeholder is replaced the first time; later matches of it find nothing
                    // left to replace.
                    assertMessage = assertMessage.Replace(mRec.Value, strEvaluated);
                }
                catch (Exception a)
                {
                    // A placeholder that fails to parse or evaluate is dropped from the message,
                    // and a warning is logged; the rest of the message is still built.
                    assertMessage = assertMessage.Replace(mRec.Value, "");
                    FormulaProcessor.log.Warn($"\r\n Не удалось полностью сформировать сообщение {mRecExpr}. " + a.Message);
                }
            }

            return assertMessage;
        }

        protected static Dictionary<string, HashSet<string>> exprToVarsInArifmetciExpression = new Dictionary<string, HashSet<string>>();
        protected static Dictionary<string, bool> exprToGetNumericIfAvailable = new Dictionary<string, bool>();
    }
}
