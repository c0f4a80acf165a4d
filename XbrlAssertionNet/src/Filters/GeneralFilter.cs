/*
 * Keeps or drops facts by evaluating the filter's XPath boolean test with each fact's node as the
 * context item, and IsComplement inverts the outcome. IsDependOnFactVariables decides where the
 * work happens. When it is false, EvaluateFilter filters the whole list at once, and CheckMatch
 * and CheckSequence let everything through. When it is true, EvaluateFilter passes the list
 * unchanged, and CheckMatch or CheckSequence run the test later with the dependent variable
 * values. Every evaluation goes through CheckTestInt, which resolves the test's variable values
 * and checks the timeout before evaluating.
 */
#region Using directives

using System;
using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_general_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using System.Linq;
using System.Xml;

#endregion

namespace XbrlAssertionNet.Filters;

public class GeneralFilter : Filter
{
    private string test;
    /// <summary>
    /// The owning fact variable, which is either the parent itself or the nearest FactVariable
    /// ancestor; if it is null, CheckTestInt never takes its sequence branch.
    /// </summary>
    private FactVariable factVariable;

    /// <summary>
    /// Cache for DependOnVariables; it stays null until that property is first read.
    /// </summary>
    private System.Collections.Generic.ISet<System.Xml.XmlQualifiedName> dependOnVariable;

    public GeneralFilter(ITaxonomyXBRL taxonomy,
        general filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        : base(taxonomy, resource, arc, link, parent)
    {
        this.test = filterResource.test;
        // A filter placed directly under a fact variable uses that parent; otherwise the tree is
        // searched upward for one.
        if (parent is FactVariable)
        {
            this.factVariable = (FactVariable)parent;
        }
        else
        {
            this.factVariable = Utils.GetParentOfType<FactVariable>(parent);
        }
    }

    public static Filter CreateFilter(ITaxonomyXBRL taxonomy,
        general filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
    {
        return new GeneralFilter(taxonomy, filterResource, resource, arc, link, parent);
    }

    public string Test
    {
        get
        {
            return this.test;
        }
    }

    public override System.Collections.Generic.ISet<System.Xml.XmlQualifiedName> DependOnVariables
    {
        get
        {
            // On the first read, the test expression is parsed for variable references, which are
            // added to the base set, and that base set is cached; later reads skip the parse.
            if (this.dependOnVariable == null)
            {
                base.AddDependOnVariables(Utils.GetVaribles(Taxonomy.NamespaceManager, Test));
                this.dependOnVariable = base.DependOnVariables;
            }
            return this.dependOnVariable;
        }
    }

    private bool CheckTest(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        Fact fact, System.Collections.Generic.IList<XPath2ExpressionNet.IExpressionVariable> variables)

    {
        return this.CheckTestInt(xpath2ExpressionEvaluator, fact, variables, false);
    }

    /// <summary>
    /// Passing true bypasses the sequence expansion in CheckTestInt, so CheckSequence tests each
    /// fact only against its own node.
    /// </summary>
    private bool CheckTestInSequence(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        Fact fact, System.Collections.Generic.IList<XPath2ExpressionNet.IExpressionVariable> variables)

    {
        return this.CheckTestInt(xpath2ExpressionEvaluator, fact, variables, true);
    }

    private bool CheckTestInt(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        Fact fact, System.Collections.Generic.IList<XPath2ExpressionNet.IExpressionVariable> variables, bool checkSequence = false)

    {
        // Variable references are parsed again on every call, here using the evaluator's namespace
        // manager rather than the taxonomy's one used by DependOnVariables.
        var forExpr = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, this.Test);
        // The variables list is empty when called from EvaluateFilter; from CheckMatch and
        // CheckSequence it carries the dependent values.
        var varVals = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, this.Taxonomy,
            xpath2ExpressionEvaluator.InstanceDocument, forExpr, variables, false);
        VariableSet.CheckTimeout();
        // Sequence expansion applies only for a plain check whose filter depends on fact variables
        // and whose owning variable is bound as a sequence.
        if (!checkSequence && IsDependOnFactVariables && factVariable != null && factVariable.IsBindAsSequence)
        {
            var firstFactFromSeqFinal = fact;
            // Picks the first stored sequence for the variable whose first item has the same XDM
            // value as the fact. If none matches, or the fact is null, the result is an empty
            // list, so the loop does not run and the method returns false.
            var seq = VariableSet.VariableSequences[factVariable.Name]
                .Where(seq => seq.Any() && firstFactFromSeqFinal != null && firstFactFromSeqFinal.GetXdmValue.Equals(seq[0].GetXdmValue())).FirstOrDefault() ?? new List<IFactItem>();
            foreach (var s in seq)
            {
                VariableSet.CheckTimeout();
                // Members that are not Fact are skipped, and the first member whose node passes
                // the test makes the whole check succeed.
                if (s is Fact fact1 && xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, varVals, fact1.XdmNode))
                {
                    return true;
                }
            }
            return false;
        }
        return xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, varVals, fact.XdmNode);
    }

    public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList)
    {
        if (IsDependOnFactVariables)
        {
            return itemList;
        }

        // Non-Fact items are dropped in both branches. Example: for facts A and B where only A
        // passes the test, the result is [A], or [B] when the complement is set.
        return IsComplement
            ? itemList.Where(p => p is Fact && !CheckTest(xpath2ExpressionEvaluator, (Fact)p, new List<XPath2ExpressionNet.IExpressionVariable>()))
                .ToList()
            : itemList.Where(p => p is Fact && CheckTest(xpath2ExpressionEvaluator, (Fact)p, new List<XPath2ExpressionNet.IExpressionVariable>()))
                .ToList();
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        if (!IsDependOnFactVariables)
        {
            return true;
        }
        // Turns the dependent fact values into expression variables for the test.
        var varList = GetExpressionVarsFromCombination(dependentVariableValues);
        if (itemToFilter is Fact factItem)
        {
            var result = CheckTest(xpath2ExpressionEvaluator, factItem, varList);
            return IsComplement ? !result : result;
        }
        // A non-Fact item fails whether or not the complement is set.
        return false;
    }

    public override IList<IFactItem> CheckSequence(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemsToFilter, IList<XPath2ExpressionNet.IExpressionVariable> dependentVariableValues)
    {
        if (!IsDependOnFactVariables)
        {
            return itemsToFilter;
        }
        // Items that are not Fact are removed; each Fact is kept according to its own test result,
        // inverted when IsComplement is set.
        return itemsToFilter.Where(p =>
        {
            if (p is Fact factItem)
            {
                return IsComplement ? !CheckTestInSequence(xpath2ExpressionEvaluator, factItem, dependentVariableValues) : CheckTestInSequence(xpath2ExpressionEvaluator, factItem, dependentVariableValues);
            }
            return false;
        }).ToList();
    }
}
