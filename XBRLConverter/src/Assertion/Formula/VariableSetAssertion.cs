/*
 * Builds an XBRL formula assertion from its linkbase resource and provides the helpers that
 * evaluate it against an instance. The constructor reads the assertion's attributes. It then
 * follows arcs from the assertion's own label, and from each locator whose href is "#" plus its id
 * in the same linkbase document, to gather the label, severities, variables, precondition and
 * messages. Only after all fact variables are known does it attach their filters and the
 * assertion's group filters. Subclasses implement EvaluateAssertion. EvaluateFactVariables binds
 * filtered facts to variables in dependency order, HandleNewCombinationExpression evaluates
 * precondition and test for one fact combination, and BuildMessage4Expression with
 * CompileMessage4Expression turn that outcome into a logged result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Saxon.Api;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula
{
    /// <summary>
    /// Base for concrete assertion kinds; holds everything read from the linkbase plus the shared
    /// evaluation steps, leaving only EvaluateAssertion to the subclass.
    /// </summary>
    public abstract class VariableSetAssertion : VariableSet
    {

        /// <summary>
        /// Text of the last arc-linked resource whose local name is "label"; stays null when no
        /// such arc exists.
        /// </summary>
        string elementLabel;
        /// <summary>
        /// Every satisfied-message and unsatisfied-message arc found in either arc pass, kept even
        /// when the arc resolves to no message resource.
        /// </summary>
        List<Arc> assertionToMessageArcs;
        List<Message> messageSatisfied;

        /// <summary>
        /// Backing field of Test; the constructor replaces a bare "." with "1 gt 0", so the stored
        /// expression may differ from the attribute text.
        /// </summary>
        protected string test;

        /// <summary>
        /// Filled by the constructor in both arc passes, in arc order.
        /// </summary>
        public List<Arc> AssertionToMessageArcs
        {
            get { return assertionToMessageArcs; }
            set { assertionToMessageArcs = value; }
        }

        /// <summary>
        /// Set only when the label arc's target has local name "label"; a later label arc
        /// overwrites an earlier one.
        /// </summary>
        public string ElementLabel
        {
            get { return elementLabel; }
            set { elementLabel = value; }
        }

        /// <summary>
        /// Messages used when the test evaluates to true; BuildMessage4Expression compiles each
        /// one.
        /// </summary>
        public List<Message> MessageSatisfied
        {
            get { return messageSatisfied; }
            set { messageSatisfied = value; }
        }

        /// <summary>
        /// Left null when no satisfied-severity arc exists; BuildMessage4Expression then sets no
        /// severity on the result.
        /// </summary>
        public MessageSeverity MessageSatisfiedSeverity { get; set; }
        public List<Message> MessageUnsatisfied { get; set; }
        public MessageSeverity MessageUnsatisfiedSeverity { get; set; }

        /// <summary>
        /// The XPath expression evaluated for each fact combination in
        /// HandleNewCombinationExpression and copied to each evaluation result.
        /// </summary>
        public string Test
        {
            get { return test; }
            set { test = value; }
        }
        /// <summary>
        /// Maps a fact variable name to its fallback value; EvaluateFactVariables adds to it with
        /// Dictionary.Add, so a name must not already be present.
        /// </summary>
        internal Dictionary<string, XdmValue> variableFallBack;


        // Constructors
        protected VariableSetAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts)
            : base(resourceAssertion, namespaces, _dts)
        {
            // The lists are created before the arc passes because both passes append to them.
            this.AssertionToMessageArcs = new List<Arc>();
            this.MessageSatisfied = new List<Message>();
            this.MessageUnsatisfied = new List<Message>();

            //1
            foreach (XAttribute att in resourceAssertion.ResourceXElement.Attributes())
            {
                
                // Attribute names are matched on local name only, so any namespace prefix is
                // ignored; an implicitFiltering value that Boolean.Parse cannot read throws out of
                // the constructor.
                if (att.Name.LocalName.Equals("aspectModel"))
                    AspectModel = att.Value;
                else if (att.Name.LocalName.Equals("implicitFiltering"))
                    ImplicitFiltering = Boolean.Parse(att.Value);
                else if (att.Name.LocalName.Equals("test"))
                    Test = att.Value;
                else if (att.Name.LocalName.Equals("id"))
                    Id = att.Value;
                
            }
            // A test of "." is rewritten to an expression that is always true, so the assertion
            // then depends only on its precondition and variable bindings.
            if (Test==".")
            {
                // For example, a test attribute of "." is stored as "1 gt 0", and each evaluated
                // combination then counts as satisfied.
                Test = "1 gt 0";
            }
            // Records the role of the extended link that contains the assertion resource.
            this._genLink = resourceAssertion.ExtendedLinkParent.ExtendedLinkRole.ToString();

            //2
            ExtendedLink parentLink = resourceAssertion.ExtendedLinkParent;

            // resources is read here but the arc handling below uses DictResource and resolved
            // locators instead.
            Dictionary<string, Resource> resources = parentLink.Resources;
            //Arcs
            List<Arc> arcs = null;

            // Arcs are keyed by their from-label; when the assertion has no outgoing arcs in its
            // own link, arcs stays null and this first pass is skipped.
            parentLink.DictArcs.TryGetValue(this.Label, out arcs);

            
            // The same arcs list is walked again after the fact-variable filters are built, to
            // pick up group filters.
            if (arcs != null)
            {
                // Each arc is dispatched on its role; roles not listed here are ignored in this
                // pass.
                ArcRole arcRole;
                foreach (Arc arc in arcs)
                {
                    
                    // Several arcs can share a role; for label, severity and precondition the last
                    // such arc wins.
                    arcRole = arc.RoleType;
                    // The target is the arc's direct resource, or the first resource its locators
                    // resolve to.
                    if (arcRole== ArcRole.arcRoleElementLabel)
                    {
                        // A null target leaves LabelAssertion null, and the null-conditional check
                        // below then skips ElementLabel.
                        this.LabelAssertion = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, parentLink).FirstOrDefault());

                        // Guards against a label arc that resolves to some other element kind.
                        if ((this.LabelAssertion?.LocalName ?? "").Equals("label"))
                        {
                            // ElementLabel takes the resource text content only after the
                            // local-name check has passed.
                            this.ElementLabel = LabelAssertion.Content;
                        }

                    }
                    else if (arcRole == ArcRole.arcRoleAssertionSatisfiedSeverity)
                    {
                        // The severity is built from the arc's locator rather than from a resolved
                        // resource.
                        this.MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                    {
                        // Mirrors the satisfied case for the severity reported when the test
                        // fails.
                        this.MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                    }
                    else if (arcRole == ArcRole.arcRoleVariableSet)
                    {
                        //A variable set can be: parameter, factVariable, generalVariable
                        try
                        {
                            // The VariableSet wrapper is added before its resources are resolved,
                            // so if resolution throws, the wrapper stays in VariableSetArcs with
                            // no Variable set.
                            VariableSet vset = new VariableSet(arc, VariableSet.dts);
                            // VariableSetArcs is later searched by Name in
                            // AddVariableInfoToEvaluationResult to map a variable to its fact
                            // variable.
                            this.VariableSetArcs.Add(vset);
                            // TryGetValue leaves this null when no local resource carries the
                            // arc's target id.
                            List<Resource> listVarSetResource = null;
                            // The list in DictResource is the link's own list, so a copy is made
                            // before the resolved locator resources are added.
                            parentLink.DictResource.TryGetValue(arc.ToId, out listVarSetResource);
                            // An empty list lets Concat below still add the locator-resolved
                            // resources.
                            if (listVarSetResource == null)
                            {
                                // Covers arcs whose target is reached only through a locator.
                                listVarSetResource = new List<Resource>();
                            }
                            // Local resources come first, then the resources reached through the
                            // arc's locators.
                            listVarSetResource = listVarSetResource.Concat(GetResolvedResources(arc.ToLocators, parentLink)).ToList();
                            // Each resource is classed by local name; one arc can yield several
                            // variables, and vset.Variable ends up as the last one matched.
                            foreach (Resource varSet in listVarSetResource)
                            {
                                // Parameters are built with a null second argument, as are the
                                // other variable kinds below.
                                if (varSet.LocalName.Equals("parameter"))
                                {
                                    // The parameter is added to the assertion's Parameters list as
                                    // well as bound to this arc's wrapper.
                                    Parameter p = new Parameter(varSet, null);
                                    Parameters.Add(p);
                                    vset.Variable = p;
                                }
                                // Fact variables collected here and in the locator pass are the
                                // ones that receive filters later in the constructor.
                                if (varSet.LocalName.Equals("factVariable"))
                                {
                                    FactVariable fv = new FactVariable(varSet, null);
                                    FactVariables.Add(fv);
                                    vset.Variable = fv;
                                }
                                // Resources of any other local name are skipped without error.
                                if (varSet.LocalName.Equals("generalVariable"))
                                {
                                    // The null is cast to string to pick one of GeneralVariable's
                                    // constructors.
                                    GeneralVariable gv = new GeneralVariable(varSet, (string)null);
                                    GeneralVariables.Add(gv);
                                    vset.Variable = gv;
                                }
                            }
                        }// try1
                        catch (Exception e)
                        {
                            // Failures are only logged at info level, so the assertion is still
                            // built, possibly with fewer variables.
                            log.Info("f16 err " + Label + "\n " + e.Message);
                        }
                    }
                    else if (arcRole == ArcRole.arcRoleVariableSetPrecondition)
                    {
                        // Only the first resolved resource is considered, and only if it is a
                        // precondition element.
                        Resource resVarSet = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, parentLink).FirstOrDefault());
                        // A precondition makes HandleNewCombinationExpression evaluate its test
                        // before the assertion test.
                        if ((resVarSet?.LocalName ?? "").Equals("precondition"))
                        {
                            //create precondition
                            this.Precondition = new Precondition(resVarSet);
                        }
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionSatisfiedMessage)
                    {
                        // The arc is recorded whether or not any message resource is found for it.
                        this.AssertionToMessageArcs.Add(arc);
                        List<Resource> resMessages = null;
                        // Message lookup follows the same local-then-locator resolution as
                        // variables.
                        parentLink.DictResource.TryGetValue(arc.ToId, out resMessages);
                        if (resMessages == null)
                        {
                            resMessages = new List<Resource>();
                        }
                        // Local resources first, then those reached through the arc's locators.
                        resMessages = resMessages.Concat(GetResolvedResources(arc.ToLocators, parentLink)).ToList();
                        // Anything that is not a message element, such as a label, is dropped
                        // before Message objects are built.
                        resMessages = resMessages.Where(res => res.LocalName.Equals("message")).ToList();
                        if (resMessages != null && resMessages.Count > 0)
                        {
                            // Messages from several arcs accumulate in arc order.
                            this.MessageSatisfied.AddRange(resMessages.Select(res => new Message(res)));
                        }
                    }
                    else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                    {
                        // Same handling as the satisfied case, but feeds MessageUnsatisfied.
                        this.AssertionToMessageArcs.Add(arc);
                        List<Resource> resMessages = null;
                        parentLink.DictResource.TryGetValue(arc.ToId, out resMessages);
                        if (resMessages == null)
                        {
                            resMessages = new List<Resource>();
                        }
                        resMessages = resMessages.Concat(GetResolvedResources(arc.ToLocators, parentLink)).ToList();

                        // Non-message resources are filtered out the same way.
                        resMessages = resMessages.Where(res => res.LocalName.Equals("message")).ToList();

                        if (resMessages != null && resMessages.Count > 0)
                        {
                            // These messages are used when the test evaluates to false.
                            this.MessageUnsatisfied.AddRange(resMessages.Select(res => new Message(res)));
                        }
                    }
                }
            }

            //3
            //5.2.2
            List<Arc> arcs2 = null;
            // Arcs can also start at locators in any extended link of the same linkbase; the
            // parent document must be a LinkbaseDocument or the cast throws.
            foreach (ExtendedLink linkParent in ((LinkbaseDocument)parentLink.ParentDocument).ExtendedLinks)
            {
                // Matching is exact string equality, so a locator href that names a file before
                // the fragment does not match; with no id attribute, "#" + null gives "#".
                List<Locator> locators = linkParent.Locators.Where(loc => loc.Href == "#" + Id).ToList();
                // Links with no locator pointing at the assertion are skipped.
                if (locators.Any())
                {
                    // resources2 is read but not used below.
                    Dictionary<string, Resource> resources2 = linkParent.Resources;
                    // Each matching locator contributes the arcs that start at its label.
                    foreach (Locator loc in locators)
                    {
                        // TryGetValue resets arcs2 to null when this locator has no outgoing arcs,
                        // so stale arcs from an earlier locator are not reused.
                        linkParent.DictArcs.TryGetValue(loc.Label, out arcs2);
                        // Only locators with outgoing arcs contribute anything.
                        if (arcs2 != null)
                        {
                            // The role dispatch repeats the first pass, but resolves targets
                            // against linkParent instead of the assertion's own link.
                            foreach (Arc arc in arcs2)
                            {
                                // Each role is handled as in the first pass.
                                ArcRole arcRole = arc.RoleType;
                                // A label found here overwrites one found in the first pass.
                                if (arcRole == ArcRole.arcRoleElementLabel)
                                {
                                    // The target is resolved against linkParent, the link holding
                                    // the locator.
                                    this.LabelAssertion = arc.ToResource ?? GetResolvedResources(arc.ToLocators, linkParent).FirstOrDefault();
                                    if ((this.LabelAssertion?.LocalName ?? "").Equals("label"))
                                    {
                                        // Replaces any ElementLabel set by the first pass.
                                        this.ElementLabel = LabelAssertion.Content;
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionSatisfiedSeverity)
                                {
                                    // Overwrites any satisfied severity found earlier.
                                    this.MessageSatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedSeverity)
                                {
                                    // Overwrites any unsatisfied severity found earlier.
                                    this.MessageUnsatisfiedSeverity = new MessageSeverity(arc.ToLocator);
                                }
                                else if (arcRole == ArcRole.arcRoleVariableSet)
                                {
                                    //A variable set can be: parameter, factVariable, generalVariable
                                    VariableSet vset = new VariableSet(arc, VariableSet.dts);
                                    // Unlike the first pass there is no try here, so an exception
                                    // in this block leaves the constructor.
                                    this.VariableSetArcs.Add(vset);
                                    List<Resource> listVarSetResource = null;
                                    // Resources are looked up in linkParent, where the arc lives.
                                    linkParent.DictResource.TryGetValue(arc.ToId, out listVarSetResource);
                                    if (listVarSetResource == null)
                                    {
                                        // Covers targets reached only through locators.
                                        listVarSetResource = new List<Resource>();
                                    }
                                    // Concat then ToList builds a new list, leaving the link's own
                                    // list untouched.
                                    listVarSetResource = listVarSetResource.Concat(GetResolvedResources(arc.ToLocators, linkParent)).ToList();

                                    // Variables found here join the same Parameters, FactVariables
                                    // and GeneralVariables lists as the first pass.
                                    foreach (Resource varSet in listVarSetResource)
                                    {
                                        // Parameters are added to Parameters and bound to this
                                        // arc's wrapper.
                                        if (varSet.LocalName.Equals("parameter"))
                                        {
                                            Parameter p = new Parameter(varSet, null);
                                            Parameters.Add(p);
                                            vset.Variable = p;
                                        }
                                        // Fact variables added here also get filters in the step
                                        // after the arc passes.
                                        if (varSet.LocalName.Equals("factVariable"))
                                        {
                                            FactVariable fv = new FactVariable(varSet, null);
                                            FactVariables.Add(fv);
                                            vset.Variable = fv;
                                        }
                                        // Other local names are ignored.
                                        if (varSet.LocalName.Equals("generalVariable"))
                                        {
                                            GeneralVariable gv = new GeneralVariable(varSet, (string)null);
                                            GeneralVariables.Add(gv);
                                            vset.Variable = gv;
                                        }
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleVariableSetPrecondition)
                                {
                                    // As in the first pass, only the first resolved resource is
                                    // checked.
                                    Resource resVarSet = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, linkParent).FirstOrDefault());
                                    // A precondition here replaces one found earlier.
                                    if ((resVarSet?.LocalName ?? "").Equals("precondition"))
                                    {
                                        //create precondition
                                        this.Precondition = new Precondition(resVarSet);
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionSatisfiedMessage)
                                {
                                    // Recorded even when no message resource resolves.
                                    this.AssertionToMessageArcs.Add(arc);
                                    List<Resource> resMessages = null;
                                    // Lookup is in the locator's own link.
                                    linkParent.DictResource.TryGetValue(arc.ToId, out resMessages);
                                    if (resMessages == null)
                                    {
                                        resMessages = new List<Resource>();
                                    }
                                    // Locator-resolved resources are appended after local ones.
                                    resMessages = resMessages.Concat(GetResolvedResources(arc.ToLocators, linkParent)).ToList();
                                    // Keeps only message elements.
                                    resMessages = resMessages.Where(res => res.LocalName.Equals("message")).ToList();
                                    if (resMessages != null && resMessages.Count > 0)
                                    {
                                        // Appended after any messages from the first pass.
                                        this.MessageSatisfied.AddRange(resMessages.Select(res => new Message(res)));
                                    }
                                }
                                else if (arcRole == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                                {
                                    // Same as the satisfied branch but for the failure case.
                                    this.AssertionToMessageArcs.Add(arc);
                                    List<Resource> resMessages = null;
                                    // Lookup is in the locator's own link.
                                    linkParent.DictResource.TryGetValue(arc.ToId, out resMessages);
                                    if (resMessages == null)
                                    {
                                        resMessages = new List<Resource>();
                                    }
                                    // Locator-resolved resources are appended after local ones.
                                    resMessages = resMessages.Concat(GetResolvedResources(arc.ToLocators, linkParent)).ToList();
                                    // Keeps only message elements.
                                    resMessages = resMessages.Where(res => res.LocalName.Equals("message")).ToList();
                                    if (resMessages != null && resMessages.Count > 0)
                                    {
                                        // Appended after any unsatisfied messages from the first
                                        // pass.
                                        this.MessageUnsatisfied.AddRange(resMessages.Select(res => new Message(res)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Updated at the start of each fact variable so either catch below can name it.
            string debugFactId = "";

            // Each fact variable has its own try, so an exception while building filters for one
            // variable does not stop filter building for the others. debugFactId shows which
            // variable was being processed.
            try
            {
                // This loop must run after both arc passes, because both add to FactVariables.
                foreach (FactVariable fv in FactVariables)
                {
                    try
                    {
                    // Set before anything that can throw, so the log names the variable that
                    // failed.
                    debugFactId = fv.Id;
                    // Filter arcs start at the fact variable's label in the link that holds the
                    // variable.
                    List<Arc> arcsV;
                    // TryGetValue leaves arcsV null when the variable has no outgoing arcs.
                    fv.ExtLink.DictArcs.TryGetValue(fv.Label, out arcsV);
                    // A fact variable with no outgoing arcs in its own link gets no filters from
                    // this step.
                    if (arcsV != null)
                    {
                        // Only variable-filter arcs are used; other roles from the variable are
                        // ignored.
                        foreach (Arc arc in arcsV)
                        {
                            // Every resource on such an arc becomes a filter, unlike group
                            // filters, which take only the first resource.
                            if (arc.RoleType == ArcRole.arcRoleVariableFilter)
                            {
                                // Resolved the same way as variables: local resources by target
                                // id, then locator targets.
                                List<Resource> resFilters = null;
                                // A null result from TryGetValue is replaced by an empty list
                                // below.
                                fv.ExtLink.DictResource.TryGetValue(arc.ToId, out resFilters);
                                if (resFilters == null)
                                {
                                    // An empty list lets the locator resources still be added.
                                    resFilters = new List<Resource>();
                                }
                                // Concat then ToList gives a new list, so the link's stored list
                                // is not changed.
                                resFilters = resFilters.Concat(GetResolvedResources(arc.ToLocators, fv.ExtLink)).ToList();

                                // Each resource becomes a filter.
                                foreach (Resource resFilter in resFilters)
                                {
                                    // The filter receives this assertion and the fact variable, so
                                    // it can read both while it is built.
                                    Filter f = Filter.CreateFilter(arc, resFilter, this, VariableSet.dts, fv);
                                    // Filters and VariableFilterArcs grow together, one arc entry
                                    // per filter, so an arc with two resources is listed twice.
                                    fv.Filters.Add(f);
                                    // Keeps the arc beside its filter, in the same order.
                                    fv.VariableFilterArcs.Add(arc);
                                }
                            }
                        }
                    }
                    // Filters can also hang off locators pointing at the variable's id anywhere in
                    // the same linkbase document.
                    string hrefOfVariableLocators = "#" + fv.Id;
                    // Repeats the locator search used for the assertion, now keyed on the fact
                    // variable.
                    foreach (ExtendedLink linkParent in ((LinkbaseDocument)parentLink.ParentDocument).ExtendedLinks)
                    {
                        // Exact match on "#" plus the fact variable id.
                        List<Locator> locators = linkParent.Locators.Where(loc => loc.Href == hrefOfVariableLocators).ToList();
                        // Links with no matching locator are skipped.
                        if (locators.Any())
                        {
                            // Each matching locator's arcs are examined.
                            foreach (Locator loc in locators)
                            {
                                // arcs2 is reused from the assertion pass; TryGetValue resets it
                                // per locator.
                                linkParent.DictArcs.TryGetValue(loc.Label, out arcs2);
                                // Skips locators without outgoing arcs.
                                if (arcs2 != null)
                                {
                                    // Only variable-filter arcs are taken.
                                    foreach (Arc arc in arcs2)
                                    {
                                        // Other roles from the variable's locator are ignored.
                                        if (arc.RoleType == ArcRole.arcRoleVariableFilter)
                                        {
                                            // The lookup is in the locator's link rather than the
                                            // variable's own link.
                                            List<Resource> resFilters = null;
                                            // Leaves resFilters null when no local resource
                                            // matches.
                                            linkParent.DictResource.TryGetValue(arc.ToId, out resFilters);
                                            if (resFilters == null)
                                            {
                                                // An empty list lets the locator resources still be
                                                // added.
                                                resFilters = new List<Resource>();
                                            }
                                            // Appends resources reached through the arc's own
                                            // locators.
                                            resFilters = resFilters.Concat(GetResolvedResources(arc.ToLocators, linkParent)).ToList();

                                            // Every resolved resource becomes a filter.
                                            foreach (Resource resFilter in resFilters)
                                            {
                                                // Built the same way as filters from the variable's
                                                // own link.
                                                Filter f = Filter.CreateFilter(arc, resFilter, this, VariableSet.dts, fv);
                                                // These are appended after the filters from the
                                                // variable's own link.
                                                fv.Filters.Add(f);
                                                // Kept in step with Filters.
                                                fv.VariableFilterArcs.Add(arc);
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
                        // Logged at info level; the loop goes on with the next fact variable.
                        log.Info("FactVariable build " + this.Label + " FactId=" + debugFactId + "\n " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only if something outside the per-variable try throws, and it stops the
                // rest of this step.
                log.Info("FactVariable build " + this.Label + " FactId=" + debugFactId + "\n " + e.Message);
            }

            //second pass creating var set filters - resource filters with arc role arcRoleVariableSetFilter
            if (arcs != null)
            {
                // Second walk of the assertion's own arcs, this time for variable-set filters
                // only.
                foreach (Arc arc in arcs)
                {

                    // Group filters apply to the whole set of facts, not to one variable.
                    if (arc.RoleType == ArcRole.arcRoleVariableSetFilter)
                    {
                        // Only the first resolved resource is used per arc.
                        Resource resFilter = (arc.ToResource ?? GetResolvedResources(arc.ToLocators, parentLink).FirstOrDefault());
                        // Arcs whose target cannot be resolved add no filter.
                        if (resFilter != null)
                        {
                            // A null fact variable marks the filter as belonging to the whole set
                            // rather than to one variable.
                            this.GroupFilters.Add(Filter.CreateFilter(arc, resFilter, this, VariableSet.dts, null));
                        }
                    }
                }
            }
            // Group filters can also start at locators pointing at the assertion id anywhere in
            // the linkbase document.
            foreach (ExtendedLink linkParent in ((LinkbaseDocument)parentLink.ParentDocument).ExtendedLinks)
            {
                // Matches "#" plus the assertion id exactly.
                List<Locator> locators = linkParent.Locators.Where(loc => loc.Href == "#" + Id).ToList();
                // Links with no matching locator are skipped.
                if (locators.Any())
                {
                    // Each matching locator's arcs are scanned.
                    foreach (Locator loc in locators)
                    {
                        // arcs2 is reset by TryGetValue for each locator.
                        linkParent.DictArcs.TryGetValue(loc.Label, out arcs2);
                        // Skips locators without outgoing arcs.
                        if (arcs2 != null)
                        {
                            // Only variable-set-filter arcs are taken.
                            foreach (Arc arc in arcs2)
                            {
                                // Other roles were already handled in the earlier locator pass.
                                if (arc.RoleType == ArcRole.arcRoleVariableSetFilter)
                                {
                                    // Target resolved against the locator's link; only the first
                                    // resource is kept.
                                    Resource resFilter = arc.ToResource ?? GetResolvedResources(arc.ToLocators, linkParent).FirstOrDefault();
                                    // Skips arcs that resolve to nothing.
                                    if (resFilter != null)
                                    {
                                        // Appended after group filters found on the assertion's
                                        // own arcs.
                                        this.GroupFilters.Add(Filter.CreateFilter(arc, resFilter, this, VariableSet.dts, null));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each concrete assertion kind defines how it combines variable bindings and reports
        /// results.
        /// </summary>
        public abstract void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor);


        // Helper methods
        internal void EvaluateFactVariables(Dictionary<string, List<FactItem>> variableItems, Dictionary<string, List<List<FactItem>>> variableSequences)
        {

            // Starts from every fact in the instance, narrowed by GetItems.
            List<FactItem> items = GetItems(InstanceDocument.Instance.Facts);

            // Group filters are applied in sequence, each taking the previous output, so the
            // result holds only facts that pass all of them.
            foreach (Filter f in GroupFilters)
            {
                // With no group filters, items stays as GetItems returned it.
                items = f.EvaluateFilter(this, items, VariableSet.dts);
            }

            DateTime evaluationStarted = DateTime.Now;
            

            // Vertices and edges are added to the shared dependencyGraph field before it is
            // resolved.
            AddVertices(this.dependencyGraph);
            AddEdges(this.dependencyGraph);

            // Resolution starts from variables with in-degree zero.
            var verticesInDegreeZero = dependencyGraph.GetVerticesInDegreeZero().ToList<Vertex>();

            // DependencyResolve appends vertices to this list in evaluation order; the next loops
            // rely on that order.
            List<Vertex> resArrVariablesWithDependencies = new List<Vertex>();
            // Receives vertices caught in a dependency cycle; it is not read further here.
            List<Vertex> varNameWithDepWithCycle = new List<Vertex>();
            // Each in-degree-zero vertex seeds one resolution walk over the graph.
            foreach (var vertex in verticesInDegreeZero)
            {
                dependencyGraph.DependencyResolve(vertex, ref resArrVariablesWithDependencies, ref varNameWithDepWithCycle);
            }

            // One counter serves both order maps, so the keys interleave: for order a (item), b
            // (sequence), c (item) the item map gets {0:a, 2:c} and the sequence map {1:b}.
            int evalCounter = 0;//to follow evaluation order
            

            // Keeps each fact variable's filtered facts by vertex so the second loop can reuse
            // them without filtering again.
            Dictionary<Vertex, Tuple<List<FactItem>, FactVariable>> allFacts = new Dictionary<Vertex, Tuple<List<FactItem>, FactVariable>>();

            // Vertices are visited in resolved dependency order.
            foreach (Vertex v in resArrVariablesWithDependencies)
            {
                // Only fact variables are bound here; parameters and general variables fall
                // through.
                Variable var = GetVariable(v.name, this);
                if (var is FactVariable)
                {
                    FactVariable fv = var as FactVariable;
                    // Applies the variable's own filters to the facts that passed the group
                    // filters.
                    List<FactItem> factVariableItems = FilteringFacts(this, var as FactVariable, items);
                    // Dictionary.Add throws if the same vertex comes up twice in the resolved
                    // list.
                    allFacts.Add(v, new Tuple<List<FactItem>, FactVariable>(factVariableItems, fv));
                    // The vertex weight becomes the number of facts that can bind to the variable.
                    v.myWeight = factVariableItems.Count;

                    // Bind-as-sequence variables go to variableSequences; the rest go to
                    // variableItems.
                    if (!fv.BindAsSequence)
                    {
                        // An existing entry is kept, so a name already present in variableItems is
                        // not overwritten.
                        if (!variableItems.ContainsKey(v.name))
                        {
                            variableItems.Add(v.name, factVariableItems);
                        }
                    }
                    else
                    {
                        List<List<FactItem>> sequencesSequence = new List<List<FactItem>>();
                        // Splits the facts into groups that agree on uncovered aspects.
                        EvaluateSourceSequence(fv, factVariableItems, sequencesSequence);
                        // Unlike the item branch, Add here throws if the name is already present.
                        variableSequences.Add(v.name, sequencesSequence);
                    }

                    // A fallback is recorded only when the variable defines one.
                    if (!string.IsNullOrEmpty(fv.FallbackString))
                    {
                        // The literal "()" means an empty sequence; any other fallback becomes a
                        // single atomic value.
                        if (fv.FallbackString == "()")
                        {
                            this.variableFallBack.Add(v.name, (XdmEmptySequence.INSTANCE));
                        }
                        else
                        {
                            // The atomic value is built from FallbackValue, not from
                            // FallbackString.
                            this.variableFallBack.Add(v.name, (new XdmAtomicValue(fv.FallbackValue)));
                        }
                    }

                }

            }


            variableItems = new Dictionary<string, List<FactItem>>();
            variableSequences = new Dictionary<string, List<List<FactItem>>>();
            // This loop records, for each fact variable in resolved order, its evaluation position
            // in variableItemsEvaluationOrders or variableSequencesEvaluationOrders.
            foreach (Vertex v in resArrVariablesWithDependencies)
            {
                // Vertices that are not fact variables have no entry and do not advance
                // evalCounter.
                if (allFacts.ContainsKey(v))
                {
                    // Reuses the facts filtered in the first loop.
                    Tuple<List<FactItem>, FactVariable> factVariableTuple = allFacts[v];

                    List<FactItem> factVariableItems = factVariableTuple.Item1;
                    FactVariable fv = factVariableTuple.Item2;
                    // Same split as the first loop between item and sequence bindings.
                    if (!fv.BindAsSequence)
                    {
                        variableItems.Add(v.name, factVariableItems);
                        // The order maps are fields, so their contents outlast this call.
                        variableItemsEvaluationOrders.Add(evalCounter, v.name);
                    }
                    else
                    {
                        List<List<FactItem>> sequencesSequence = new List<List<FactItem>>();
                        // The sequences are computed again from the stored facts.
                        EvaluateSourceSequence(fv, factVariableItems, sequencesSequence);
                        variableSequences.Add(v.name, sequencesSequence);
                        // Shares evalCounter with the item map, so each position appears in only
                        // one of the two maps.
                        variableSequencesEvaluationOrders.Add(evalCounter, v.name);
                    }

                    // Advances only after a fact variable, so positions are dense across the two
                    // maps combined.
                    evalCounter++;

                }


            }


        }

        /// <summary>
        /// Groups facts so that each group shares its uncovered aspects with its first fact,
        /// appending the groups to sequences; an empty input adds nothing.
        /// </summary>
        private void EvaluateSourceSequence(FactVariable factVariable, List<FactItem> factVariableItems, List<List<FactItem>> sequences)
        {
            // If we contain the @all aspect, then we do not repeat but process in one time...not repeating
            if (factVariable.AspectsCoveredInFilter.Contains("all"))
            {
                // The whole filtered list becomes one sequence.
                sequences.Add(factVariableItems);
                return;
            }

            // itemsOut tracks facts not yet placed in any group.
            List<FactItem> itemsOut = new List<FactItem>(factVariableItems);

            // Only the first fact is processed before the break; the remaining facts are handled
            // by recursion.
            foreach (FactItem f1 in factVariableItems)
            {
                // The group is seeded with f1, which is removed from itemsOut.
                List<FactItem> sequence = new List<FactItem> { f1 };
                itemsOut.Remove(f1);
                foreach (FactItem f2 in factVariableItems)
                {
                    // For example, with facts A, B, C where only C matches A on uncovered aspects,
                    // this call yields [A, C] and the recursion on [B] yields [B].
                    if (!ReferenceEquals(f1, f2) && MatchUncoveredAspect(f1, f2, this, factVariable, factVariable))
                    {
                        sequence.Add(f2);
                        itemsOut.Remove(f2);
                    }

                }
                // One group per call, because of the break that follows.
                sequences.Add(sequence);
                break;
            }

            // Recursion goes one level deeper for each group formed.
            if (itemsOut.Count > 0)
            {
                EvaluateSourceSequence(factVariable, itemsOut, sequences);
            }


        }
        /// <summary>
        /// Fills one variable's log entry from the fact bound to it, choosing which label role
        /// describes the fact's period.
        /// </summary>
        private void AddVariableInfoToEvaluationResult(AssertionEvaluationResult evaluationResult, LogAssertionVariableData currentVariable, FactItem usedFact)
        {
            // The standard label role is the default; only instant periods can change it below.
            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/label";

            if (usedFact.ContextRef != null)
            {
                // Forever and duration periods keep the default role.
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
                    // Finds the arc whose Name matches the logged variable, then the fact variable
                    // that arc points to, to inspect its filters.
                    foreach (VariableSet vs in this.VariableSetArcs)
                    {
                        if (vs.Name == currentVariable.VariableName)
                        {
                            foreach (FactVariable fv in this.FactVariables)
                            {
                                if (fv.Label == vs.To)
                                {
                                    foreach (Filter f in fv.Filters)
                                    {
                                        // An instant-duration filter decides the role from its
                                        // boundary and ends the scan; any other boundary value
                                        // keeps the role already set.
                                        if (f is InstantDurationFilter)
                                        {
                                            string boundary = ((InstantDurationFilter)f).Boundary;
                                            if (boundary == "start")
                                            {
                                                currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                            }
                                            else if (boundary == "end")
                                            {
                                                currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                            }
                                            // Stops at the first instant-duration filter.
                                            break;
                                        }
                                        else if (f is PeriodStartFilter)
                                        {
                                            // Period start and end filters set the role but the
                                            // scan continues, so the last such filter wins.
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                        }
                                        else if (f is PeriodEndFilter)
                                        {
                                            currentVariable.LabelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                        }
                                    }

                                    // Only the first fact variable whose label matches is
                                    // examined.
                                    break;
                                }
                            }
                            // Only the first arc whose name matches is used.
                            break;
                        }
                    }
                }
            }

            // Concept, context and value are copied from the fact whatever period branch ran.
            currentVariable.Concept.LoadData(usedFact.Concept);
            currentVariable.Context.LoadData(usedFact.ContextRef);
            currentVariable.Value = usedFact.Value;

            // The entry is appended in the order variables are visited.
            evaluationResult.Variables.Add(currentVariable);
        }
        /// <summary>
        /// Evaluates the precondition and then the test for one combination of facts, logs the
        /// outcome, and returns false only when an expression throws.
        /// </summary>
        protected bool HandleNewCombinationExpression(FormulaProcessor formulaProcessor, ref int k, FactItem[] usedFacts)
        {

            // Both factories are shared instances; setting Namespaces changes the factory used by
            // every later caller.
            IExpressionContextFactory iExpressionContextFactory = XPath2ExpressionContextFactory.Instance;
            IExpressionFactory iExpressionFactory = XPath2ExpressionFactory.Instance;
            iExpressionFactory.Namespaces = namespaces;

            // The two flags are computed separately for precondition and test text.
            bool usedVariablesContainPath = false;
            bool variablesContainPath = false;
            List<IExpressionVariable> factVars;

            // Without a precondition the test is always evaluated.
            bool conditionEvalResult = true;

            if (Precondition != null)
            {
                try
                {
                    // Tags later log lines with the assertion id and combination index.
                    log4net.GlobalContext.Properties["assertionId"] = "" + Id + " (precondition " + k + ")";
                    IExpression preCondition = iExpressionFactory.GetExpression(Precondition.Test);
                    // The flag is true only when the lowercased precondition text contains none of
                    // the four listed substrings; for example, "$a gt 0" gives true and
                    // "matches($a, 'x')" gives false.
                    usedVariablesContainPath = (!Precondition.Test.ToLower().Contains("matches") && !Precondition.Test.ToLower().Contains("/text()") && !Precondition.Test.ToLower().Contains("string(") && !Precondition.Test.ToLower().Contains("xfi:scenario("));
                    // Builds expression variables from the used facts, in the mode chosen by the
                    // flag.
                    factVars = GetListExpresssionVarsFromCartesianProduct(usedFacts, usedVariablesContainPath);
                    // Keeps only the variables that the precondition expression names.
                    List<IExpressionVariable> variablesOnCondition = GetVariableVals4Expression(preCondition.GetExpressionVariableNames(), factVars, usedVariablesContainPath);

                    // Evaluated with the root of the instance document as context.
                    conditionEvalResult = preCondition.EvaluateExpression<bool>(iExpressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), variablesOnCondition);
                }
                catch (Exception e)
                {
                    // A failing precondition counts as not satisfied, and false tells the caller
                    // that evaluation failed.
                    log4net.GlobalContext.Properties["satisfied"] = "Exception";
                    formulaProcessor.LogAssertionException(this, e, ("Assertion:" + Precondition.Test + " \n message:" + e.Message));
                    formulaProcessor.assertionsNotSatisfied ++;
                    return false;
                }
            }

            // A precondition that is false leaves this false, but no result is logged and true is
            // returned.
            bool evaluateResult = false;


            // When the precondition fails, k is not advanced and no message or counter is touched.
            if (conditionEvalResult)
            {
                // Tags log lines with the evaluation index.
                log4net.GlobalContext.Properties["assertionId"] = "" + Id + " (evaluation " + k + ")";


                try
                {

                    // Same substring rule as the precondition, applied to the assertion test.
                    variablesContainPath = (!this.Test.ToLower().Contains("matches") && !this.Test.ToLower().Contains("/text()") && !this.Test.ToLower().Contains("string(") && !this.Test.ToLower().Contains("xfi:scenario("));

                    // Variables are rebuilt for the test, since its flag may differ from the
                    // precondition's.
                    factVars = GetListExpresssionVarsFromCartesianProduct(usedFacts, variablesContainPath);


                    // The test text is compiled each time this method runs.
                    IExpression test = iExpressionFactory.GetExpression(this.Test);

                    // Keeps only the variables that the test names.
                    List<IExpressionVariable> variablesOnTest = GetVariableVals4Expression(test.GetExpressionVariableNames(), factVars, variablesContainPath);

                    // The test result decides whether the satisfied or the unsatisfied messages
                    // are used.
                    evaluateResult = test.EvaluateExpression<bool>(iExpressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), variablesOnTest);
                }
                catch (Exception e)
                {
                    // Exceptions are logged and counted as not satisfied; no evaluation result is
                    // built.
                    log4net.GlobalContext.Properties["satisfied"] = "Exception";
                    formulaProcessor.LogAssertionException(this, e, ("Assertion:" + this.Test + " \n message:" + e.Message));
                    formulaProcessor.assertionsNotSatisfied ++;

                    return false;
                }

                // After a test evaluated in the true mode, the variables are rebuilt in the false
                // mode, so messages and variable logging always use that mode.
                if (variablesContainPath)
                {
                    // to be made the variable evaluations again...
                    factVars = GetListExpresssionVarsFromCartesianProduct(usedFacts, false);

                }

                // Messages are built from factVars as it stands after the possible rebuild.
                BuildMessage4Expression(evaluateResult, formulaProcessor, factVars);

                // k counts only combinations whose test was evaluated.
                k++;
            }

            return true;
        }
        protected void BuildMessage4Expression(bool evaluateResult, FormulaProcessor formulaProcessor, List<IExpressionVariable> factVars)
        {
            // Collects the test, outcome, severity, compiled messages and variable data for one
            // combination.
            AssertionEvaluationResult evaluationResult = new AssertionEvaluationResult();
            List<Message> messageToWorkWith = null;
            MessageSeverity messageSeverityToWorkWith = null;

            evaluationResult.Test = this.Test;
            evaluationResult.IsSatisfied = evaluateResult;

            // to build the message
            if (evaluateResult)
            {
                // A satisfied result uses the satisfied severity and messages.
                log4net.GlobalContext.Properties["satisfied"] = "yes";
                formulaProcessor.assertionsSatisfied ++;
                messageSeverityToWorkWith = MessageSatisfiedSeverity;
                messageToWorkWith = MessageSatisfied;

            }
            else
            {
                log4net.GlobalContext.Properties["satisfied"] = "no";
                formulaProcessor.assertionsNotSatisfied ++;
                // Any failed combination clears the DTS ValidatedFormula flag; this method never
                // sets it back to true.
                VariableSet.dts.ValidatedFormula = false;
                messageSeverityToWorkWith = MessageUnsatisfiedSeverity;
                messageToWorkWith = MessageUnsatisfied;

            }
            // With no severity arc, the severity fields of the result stay unset.
            if (messageSeverityToWorkWith != null)
            {
                evaluationResult.TaxonomySeverityId = messageSeverityToWorkWith.HrefResourceId;
                evaluationResult.TaxonomySeverityTitle = messageSeverityToWorkWith.Title;
            }


            // The lists are created in the constructor, so a null list here would have to have
            // been assigned through the property.
            if (messageToWorkWith != null)
            {
                foreach (Message message in messageToWorkWith)
                {
                    // Null entries in the message list are skipped.
                    if (message != null)
                    {
                        // Each message has its placeholders replaced using the current variables.
                        evaluationResult.Messages.Add(new TaxonomyMessage()
                        {
                            TaxonomyMessageString = CompileMessage4Expression(message, factVars),
                            MessageRoleString = message.Role
                        });
                    }
                }
            }

            LogAssertionVariableData currentVariable = null;
            // add variable info
            foreach (IExpressionVariable expVar in factVars)
            {
                XPath2ExpressionVariable<FactItem> factVar;
                factVar = expVar as XPath2ExpressionVariable<FactItem>;
                if (factVar != null)
                {
                    currentVariable = new LogAssertionVariableData() { VariableName = expVar.Name };
                    // The label role depends on the fact's period and on the variable's filters.
                    AddVariableInfoToEvaluationResult(evaluationResult, currentVariable, factVar.Value);

                }
            }

            // Existence assertions also log each concept name from their concept-name filters, as
            // entries with a name only.
            if (this is ExistenceAssertion)
            {
                foreach (FactVariable fv in FactVariables)
                {
                    foreach (Filter f in fv.Filters)
                    {

                        if (f is ConceptNameFilter)
                        {
                            var conceptNames = (f as ConceptNameFilter).ConceptNameValues;
                            foreach (var conceptName in conceptNames)
                            {
                                // These entries get no concept, context or value data.
                                currentVariable = new LogAssertionVariableData() { VariableName = conceptName };
                                evaluationResult.Variables.Add(currentVariable);
                            }
                        }
                    }
                }
            }

            // The processor receives the finished result once per combination.
            formulaProcessor.LogAssertionEvaluationResult(this, evaluationResult);
        }

        /// <summary>
        /// Replaces each {...} placeholder in a message with the string result of the expression
        /// inside it.
        /// </summary>
        internal string CompileMessage4Expression(Message assertionMessage, List<IExpressionVariable> factVars)
        {
            IExpressionContextFactory iExpressionContextFactory = XPath2ExpressionContextFactory.Instance;
            IExpressionFactory iXpath2ExpressionFactory = XPath2ExpressionFactory.Instance;
            // Sets Namespaces on the shared factory instance, as HandleNewCombinationExpression
            // does.
            iXpath2ExpressionFactory.Namespaces = namespaces;
            string orgString = assertionMessage.Content;
            string newString;
            // The pattern cannot contain a closing brace, so placeholders do not nest.
            var matches = System.Text.RegularExpressions.Regex.Match(orgString, @"\{[^}]*\}");
            // NextMatch keeps scanning the original text, so replacements do not shift or disturb
            // later matches.
            while (matches.Success)
            {
                // All braces are stripped; for example, "{$a}" becomes "$a".
                string variableName = matches.Value.Replace("{", "").Replace("}", "");

                try
                {
                    // The placeholder body is compiled as an XPath expression.
                    IExpression variableInMessage = iXpath2ExpressionFactory.GetExpression(variableName);

                    // Each placeholder chooses its variables from the full factVars list.
                    List<IExpressionVariable> messageVars = GetVariableVals4Expression(variableInMessage.GetExpressionVariableNames(), factVars, false);

                    // Evaluated with the instance document root as context; with $a bound to 5 and
                    // $b to 3, "Value {$a} exceeds {$b}" becomes "Value 5 exceeds 3".
                    newString = variableInMessage.EvaluateExpression<string>(iExpressionContextFactory.GetExpressionContext(VariableSet.dts.InstanceXbrlDoc.ThisXDocument.Root), messageVars);

                    // Replace changes every copy of the placeholder, so a later match of the same
                    // text finds nothing left to replace.
                    orgString = orgString.Replace(matches.Value, newString);
                }
                catch (Exception e)
                {
                    // On failure a warning naming the placeholder is logged, and the placeholder
                    // stays in the message unchanged.
                    FormulaProcessor.log.Warn("\r\n Не удалось полностью сформировать сообщение " + variableName + ". " + e.Message);
                }

                matches = matches.NextMatch();
            }
            // Returns the message with all placeholders that evaluated successfully replaced.
            return orgString;
        }

    }
}
