using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Formula.Aspects;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.XbrlDimension;
using log4net;
using XBRLConverter.Assertion.Document;

namespace XBRLConverter.Assertion.Validate
{
    /// <summary>
    /// Validate more linkbase formula
    /// The TR of the linkbase formula is in http://www.xbrl.org/Specification/formula/REC-2009-06-22/formula-REC-2009-06-22.html
    /// </summary>
    public class ValidateLinkbaseFormula
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// XBRL DTS instance
        /// </summary>
        private DTS dts;

        private Dictionary<string, string> namespaces = new Dictionary<string, string>(); 

        /// <summary>
        /// Specific formula trace
        /// </summary>
        /// <param name="dtsXbrl">DTS</param>
        /// <param name="message">Label of the formula</param>
        public ValidateLinkbaseFormula(DTS dtsXbrl, string message)
        {
            this.dts = dtsXbrl;
            // This constructor only logs; it runs no validation.
            log.Info("\n\nFormula trace - " + message);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="dtsXbrl">XBRL DTS instance</param>
        public ValidateLinkbaseFormula(DTS dtsXbrl)
        {
            this.dts = dtsXbrl;
            
            // Only linkbases whose namespace manager has a "variable" prefix trigger validation;
            // the prefix is matched by name, not by namespace URI.
            foreach (LinkbaseDocument linkbase in this.dts.LinkbaseDocuments)
            {
                if(linkbase.NamespaceManager.HasNamespace("variable"))
                {
                    log.Info("Validating linkbases formula:\"" + linkbase.FileName + "\". ExtendedLink count:" + linkbase.ExtendedLinks.Count);
                    // Reports progress to the host through the controller singleton before each
                    // linkbase is validated.
                    Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating linkbases formula:" + linkbase.FileName + " extendedLink count:" + linkbase.ExtendedLinks.Count));
                    ValidateFormulaElement(linkbase);  
                }
            }
        }

        /// <summary>
        /// Validate Formula element with more rule that defined 
        /// </summary>
        /// <param name="linkbase">Linkbase document</param>
        private void ValidateFormulaElement(LinkbaseDocument linkbase)
        {
                // This runs once for every linkbase that declares the variable prefix, yet it goes
                // over every formula in the DTS each time, so with two such linkbases each formula
                // is checked, and any error logged, twice.
                foreach (FormulaXBRL formula in dts.DtsFormula.Formulas)
                {
                    // Per the Core Functional Requirements for Formulas
                    // 1) For the common case where the Formula is defining a new fact in the 
                    // formula outputInstance, then the formula optionally specifies aspect values 
                    // for the fact thatvar will be output based upon the formula's source, concept, 
                    // period, unit and entity identifier aspects.
                    // 2) Only if Formula is changing to a different aspect model than the variables, 
                    // does it specify one or more of its explicit or typed dimension children to 
                    // selectively remove or replicate specific input dimensions's of its variables.
                    ValidateFormulaAspectRules(formula); 
                    // The checks run in this order but are independent; each one logs and clears
                    // the flag on its own, so one formula can report several errors.
                    ValidateConflictingAspectRules(formula);
                    ValidateAspectModel(formula);
                    ValidateConflictingParameter(formula);
                }

                // A consistency assertion and one or more message elements can refer directly to one or more Linkbase formulas in an XBRL instance.
                // Each message in a message element defines a message for the assertion and indicates the message's severity level. 
                foreach (ConsistencyAssertion consistencyAssertion in dts.DtsFormula.ConsistencyAssertions)
                {
                    // Formulas reachable from a consistency assertion are validated again here
                    // even when they were already validated in the loop above.
                    foreach (FormulaXBRL formula in consistencyAssertion.FormulasXbrl)
                    {
                         ValidateFormulaAspectRules(formula); 
                         ValidateConflictingAspectRules(formula);
                         ValidateAspectModel(formula);
                        ValidateConflictingParameter(formula);
                    }
                }

                foreach (ExistenceAssertion existenceAssertion in dts.DtsFormula.ExistenceAssertions)
                {
                }
        }

        /// <summary>
        /// The formula takes a parameter name from linkbase document 
        /// and cannot use the same parameter name for different objects. 
        /// For example, the consistency assertion and existence assertion formula 
        /// cannot have the same parameter name.
        /// </summary>
        /// <param name="formula">Formula</param>
        private void ValidateConflictingParameter(FormulaXBRL formula)
        {
            foreach (Parameter parameter in formula.Parameters)
            {
                foreach (Parameter onParameter in formula.Parameters)
                {
                    // Compares references, so a parameter is never measured against itself. Each
                    // duplicate pair is seen twice, once from each side, and so it logs two
                    // errors.
                    if (parameter != onParameter)
                    {
                        // Two distinct parameters with the same name make the whole formula set
                        // invalid.
                        if (parameter.Name == onParameter.Name)
                        {
                            log.Error("Formula error: The formula: " + formula.Label + " . Two parameters in the one discoverable taxonomy set have the same QName specified by their @name attributes.");
                            // The flag is only ever set to false here and in the other checks, so
                            // one failure is enough and it is never reset by this class.
                            dts.ValidatedFormula = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normally, the source attribute of a formula does not need to be specified because of normal inheritance from its closest ancestor. The
        /// source attribute of a formula may be specified, however, and has the following meanings:
        ///   •	When the source is the local part of the QName of any one of the formula's fact variables (the name of which is given by the name
        ///     attribute of the fact varaible), then the resulting instance contains one item for each matching combination of variable
        ///     bindings. 
        ///   •	When the source is a QName with prefix formula and the local part is uncovered, then the formula uses implicit filtering. In this
        ///     case, all non-dimensional aspects of the formula that are not otherwise defined and all dimensional aspects are treated as if they
        ///     specified the uncovered filter.
        /// </summary>
        /// <param name="formula">Formula</param>
        private void ValidateFormulaAspectRules(FormulaXBRL formula)
        {
            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined; a formula with an undefined
            // source and an undefined closest source ancestor must also specify a QName (either directly or through a rule set) for the concept
            // aspect.
            if (formula.Source == null && formula.ConceptAspectFormula == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " is missing concept rule");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, and the formula has an
            // undefined closest source ancestor and does not specify an aspect rule for the unit aspect.
            if (formula.Source == null && formula.UnitAspectFormula == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " doesn't have a unit aspect rule.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, and the formula has an
            // undefined closest source ancestor and omits an aspect rule for the entity identifier aspect. If a formula has an undefined source
            // and a scheme attribute that is not undefined, then it fails formula validation if the formula omits specifying a SAV for the identifier
            // aspect. If a formula has an undefined source and a value attribute that is not undefined, it fails validation if it omits specifying a
            // SAV for the scheme aspect.
            if (formula.Source == null && formula.EntityIdentifierAspectFormula == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " omits an aspect rule for the entity identifier aspect.");
                dts.ValidatedFormula = false;
            }
            
            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, and the formula has an
            // undefined closest source ancestor and does not specify a period aspect rule.
            if (formula.Source == null && formula.PeriodAspectFormula == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " is missing the period aspect rule.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, and the formula has an
            // undefined closest source ancestor and its concept rule (or one of its child rule sets) does not have any child elements, meaning
            // that the formula either does not specify the optional qname element or does not use a rule set to specify any child rules.
            if (formula.Source == null && formula.ConceptAspectFormula != null && formula.ConceptAspectFormula.Source == null &&
                formula.ConceptAspectFormula.Qname == null && formula.ConceptAspectFormula.QnameExpression == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have a nearest source and the concept rule does not have a child element.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation, if its own source is undefined, the formula’s entity identifier
            // rule does not have a nearest source and does not have a scheme attribute.
            if (formula.Source == null && formula.EntityIdentifierAspectFormula != null && formula.EntityIdentifierAspectFormula.Source == null && 
                formula.EntityIdentifierAspectFormula.Scheme == null && formula.EntityIdentifierAspectFormula.ValueScheme != null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have the entity identifier with a nearest source and does not have a scheme attribute.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, the formula’s entity identifier
            // rule does not have a nearest source and does not have a value attribute.
            if (formula.Source == null && formula.EntityIdentifierAspectFormula != null && formula.EntityIdentifierAspectFormula.Source == null && 
                formula.EntityIdentifierAspectFormula.ValueScheme == null && formula.EntityIdentifierAspectFormula.Scheme != null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have the entity identifier with a nearest source and does not have a value attribute.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, the formula’s entity identifier
            // rule does not have a nearest source does and not have either scheme or value attributes.
            if (formula.Source == null && formula.EntityIdentifierAspectFormula != null && formula.EntityIdentifierAspectFormula.Source == null && 
                formula.EntityIdentifierAspectFormula.Scheme == null && formula.EntityIdentifierAspectFormula.ValueScheme == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have the entity identifier with a nearest source does and not have either scheme or value attributes.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, the formula does not have a
            // nearest source and the formula’s period rule (or one of its child rule sets) does not have any child elements (form, instant and
            // duration-start).
            if (formula.Source == null && formula.PeriodAspectFormula != null && formula.PeriodAspectFormula.Source == null && 
                formula.PeriodAspectFormula.Forever == null && formula.PeriodAspectFormula.Instant == null && formula.PeriodAspectFormula.DurationStart == null)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have a nearest source and the period rule does not have a child element.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation, if its own source is undefined, the formula does not have a
            // nearest source, its unit rule contains no child elements and does not have a SAV for its measure-derivation (it does not have child
            // elements: divide and multiply-by) (such as divide-by-measure/measure, multiply-measure/measure).
            if (formula.Source == null && formula.UnitAspectFormula != null && formula.UnitAspectFormula.Source == null && 
                formula.UnitAspectFormula.DivideByAspectFormulas.Count == 0 && formula.UnitAspectFormula.MultiplyByAspectFormulas.Count == 0)
            {
                log.Error("Formula error: The formula: " + formula.Label + " does not have a nearest source and the unit rule does not have a child element.");
                dts.ValidatedFormula = false;
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, the formula does not have
            // nearest source, the formula’s dimension rule does not have any child elements and does not have a SAV for the dimension that it
            // identifies with its @dimension attribute.
            foreach (ExplicitDimensionAspect explicitDimensionAspect in formula.ExplicitDimensionAspectFormulas)
            {
                // A rule with neither its own source nor a member has nothing to give the
                // dimension a value, but only when the formula itself has no source either.
                if (formula.Source == null && explicitDimensionAspect.Source == null && explicitDimensionAspect.Member == null)
                {
                    log.Error("Formula error: The formula: " + formula.Label + ". The explicit dimension rule does not have any child elements and does not have a SAV for the dimension that it identifies with its @dimension attribute.");
                    dts.ValidatedFormula = false;
                }

                // A formula's explicit dimension rule is bad and fails validation if there is no dimensional specification that has a dimensional
                // item type of dimension domain for the QName defined in the explicit dimension rule's @dimension attribute, or if that specification
                // does not specify that it has type explicitDimension.
                if (GetDimensionByName(explicitDimensionAspect.Dimension, "explicitDimension") == null)
                {
                    log.Error("Formula error: The formula: " + formula.Label + ". Bad usage of explicit dimension.");
                    dts.ValidatedFormula = false;
                }
            }

            // A formula whose closest source ancestor is undefined, fails validation if its own source is undefined, the formula does not have a
            // nearest source, the formula’s dimension rule does not have any child elements and does not have a SAV for the dimension that it
            // identifies with its @dimension attribute.
            foreach (TypedDimensionAspect typedDimensionAspect in formula.TypedDimensionAspectFormulas)
            {
                // Same rule as for explicit dimensions, with the typed Value taking the place of
                // Member.
                if (formula.Source == null && typedDimensionAspect.Source == null && typedDimensionAspect.Value == null)
                {
                    log.Error("Formula error: The formula: " + formula.Label + ". The typed dimension rule does not have any child elements and does not have a SAV for the dimension that it identifies with its @dimension attribute.");
                    dts.ValidatedFormula = false;
                }

                // A formula's typed dimension rule is bad and fails validation if there is no dimensional specification that has a dimensional item type of
                // dimension domain for the QName defined in the typed dimension rule's @dimension attribute, or if that specification does not
                // specify a default that has type typedDimension.
                if (GetDimensionByName(typedDimensionAspect.Dimension, "typedDimension") == null)
                {
                    log.Error("Formula error: The formula: " + formula.Label + ". Bad usage of typed dimension.");
                    dts.ValidatedFormula = false;
                }
            }

            // A source attribute with the uncovered QName is only valid if the formula or one of its ancestors in the uses a hierarchy has an
            // implicit-filtering="true" attribute.
            if (formula.Source != null && formula.Source.Equals("formula:uncovered") && formula.ImplicitFiltering == false)
            {
                log.Error("Formula error: The formula: " + formula.Label + ". The source contains the uncovered QName but its formula does not use implicit filtering.");
                dts.ValidatedFormula = false;
            }

            // When a formula's period aspect rule's source is the QName of a fact variable, that fact variable must bind to exactly one fact. A
            // formula fails validation if its period rule's source is the QName of a fact variable that binds as a sequence, or is the QName of a
            // fact variable that can bind to an empty sequence.
            if (formula.PeriodAspectFormula != null && formula.PeriodAspectFormula.Source != null)
            {
                foreach (VariableSet variableSetArc in formula.VariableSetArcs)
                {
                    // Only arcs whose Name equals the period rule's source are checked, so several
                    // arcs with the same name are each checked in turn.
                    if (formula.PeriodAspectFormula.Source.Equals(variableSetArc.Name))
                    {
                        // The match is by xlink label, so the arc's To label must equal the fact
                        // variable's Label; an arc with no matching fact variable is skipped.
                        FactVariable factVariable = GetFactVariable(formula, variableSetArc);
                        if (factVariable == null)
                        {
                            continue;
                        }
                        // Binding as a sequence gives the period rule several facts to read from,
                        // where it needs exactly one.
                        if (factVariable.BindAsSequence == true)
                        {
                            log.Error("Formula error: The formula: " + formula.Label + ". The source contains the QName of a fact variable that binds as a sequence.");
                            dts.ValidatedFormula = false;
                        }

                        // A fact variable with no fallback can bind to an empty sequence, which
                        // would leave the period aspect with no source fact; having any fallback
                        // string is taken as enough to rule that out.
                        if (factVariable.FallbackString == null)
                        {
                            log.Error("Formula error: The formula: " + formula.Label + ". The formula's source contains the QName of a fact variable that can bind to an empty sequence.");
                            dts.ValidatedFormula = false;
                        }
                    }
                }
            }

            // A formula fails validation if its source contains a QName that is not the uncovered QName or the QName of any one of the formula's
            // fact variables.
            if (formula.Source != null)
            {
                // Stays null when no arc name matches the source, which together with the
                // uncovered check below marks the source as unresolved.
                FactVariable factVariable = null;
                foreach (VariableSet variableSetArc in formula.VariableSetArcs)
                {
                    if (formula.Source.Equals(variableSetArc.Name))
                    {
                        factVariable = GetFactVariable(formula, variableSetArc);
                        // The first arc whose name matches decides; later arcs with the same name
                        // are not looked at.
                        break;
                    }
                }

                // The uncovered QName is accepted only in this exact prefixed form; a different
                // prefix bound to the same namespace falls through to the error.
                if (factVariable == null && !formula.Source.Equals("formula:uncovered"))
                {
                    log.Error("Formula error: The formula: " + formula.Label + ". The source in a formula contains a QName that is not the uncovered QName or the QName of any one of the formula's fact variables.");
                    dts.ValidatedFormula = false;
                }
            }
        }

        /// <summary>
        /// Indicate when a discovered named dimension has the wrong dimension type.
        /// </summary>
        /// <param name="qname">qname of the dimension to lookup</param>
        /// <returns></returns>
        private Dimension GetDimensionByName(string qname, string dimensionType)
        {
            // Strips the prefix, so "dim:Region" becomes "Region"; a name with no colon gives
            // IndexOf -1 and the whole string is used. Because only the local name is compared,
            // dimensions with the same local name in different namespaces are not told apart.
            string dimensionName = qname.Substring(qname.IndexOf(':') + 1);

            foreach (Dimension onDimension in dts.DtsDimension.Dimensions)
            {
                // Both the concept local name and the dimension type have to match; a dimension
                // found under the other type counts as not found, and that is how a wrong
                // dimension type is reported.
                if (onDimension.Concept.Name.Equals(dimensionName) && onDimension.DimensionType.Equals(dimensionType))
                {
                    return onDimension;
                }
            }

            return null;
        }

        /// <summary>
        /// Validate conflicting aspect rules
        /// </summary>
        /// <param name="formula">Formula</param>
        private void ValidateConflictingAspectRules(FormulaXBRL formula)
        {
            // A formula fails validation if its period rule contains a child instant element and its concept rule specifies a concept qname whose
            // period type is duration, or if its period rule contains a child duration-start element and its concept rule specifies a concept qname
            // whose period type is instant.
            if (formula.PeriodAspectFormula != null && formula.ConceptAspectFormula != null && formula.ConceptAspectFormula.Qname != null)
            {
                // Get concept if we know what string want to search for
                string conceptName = formula.ConceptAspectFormula.Qname.LocalName;
                // Lookup is by local name only, and the result is used without a null check, so
                // the concept has to exist in the DTS.
                Concept conceptTemp = dts.GetConceptByName(conceptName);

                // && binds tighter than ||, so this reads as (duration and instant child) or
                // (instant and duration-start child).
                if (conceptTemp.PeriodType == Concept.EnumPeriodType.Duration && formula.PeriodAspectFormula.Instant != null ||
                    conceptTemp.PeriodType == Concept.EnumPeriodType.Instant && formula.PeriodAspectFormula.DurationStart != null)
                {
                    log.Error("Formula error: The formula has conflicting aspect period rule and concept aspect rule");
                    dts.ValidatedFormula = false;
                }

                // A formula fails validation if its concept rule specifies a concept qname whose data type is not numeric
                // and the formula specifies an aspect rule for the unit aspect.
                if ((!Normalization.IsNumeric(conceptTemp.SchemaElement.ElementSchemaType)) && formula.UnitAspectFormula != null)
                {
                    log.Error("Formula error: The formula has conflicting aspect unit rule and concept aspect rule");
                    dts.ValidatedFormula = false;
                }
            }
        }

        /// <summary>
        /// A formula fails validation if it is defined to use a non-dimensional aspect model and specifies one or more explicit or typed
        /// dimension rules.
        /// </summary>
        /// <param name="formula">Formula</param>
        private void ValidateAspectModel(FormulaXBRL formula)
        {
            if (formula.IsAspectModelNonDimensional == true)
            {
                if (formula.ExplicitDimensionAspectFormulas.Count > 0 || formula.TypedDimensionAspectFormulas.Count > 0)
                {
                    log.Error("Formula error: The formula: " + formula.Label + " includes an aspect rule for an aspect that is not defined in the formula's aspect model.");
                    dts.ValidatedFormula = false;
                }
            }
        }

        /// <summary>
        /// Returns the item type
        /// </summary>
        /// <param name="item">fact item</param>
        /// <returns>tuple or not-tuple</returns>
        private string GetLocation(FactItem item)
        {
            string propertyItem = "not-tuple";

            // The result is used without a null check, so the fact's concept has to be found by
            // its local name.
            if (dts.GetConceptByName(item.FactElement.Name.LocalName).SubstitutionGroup == Concept.EnumSubstitutionGroup.Tuple)
            {
                propertyItem = "tuple";
            }

            return propertyItem;
        }

        /// <summary>
        /// Locate the specific Locator by xlink label
        /// </summary>
        /// <param name="arc">Arc</param>
        /// <param name="label">xlink:label of the locator</param>
        /// <returns>Specific locator</returns>
        private Locator GetLocator(Arc arc, string label)
        {
            // Searches every extended link in the arc's linkbase document, not just the arc's own
            // link, so the first locator with a matching label anywhere in that document wins.
            foreach (ExtendedLink extendedLink in ((LinkbaseDocument)arc.ExtendedLinkParent.ParentDocument).ExtendedLinks)
            {
                foreach (Locator locator in extendedLink.Locators)
                {
                    if (label.Equals(locator.Label))
                    {
                        return locator;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get the child fact variable defined by a label
        /// </summary>
        /// <param name="variableSet">Variable set</param>
        /// <param name="variableSetArc">Variable set arc</param>
        /// <returns></returns>
        private FactVariable GetFactVariable(VariableSet variableSet, VariableSet variableSetArc)
        {
            // Returns the first fact variable whose Label equals the arc's To, or null when there
            // is none.
            foreach (FactVariable factVariable in variableSet.FactVariables)
            {
                if (factVariable.Label.Equals(variableSetArc.To))
                {
                    return factVariable;
                }
            }

            return null;
        }
    }
}
