/*
 * Evaluates an XBRL consistency assertion: it recomputes a formula's value from the facts in an
 * instance and checks it against a reported fact, either exactly after rounding or within an
 * acceptance radius. The constructor walks the assertion's parent extended link and collects the
 * following: formulas, parameters, variable-set arcs, message arcs, a precondition, a label, and
 * the strict, radius and id attributes. EvaluateAssertion must then be called with an instance. It
 * installs that instance's DTS and namespace map as shared state, compiles and binds each formula,
 * and iterates over combinations of bound facts. For each combination it locates the comparison
 * fact, rounds both values with Round and its digit helpers, and reports through BuildMessage.
 * Outcomes are recorded by incrementing FormulaProcessor counters, clearing DTS.ValidatedFormula
 * on failure and setting log4net global properties.
 */
using log4net;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula
{
    public class ConsistencyAssertion : FormulaResource
    {

        /// <summary>
        /// Logger for construction errors, parameter traces and the radius conflict;
        /// per-combination outcomes are written to FormulaProcessor.log instead.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Prefix-to-URI map that starts empty and is replaced by the DTS formula namespaces at the
        /// start of EvaluateAssertion, so DeclareParameter and BindParameters can resolve prefixed
        /// parameter names only after that call.
        /// </summary>
        protected Dictionary<string, string> namespaces = new Dictionary<string, string>();

        /// <summary>
        /// Assigned from the instance at the start of each evaluation; used for concept lookup and
        /// to clear ValidatedFormula whenever a check fails.
        /// </summary>
        protected DTS dts;
        private bool strict;
        /// <summary>
        /// Namespace URI under which EvaluatePrecondition binds each bound variable name before
        /// running a precondition test.
        /// </summary>
        protected string nsvariable = "http://xbrl.org/2008/formula/conformance/variable";
        /// <summary>
        /// Saxon processor used to set the formula's context item and bind its variables;
        /// EvaluateExpression builds its own processor instead.
        /// </summary>
        internal Processor processor;

        public Message MessageSatisfied { get; set; }
        public Message MessageUnsatisfied { get; set; }
        /// <summary>
        /// When true, a missing comparison fact still produces an evaluation that ends unsatisfied;
        /// when false, that case returns early or skips the combination.
        /// </summary>
        public bool Strict { get => strict; set => strict = value; }
        /// <summary>
        /// Raw attribute text, evaluated by EvaluateExpression as an XPath expression; null when
        /// the attribute is absent, and it may not be set together with
        /// ProportionalAcceptanceRadius.
        /// </summary>
        public string AbsoluteAcceptanceRadius { get ; set; }
        public string ProportionalAcceptanceRadius { get; set; }
        public Precondition PreconditionTest { get; set; }
        public List<Arc> AssertionToMessageArcs { get ; set; }
        /// <summary>
        /// Formulas reached over consistency-assertion-formula arcs; EvaluateAssertion runs each in
        /// list order against the same instance.
        /// </summary>
        public List<FormulaXBRL> FormulasXbrl { get; set; }
        public Resource LabelAssertion { get; set; }
        /// <summary>
        /// Not set by the constructor; when non-null, BuildMessage logs this text instead of
        /// compiling the message resources.
        /// </summary>
        public string ElementLabel { get ; set; }
        public List<Parameter> Parameters { get; set; }
        /// <summary>
        /// Holds arcs of both the parameter role and the variable-set role; their count is the
        /// minimum number of bindings EvaluateAssertion requires before it evaluates anything.
        /// </summary>
        public List<VariableSet> VariableSetArcs { get ; set; }


        /// <summary>
        /// Arcs are matched by their from label against this assertion's Label and by role, and
        /// each to label is resolved to resources in the same extended link. The namespaces and
        /// _dts arguments are passed only to the FormulaXBRL objects.
        /// </summary>
        public ConsistencyAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts):base(resourceAssertion)
        {
           
            processor = CreateProcessorInstance(dts);

            AssertionToMessageArcs = new List<Arc>();
            FormulasXbrl = new List<FormulaXBRL>();
            Parameters = new List<Parameter>();
            VariableSetArcs = new List<VariableSet>();

            // A to label may name several resources, so every resource with that label is checked
            // and only those with local name formula are kept.
            foreach (Arc arc in resourceAssertion.ExtendedLinkParent.Arcs)
            {
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleConsistencyAssertionFormula)
                {
                    foreach (Resource resource in GetResources(arc.ToId, resourceAssertion.ExtendedLinkParent))
                    {
                        if (resource.LocalName.Equals("formula"))
                        {
                            FormulasXbrl.Add(new FormulaXBRL(resource, resourceAssertion.ExtendedLinkParent.ParentDocument, namespaces, _dts));
                        }                
                    }
                }
            }

            // Each parameter or variable-set arc becomes a VariableSet even when its target is not
            // a parameter; the parameter resources kept here are later paired with arcs by label
            // in BindParameters.
            foreach (Arc arc in resourceAssertion.ExtendedLinkParent.Arcs)
            {
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleConsistencyAssertionParameter)
                {
                    VariableSetArcs.Add(new VariableSet(arc, dts));
                    foreach (Resource resource in GetResources(arc.ToId, resourceAssertion.ExtendedLinkParent))
                    {
                        if (resource.LocalName.Equals("parameter"))
                        {
                            Parameters.Add(new Parameter(resource));
                        }
                    }
                }
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleVariableSet)
                {
                    VariableSetArcs.Add(new VariableSet(arc, dts));
                    foreach (Resource resource in GetResources(arc.ToId, resourceAssertion.ExtendedLinkParent))
                    {
                        // An arc of this kind that points at a fact or general variable is only
                        // logged; nothing is added to Parameters for it.
                        if (resource.LocalName.Equals("factVariable") || resource.LocalName.Equals("generalVariable"))
                        {
                            log.Error("Error: The consistency assertion-: " + Label +
                                    " . The consistency assertion has a consistency-assertion-parameter relationship to a fact variable or to a general variable.");
                        }
                    }
                }
            }


            // Attributes are matched by local name alone, so any namespace on them is ignored.
            foreach (XAttribute xAttribute in resourceAssertion.ResourceXElement.Attributes())
            {
                if (xAttribute.Name.LocalName.Equals("strict"))
                {
                    // bool.Parse accepts only true or false, ignoring case and surrounding
                    // whitespace, so the schema boolean forms 1 and 0 throw FormatException here.
                    strict = bool.Parse(xAttribute.Value);
                }
                if (xAttribute.Name.LocalName.Equals("absoluteAcceptanceRadius"))
                {
                    AbsoluteAcceptanceRadius = xAttribute.Value;
                }
                if (xAttribute.Name.LocalName.Equals("proportionalAcceptanceRadius"))
                {
                    ProportionalAcceptanceRadius = xAttribute.Value;
                }
                if (xAttribute.Name.LocalName.Equals("id"))
                {
                    Id = xAttribute.Value;
                }
            }

            // When several arcs share a message role, each one is kept in AssertionToMessageArcs,
            // but the message from the last one replaces earlier ones.
            foreach (Arc arc in resourceAssertion.ExtendedLinkParent.Arcs)
            {
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleAssertionSatisfiedMessage)
                {
                    AssertionToMessageArcs.Add(arc);
                    // GetResource yields the first resource carrying the label, or null when none
                    // does.
                    Resource resourceMessage = GetResource(arc.ToId, resourceAssertion.ExtendedLinkParent);
                    if (resourceMessage.LocalName.Equals("message"))
                    {
                        MessageSatisfied = new Message(resourceMessage);
                    }
                }
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                {
                    AssertionToMessageArcs.Add(arc);
                    Resource resourceMessage = GetResource(arc.ToId, resourceAssertion.ExtendedLinkParent);
                    if (resourceMessage.LocalName.Equals("message"))
                    {
                        MessageUnsatisfied = new Message(resourceMessage);
                    }
                }
                // The precondition check in EvaluateAssertion reads each formula's own
                // Precondition, not this property.
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleVariableSetPrecondition)
                {
                    Resource res = GetResource(arc.ToId, resourceAssertion.ExtendedLinkParent);
                    if (res.LocalName.Equals("precondition"))
                    {
                        PreconditionTest = new Precondition(res);
                    }
                }
                if (arc.FromId.Equals(Label) && arc.RoleType == ArcRole.arcRoleElementLabel)
                {
                    LabelAssertion = GetResource(arc.ToId, resourceAssertion.ExtendedLinkParent);

                }
            } 
        }

        /// <summary>
        /// Returns false early when fact-variable evaluation throws, nothing is bound, too few
        /// bindings exist, strict is off and no candidate fact exists, or both radii are set.
        /// Otherwise it returns the outcome of the last combination that reached the comparison
        /// step; that value is reset for each such combination and not across formulas.
        /// </summary>
        public bool EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor)
        {
            // Labels each evaluation in the assertionId log property. It is incremented only on
            // the exception path, which returns immediately.
            int counter = 1;
            bool evaluateResult = false;

            dts = instance.Dts;
            namespaces = dts.DtsFormula.Namespaces;
            // VariableSet.dts is static, so this assignment is shared by every VariableSet
            // instance, not only this assertion's.
            VariableSet.dts = instance.Dts;
            foreach (FormulaXBRL formula in FormulasXbrl)
            {
                formula.namespaces = dts.DtsFormula.Namespaces;
                // Per-formula bindings are cleared and the dependency graph is rebuilt, so a
                // second evaluation against another instance does not inherit the previous one's
                // items.
                formula.variableItems.Clear();
                formula.variableAsSequenceEntries.Clear();
                formula.variableAsItem.Clear();
                formula.variableNamesAsItem.Clear();
                formula.parameterDictionary.Clear();
                formula.dependencyGraph = new Utilities.Graph();
                // Declaration must come before GetSelector compiles the formula, because Saxon
                // rejects references to undeclared variables at compile time.
                formula.DeclareVariables(formula, formula.compiler);
                XPathSelector selector = GetSelector(formula.Value, formula.compiler);
                // The instance root becomes the context item, so relative paths in the formula
                // start from the root element.
                formula.SetContextItem(processor, selector, MyExtensions.GetXmlNode(instance.ThisXDocument.Root));
                formula.BindParameters(selector, formula);

                // Passed to EvaluateFactVariables, BindVariable and BuildMessage, so fallback
                // values bound for variables reach both the formula and the messages.
                Dictionary<string, XdmAtomicValue> variableFallBack = new Dictionary<string, XdmAtomicValue>();
                try
                {
                   
                    formula.EvaluateFactVariables(formula.variableItems, formula.variableSequences, variableFallBack);
                }
                catch (Exception e)
                {
                    // Any exception ends the whole evaluation: it is counted once as not
                    // satisfied, and the remaining formulas are not run.
                    GlobalContext.Properties["assertionId"] = Id + " (evaluation " + counter + ")";
                    GlobalContext.Properties["satisfied"] = "Exception";
                    FormulaProcessor.log.Error("Assertion:" + Id + " message:" + e.Message);
                    formulaProcessor.assertionsNotSatisfied++;
                    counter++;
                    return false; 
                }
               
                // Applies only when neither single items nor sequences were bound.
                if ((formula.variableItems.Count == 0) && (formula.variableSequences.Count == 0))
                {
                    //assertion not evaluated
                    GlobalContext.Properties["satisfied"] = "Not Evaluated";
                    FormulaProcessor.log.Error("Assertion:" + Id + " message: return 0 elements");
                    formulaProcessor.assertionsNotSatisfied++;                
                    return false;
                }

                // For example, three arcs but only one item variable and one parameter bound gives
                // 2 < 3, so the method returns false without logging or counting.
                if (formula.variableItems.Count + formula.parameterDictionary.Count + variableFallBack.Count + formula.variableSequences.Count < VariableSetArcs.Count)
                {
                    return false;
                }


                // Key and value come from the same ElementAt position, so index i in
                // variableAsItem and variableNamesAsItem always refers to the same variable.
                for (int i = 0; i < formula.variableItems.Count; i++)
                {
                    formula.variableAsItem.Add(formula.variableItems.ElementAt(i).Value);
                    formula.variableNamesAsItem.Add(formula.variableItems.ElementAt(i).Key);
                }

                
                // ConvertToList materialises each combination as its own List, because the concept
                // branch below appends to it and reads index 0.
                foreach (List<FactItem> cartesianItemsList in ConvertToList(formula.variableAsItem.CartesianProduct().ToList()))
                {
                    // A fresh map per combination keeps one combination's bound facts out of the
                    // next one's precondition and messages.
                    Dictionary<string, FactItem> variableEntries = new Dictionary<string, FactItem>();
                    formula.variableAsSequenceEntries.Clear();
                    // Combinations rejected by ImplicitlyMatchItems are skipped with no message
                    // and no counter change.
                    if (formula.ImplicitlyMatchItems(cartesianItemsList.ToArray(), formula.variableNamesAsItem, formula.variableSequences, null, formula))                 
                    {
                       
                        formula.BindVariable(processor, selector, cartesianItemsList, formula.variableNamesAsItem, formula.variableAsSequenceEntries, variableEntries,variableFallBack);

                        // The precondition is tested with this combination's bindings; a false
                        // result skips comparison and messages for it.
                        bool evaluatePrecondition = EvaluatePrecondition(formula.compiler, variableEntries, formula);
                      

                        // The log property falls back to Label when the assertion has no id
                        // attribute.
                        if (!string.IsNullOrEmpty(Id))
                        {
                            GlobalContext.Properties["assertionId"] = Id + " (evaluation " + counter + ")";
                        }
                        else
                        {
                            GlobalContext.Properties["assertionId"] = Label + " (evaluation " + counter + ")";
                        }
                        
                        // The output fact is produced before the precondition outcome is
                        // consulted, so it is produced for every matched combination.
                        formula.ProduceOutputFact(formulaProcessor, selector.EvaluateSingle(), cartesianItemsList, formula.variableItems, formula.variableSequences, variableEntries);
                        
                        if (evaluatePrecondition)
                        {
                            // Reset per combination. A combination that is skipped by the continue
                            // below therefore leaves the method's result false.
                            evaluateResult = false;
                            string sourceAttribute = formula.Source;
                            FactItem factListCheck = null;

                            List<FactItem> factItemByQname = new List<FactItem>();
                            // With a concept aspect, the comparison fact is searched among all
                            // instance facts of that concept. Without one, it is the fact bound to
                            // the variable named by the formula's source.
                            if (formula.ConceptAspectFormula != null)
                            {
                                if (formula.ConceptAspectFormula.Qname != null)
                                {
                                    // Only the local name is used for lookup, so the QName's
                                    // namespace plays no part in choosing the concept.
                                    Concept sourceConcept = dts.GetConceptByName(formula.ConceptAspectFormula.Qname.LocalName);
                                    factItemByQname = dts.LocateItems(sourceConcept);

                                }
                                else if (formula.ConceptAspectFormula.QnameExpression != null)
                                {
                                    // The QName expression is evaluated with this combination's
                                    // bindings, and its prefix is stripped before lookup.
                                    string sourceConceptName = formula.EvaluateXPathExpression(formula, formula.ConceptAspectFormula.QnameExpression, variableEntries);
                                    Concept sourceConcept = dts.GetConceptByName(MyExtensions.GetLocalName(sourceConceptName));
                                    factItemByQname = dts.LocateItems(sourceConcept);
                                }

                                // The first candidate whose context, and unit if numeric, equals
                                // that of the combination's first item is chosen. Candidates are
                                // appended after that item, so index 0 stays the first bound fact.
                                foreach (FactItem fi in factItemByQname)
                                {
                                    cartesianItemsList.Add(fi);
                                    if (MatchingAspects(fi, cartesianItemsList[0]))
                                    {
                                        factListCheck = fi;
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // The Dictionary indexer throws KeyNotFoundException if the source
                                // names a variable that was not bound.
                                factListCheck = variableEntries[sourceAttribute];
                                factItemByQname.Add(factListCheck);
                            }
                            // In strict mode, no candidates means no comparison fact. The checks
                            // below then leave evaluateResult false, and BuildMessage reports the
                            // combination as unsatisfied.
                            if (Strict && factItemByQname.Count == 0)
                            {
                                factListCheck = null;
                            }

                            // Returning here ends the whole evaluation, including any remaining
                            // combinations and formulas, without a message or counter change.
                            if (!Strict && factItemByQname.Count == 0)
                            {
                                return false;
                            }
                            // A combination whose candidates match no bound item is skipped in non-strict
                            // mode.
                            if (!Strict && factListCheck == null)
                            {
                                continue;
                            }

                            // Checked per combination, so the conflict is reported only once a
                            // combination reaches this point.
                            if (AbsoluteAcceptanceRadius != null && ProportionalAcceptanceRadius != null)
                            {
                                log.Error("Error: The consistency assertion: " + Label +
                                          " . The consistency assertion contains both an @absoluteAcceptanceRadius attribute and a @proportionalAcceptanceRadius attribute.");
                                dts.ValidatedFormula = false;
                                return false;
                            }

                            // Round the formula output value based on the formula aspect Decimals or Precision and the fact's Precision
                            XdmItem result = selector.EvaluateSingle();
                            // valid becomes true only with a result, a comparison fact and a
                            // result text that double.TryParse accepts under the current culture.
                            double resultValue = 0;
                            bool valid = false;
                            if (result != null && factListCheck != null && double.TryParse(result.ToString(), out resultValue))
                            {
                                // Example: Round(1234.6, decimals "0", fact precision 2). The
                                // decimals step gives 1235 and sets formula.Precision to "4". The
                                // precision step uses min(4, 2) = 2, and InferDecimal gives 2 - 4
                                // = -2, so 1235 becomes 12.35, rounds to 12 and yields 1200.
                                resultValue = Round(resultValue, formula, factListCheck.Precision);
                                valid = true;
                            }

                            //Check if the fact satisfies the assertion
                            if (AbsoluteAcceptanceRadius == null && ProportionalAcceptanceRadius == null && factListCheck != null)
                            {
                                // EvaluateSingle returns null for an empty result; in that case
                                // only a nil comparison fact satisfies the assertion.
                                if (result != null)
                                {
                                    if (valid)
                                    {
                                        // Both sides are rounded the same way, and this call sees
                                        // the formula.Precision that the previous Round call wrote
                                        // back. A fact with an empty value is compared as 0.
                                        double variableRounded = Round(factListCheck.RoundedValue, formula, factListCheck.Precision);
                                        if (resultValue ==
                                            (factListCheck.Value == "" ? 0 : variableRounded))
                                        {
                                            evaluateResult = true;
                                        }
                                        else
                                        {
                                            dts.ValidatedFormula = false;
                                        }
                                    }
                                    else
                                    {
                                        // A non-numeric result is compared as exact text against
                                        // the fact's raw value.
                                        if (result.ToString() == factListCheck.Value)
                                        {
                                            evaluateResult = true;
                                        }
                                        else
                                        {
                                            dts.ValidatedFormula = false;
                                        }
                                    }
                                }
                                else if (factListCheck.IsNilSpecified)
                                {
                                    evaluateResult = true;
                                }
                                else
                                {
                                    dts.ValidatedFormula = false;
                                }
                            }
                            //Check that the formula result is within the acceptance interval
                            if (valid == true)
                            {

                                // valid being true guarantees factListCheck is non-null here.
                                if (AbsoluteAcceptanceRadius != null)
                                {

                                    // Example: result 100, fact rounded value 98, radius "5" gives
                                    // |2| <= 5, which is satisfied. The fact side is its
                                    // RoundedValue, not passed through Round, and double.Parse
                                    // throws if the radius expression yields non-numeric text.
                                    if (Math.Abs(resultValue - factListCheck.RoundedValue) <= double.Parse(EvaluateExpression(AbsoluteAcceptanceRadius, formula, resultValue)))
                                    {
                                        evaluateResult = true;

                                    }
                                    else
                                    {
                                        dts.ValidatedFormula = false;
                                    }
                                    
                                }
                                if (ProportionalAcceptanceRadius != null)
                                {
                                    // Example: result 100, fact 98 gives 2 / 98 ≈ 0.0204, which
                                    // passes with radius 0.05. A fact of 0 makes the quotient
                                    // infinity or NaN, and both fail against any finite radius.
                                    if ((Math.Abs(resultValue - factListCheck.RoundedValue) / factListCheck.RoundedValue) <= double.Parse(EvaluateExpression(ProportionalAcceptanceRadius, formula, resultValue)))
                                    {

                                        evaluateResult = true;

                                    }
                                    else
                                    {
                                        dts.ValidatedFormula = false;
                                    }
                                }
                            }

                            else if (AbsoluteAcceptanceRadius != null || ProportionalAcceptanceRadius != null)
                            {
                                // This branch is reached when the result is not numeric and an acceptance radius is set.
                                if (result != null && factListCheck != null && result.ToString() == factListCheck.Value)
                                {
                                    // Without a numeric result, a radius cannot apply, so the text
                                    // must match the fact value exactly.
                                    evaluateResult = true;
                                }
                                else
                                {
                                    dts.ValidatedFormula = false;
                                }
                            }


                            // Called once per compared combination, so one assertion can move the
                            // counters several times.
                            BuildMessage(formulaProcessor, formula.compiler, formula.parameterDictionary, variableEntries, evaluateResult, formula, variableFallBack);

                        }

                    }
                }



            }
            return evaluateResult;
        }

        /// <summary>
        /// Returns true only when the contexts are equal and, for a concept with a numeric schema
        /// type, the units are equal too; non-numeric facts skip the unit test.
        /// </summary>
        private bool MatchingAspects(FactItem item, FactItem itemToCompare)
        {
            if (Normalization.IsNumeric(item.Concept.SchemaElement.ElementSchemaType) && !item.UnitEquals(itemToCompare)){
                return false;
            }
            if (!item.ContextEquals(itemToCompare))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the formula has no precondition. Otherwise each bound variable is set
        /// on the compiled test, and the test's single result is read as a boolean.
        /// </summary>
        protected bool EvaluatePrecondition(XPathCompiler compiler, Dictionary<string, FactItem> variableEntries, VariableSet formula)
        {
            bool evaluatePrecondition = true;
            XPathSelector selectorTest = null;

            if (formula.Precondition != null)
            {
                selectorTest = GetSelector(formula.Precondition.Test, compiler);

                foreach(string key in variableEntries.Keys)
                {
                    // Each fact value is passed as an xs:string atomic value, so numeric
                    // comparisons in the test operate on strings.
                    selectorTest.SetVariable(new QName(nsvariable, key), new XdmAtomicValue(variableEntries[key].Value));
                }
                
                // bool.Parse accepts only true or false text; an empty test result makes
                // EvaluateSingle return null before parsing.
                evaluatePrecondition = bool.Parse(selectorTest.EvaluateSingle().ToString());

            }
            return evaluatePrecondition;
        }

        /// <summary>
        /// Chooses the reporting path in this order: with no ElementLabel, walk the message arcs;
        /// with an ElementLabel, log that text; and if there is neither label nor arc, log a
        /// generic line. Each reported failure clears ValidatedFormula and increments
        /// assertionsNotSatisfied.
        /// </summary>
        protected void BuildMessage(FormulaProcessor formulaProcessor,XPathCompiler compiler, Dictionary<string, string> parameterDictionary, Dictionary<string, FactItem> variableEntries, bool evaluateResult, VariableSet formula, Dictionary<string, XdmAtomicValue> variableFallBack)
        {

            if (ElementLabel == null)
            {
                foreach (Arc assertionToMessageArc in AssertionToMessageArcs)
                {

                    // A satisfied-message arc reports only a true result. If only this arc exists
                    // and the result is false, nothing is logged or counted.
                    if (assertionToMessageArc.RoleType == ArcRole.arcRoleAssertionSatisfiedMessage)
                    {
                        if (evaluateResult)
                        {
                            String message = formula.CompileMessage(MessageSatisfied, compiler, variableEntries, parameterDictionary, variableFallBack);
                            GlobalContext.Properties["satisfied"] = "yes";
                            FormulaProcessor.log.Info(message);
                            formulaProcessor.assertionsSatisfied++;

                        }

                    }
                    // An unsatisfied-message arc reports only a false result, compiling
                    // MessageUnsatisfied with the same bindings used for the comparison.
                    if (assertionToMessageArc.RoleType == ArcRole.arcRoleAssertionUnsatisfiedMessage)
                    {
                        if (!evaluateResult)
                        {
                            {
                                String message = formula.CompileMessage(MessageUnsatisfied, compiler, variableEntries, parameterDictionary, variableFallBack);
                                GlobalContext.Properties["satisfied"] = "no";
                                FormulaProcessor.log.Error(message);
                                dts.ValidatedFormula = false;
                                formulaProcessor.assertionsNotSatisfied++;
                            }
                        }
                    }
                }
            }
            else
            {
                // The label path reports both outcomes itself, so message arcs are ignored while
                // ElementLabel is set.
                if (evaluateResult)
                {
                    GlobalContext.Properties["satisfied"] = "yes";
                    FormulaProcessor.log.Info(ElementLabel);
                    formulaProcessor.assertionsSatisfied++;
                }
                else
                {
                    GlobalContext.Properties["satisfied"] = "no";
                    FormulaProcessor.log.Error(ElementLabel);
                    dts.ValidatedFormula = false;
                    formulaProcessor.assertionsNotSatisfied++;
                }
            }

            // Fallback so that an assertion without a label or message arcs is still logged and
            // counted.
            if (ElementLabel == null && AssertionToMessageArcs.Count == 0)
            {
                if (evaluateResult)
                {
                    GlobalContext.Properties["satisfied"] = "yes";
                    FormulaProcessor.log.Info("This assertion(" + Label + ") evaluated true");
                    formulaProcessor.assertionsSatisfied++;
                }
                else
                {
                    GlobalContext.Properties["satisfied"] = "no";
                    FormulaProcessor.log.Error("This assertion(" + Label + ") evaluated false");
                    dts.ValidatedFormula = false;
                    formulaProcessor.assertionsNotSatisfied++;

                }
            }
        }

        /// <summary>
        /// Builds a separate processor and compiler for each call, declaring the formula's
        /// variables and this assertion's parameters and binding the parameters. The result text is
        /// returned for the caller to parse.
        /// </summary>
        protected string EvaluateExpression(string expression, FormulaXBRL formula, double formulaResult)
        {
            Processor p = new Processor();
            XPathCompiler c = p.NewXPathCompiler();
            formula.DeclareVariables(formula, c);
            DeclareParameter(c);
            XPathSelector selector = GetSelector(expression, c);
            Dictionary<string, string> parameterLocalDictionary = new Dictionary<string, string>();
            BindParameters(selector, parameterLocalDictionary);
            // The formula result becomes the context item as an xs:double, so a radius expression
            // can refer to the computed value as a dot.
            selector.ContextItem = new XdmAtomicValue(formulaResult);
            string result = selector.EvaluateSingle().ToString();
            return result;
        }


        /// <summary>
        /// Must run after EvaluateAssertion has set namespaces, because prefixed names are resolved
        /// through that map.
        /// </summary>
        internal void DeclareParameter(XPathCompiler compiler)
        {
            //Declare namespace prefixes
            foreach (string namespaceKey in namespaces.Keys)
            {
                compiler.DeclareNamespace(namespaceKey, namespaces[namespaceKey]);
            }

            foreach (VariableSet variableSetArc in VariableSetArcs)
            {
                // Only arcs whose target element is a parameter are declared, which matches the
                // variables BindParameters sets.
                if (variableSetArc.Variable.Name.LocalName.Equals("parameter"))
                {
                    string prefix = variableSetArc.Name.GetPrefix();
                    if (prefix.Length > 0)
                    {
                        // A prefix missing from namespaces makes the dictionary indexer throw
                        // KeyNotFoundException.
                        compiler.DeclareVariable(new QName(namespaces[prefix], variableSetArc.Name));
                    }
                    else
                    {
                        compiler.DeclareVariable(new QName(variableSetArc.Name));
                    }
                }
            }
        }


        /// <summary>
        /// Pairs every variable-set arc with every parameter whose label equals the arc's target.
        /// It binds each match on the selector and records it by arc name in parameterDictionary.
        /// </summary>
        internal void BindParameters(XPathSelector selector, Dictionary<string, string> parameterDictionary)
        {
            double parsedDoubleValue;
            foreach (VariableSet variableSetArc in VariableSetArcs)
            {
                foreach (Parameter parameter in Parameters)
                {
                    if (variableSetArc.To.Equals(parameter.Label))
                    {
                        string prefix = variableSetArc.Name.GetPrefix();
                        if (prefix.Length > 0)
                        {
                            // Parsing uses the invariant culture with thousands separators
                            // allowed, so "1,000.5" is bound as the double 1000.5, while text that
                            // does not parse is bound as a string.
                            if (double.TryParse(parameter.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedDoubleValue))
                            {
                                selector.SetVariable(new QName(namespaces[prefix], variableSetArc.Name), new XdmAtomicValue(parsedDoubleValue));
                            }
                            else
                            {
                                selector.SetVariable(new QName(namespaces[prefix], variableSetArc.Name), new XdmAtomicValue(parameter.Value));
                            }
                        }
                        else
                        {
                            if (double.TryParse(parameter.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedDoubleValue))
                            {
                                selector.SetVariable(new QName(variableSetArc.Name), new XdmAtomicValue(parsedDoubleValue));
                            }
                            else
                            {
                                selector.SetVariable(new QName(variableSetArc.Name), new XdmAtomicValue(parameter.Value));
                            }
                        }
                        log.Info("Formula trace: Parameter " + variableSetArc.Name + " bound value " + parameter.Value);
                        // Dictionary.Add throws ArgumentException if two arcs bind the same name
                        // into one dictionary.
                        parameterDictionary.Add(variableSetArc.Name, parameter.Value);

                    }
                }
            }
        }


        /// <summary>
        /// Copies each combination into its own List so callers can index it and append to it
        /// without re-enumerating the source.
        /// </summary>
        protected static List<List<FactItem>> ConvertToList(List<IEnumerable<FactItem>> cartesianProductMembersAllClone)
        {
            List<List<FactItem>> cartesianItemsList = new List<List<FactItem>>();
            foreach (IEnumerable<FactItem> item in cartesianProductMembersAllClone)
            {
                cartesianItemsList.Add(item.ToList());
            }
            return cartesianItemsList;
        }

        /// <summary>
        /// Linear search in resource order; callers in the constructor read LocalName on the result
        /// directly.
        /// </summary>
        private Resource GetResource(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            foreach (Resource resource in extendedLinkParent.Resources)
            {
                if (resource.Label.Equals(resourceLabel))
                {
                    return resource;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every resource with the label, in resource order, or an empty list when none
        /// match.
        /// </summary>
        private List<Resource> GetResources(string resourceLabel, ExtendedLink extendedLinkParent)
        {
            List<Resource> resourcesList = new List<Resource>();
            foreach (Resource resource in extendedLinkParent.Resources)
            {
                if (resource.Label.Equals(resourceLabel))
                {
                    resourcesList.Add(resource);
                }
            }
            return resourcesList;
        }

        /// <summary>
        /// A finite Decimals is applied first and written back to formula.Precision as an inferred
        /// precision. Precision is then applied using the smaller of that value and the fact's
        /// precision. An "INF" in either step returns the value as it stands at that point.
        /// </summary>
        public double Round(double originalValue, FormulaXBRL formula, int precisionFactInput)
        {
            double output = originalValue;
            if (formula.Decimals != null)
            {
                if (formula.Decimals == "INF")
                {
                    return output;
                }
                // Math.Round without a mode rounds midpoints to even, so 2.5 at 0 places gives 2,
                // while the precision step below gives 3.
                if (Convert.ToInt32(formula.Decimals) >= 0)
                {
                    output = Math.Round(output, Convert.ToInt32(formula.Decimals));
                }
                else
                {
                    // Example: decimals -3 turns 12345 into 12.345, rounds it to 12 and scales
                    // back to 12000.
                    double powerRounding = Math.Pow(10, Math.Abs(Convert.ToInt32(formula.Decimals)));
                    output = output / powerRounding;
                    output = Math.Round(output);
                    output = output * powerRounding;
                }
                // Any declared formula precision is overwritten whenever Decimals is finite, so
                // the precision step always runs afterwards.
                formula.Precision = InferPrecision(Convert.ToInt32(formula.Decimals), output).ToString();
            }
            if (formula.Precision != null)
            {
                if (formula.Precision == "INF")
                {
                    return output;
                }
                // The smaller precision wins, so a fact precision of 0 forces rounding to 0
                // decimal places through InferDecimal.
                int[] allbutDecimals = new int[] { (Convert.ToInt32(formula.Precision)), precisionFactInput };
                int decimalPlaces = InferDecimal(allbutDecimals.Min(), output);

                if (decimalPlaces >= 0)
                {
                    output = Math.Round(output, decimalPlaces, MidpointRounding.AwayFromZero);
                }
                else
                {
                    double powerRounding = Math.Pow(10, Math.Abs(decimalPlaces));
                    output = output / powerRounding;
                    output = Math.Round(output);
                    output = output * powerRounding;
                }
            }
            return output;
        }

        /// <summary>
        /// Turns significant digits into decimal places. Example: 0.00456 with precision 3 has no
        /// whole digits and two leading fractional zeros (-2), so the result is 3 - (-2) + 0 = 5
        /// places.
        /// </summary>
        private int InferDecimal(int precision, double roundedValue)
        {
            if (precision == 0)
            {
                return 0;
            }
            int numberOfDigitsToLeftOfDecimalPoint = GetNumberOfDigitsToLeftOfDecimalPoint(roundedValue);
            if (numberOfDigitsToLeftOfDecimalPoint == 0)
            {
                numberOfDigitsToLeftOfDecimalPoint = GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint(roundedValue);
            }
            int exponentValue = GetExponentValue(roundedValue);
            int infer = precision - numberOfDigitsToLeftOfDecimalPoint + exponentValue;
            return infer;
        }

        /// <summary>
        /// Turns decimal places into significant digits, clamped at 0. Examples: 1200 with decimals
        /// -2 gives 4 + 0 - 2 = 2; 0.0045 with decimals 4 gives -2 + 0 + 4 = 2; 5 with decimals -3
        /// gives -2, returned as 0.
        /// </summary>
        private int InferPrecision(int decimalAspect, double roundedValue)
        {
            int numberOfDigitsToLeftOfDecimalPoint = GetNumberOfDigitsToLeftOfDecimalPoint(roundedValue);
            if (numberOfDigitsToLeftOfDecimalPoint == 0)
            {
                numberOfDigitsToLeftOfDecimalPoint = GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint(roundedValue);
            }
            int exponentValue = GetExponentValue(roundedValue);
            int decimalAspectValue = decimalAspect;
            int infer = numberOfDigitsToLeftOfDecimalPoint + exponentValue + decimalAspectValue;
            return infer < 0 ? 0 : infer;
        }

        /// <summary>
        /// Leading zeros are trimmed, so 0.5 counts 0 whole digits and -123.4 counts 3, since the
        /// sign is removed by the parser.
        /// </summary>
        private int GetNumberOfDigitsToLeftOfDecimalPoint(double roundedValue)
        {
            string wholeValue = ParseValueIntoComponentParts(roundedValue.ToString())[0];
            return wholeValue.TrimStart('0').Length;
        }

        /// <summary>
        /// Splits the value's text form into whole digits without the sign, the fraction and the
        /// exponent. For example, "-12.5E-3" gives "12", "5" and "-3"; parts that are absent stay
        /// null.
        /// </summary>
        private string[] ParseValueIntoComponentParts(string originalValue)
        {
            string[] returnParts = new string[3];
            string[] partsWithExponent = originalValue.Split(new char[] { 'e', 'E' });
            if (partsWithExponent.Length == 2)
            {
                returnParts[2] = partsWithExponent[1];
            }
            string[] partsNoExponent = partsWithExponent[0].Split(new char[] { '.' });
            returnParts[0] = partsNoExponent[0].Replace("-", "");
            if (partsNoExponent.Length == 2)
            {
                returnParts[1] = partsNoExponent[1];
            }
            return returnParts;
        }

        /// <summary>
        /// Example: 0.0045 has fraction "0045", giving two leading zeros and a return of -2. A
        /// value with no fraction returns 0.
        /// </summary>
        private int GetNegativeNumberOfLeadingZerosToRightOfDecimalPoint(double roundedValue)
        {
            string fractionalValue = ParseValueIntoComponentParts(roundedValue.ToString())[1];
            if (string.IsNullOrEmpty(fractionalValue))
            {
                return 0;
            }
            int leadingZeros = 0;
            int i = 0;
            while (i < fractionalValue.Length)
            {
                if (fractionalValue[i] == '0')
                {
                    leadingZeros++;
                    i++;
                }
                else
                {
                    i = fractionalValue.Length;
                    break;
                }
            }
            return (-leadingZeros);
        }

        /// <summary>
        /// Example: "1.5E+20" gives 20. No exponent or an unparseable one gives 0.
        /// </summary>
        private int GetExponentValue(double roundedValue)
        {
            string[] values = ParseValueIntoComponentParts(roundedValue.ToString());
            if (string.IsNullOrEmpty(values[2]))
            {
                return 0;
            }
            int returnValue;
            return int.TryParse(values[2], out returnValue) ? returnValue : 0;
        }


    }
}
