/*
 * Filters numeric facts by an XPath boolean test evaluated with the fact's unit node as the
 * context item, inverted when IsComplement is set. The split works as in the general filter. When
 * IsDependOnFactVariables is false, EvaluateFilter does the filtering and CheckMatch accepts
 * everything; when it is true, EvaluateFilter passes the list through and CheckMatch tests each
 * item with the dependent values. There is no sequence handling and no timeout check here.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter;
using XbrlAssertionNet.Utilities;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using System.Linq;
#endregion

namespace XbrlAssertionNet.Filters;

public class GeneralMeasuresFilter : UnitCoverFilter
{
    private string test;

    /// <summary>
    /// Cache for DependOnVariables; it stays null until the property is first read.
    /// </summary>
    private System.Collections.Generic.ISet<System.Xml.XmlQualifiedName> dependOnVariable;

    public GeneralMeasuresFilter(ITaxonomyXBRL taxonomy,
        generalMeasures filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        XbrlTaxonomyNet.IParentChild parent)
        : base(taxonomy, resource, arc, link, parent)
    {
        this.test = filterResource.test;
    }

    public static Filter CreateFilter(ITaxonomyXBRL taxonomy,
        generalMeasures filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        XbrlTaxonomyNet.IParentChild parent)
    {
        return new GeneralMeasuresFilter(taxonomy, filterResource, resource, arc, link, parent);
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
            // On the first read, the variables referenced by the test are added to the base set,
            // and that set is cached so the test is not parsed again.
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
        // The references are parsed on each call with the evaluator's namespace manager, and the
        // values are resolved from the supplied variables, which are empty from EvaluateFilter.
        var forExpr = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, this.Test);
        var varVals = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, this.Taxonomy,
            xpath2ExpressionEvaluator.InstanceDocument, forExpr, variables, false);

        // The context item is the unit node, so callers check IsNumeric before calling.
        return xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, varVals, fact.Unit.XdmNode);
    }

    public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList)
    {
        if (IsDependOnFactVariables)
        {
            return itemList;
        }

        // Non-numeric facts and non-Fact items are dropped in both branches, so the complement
        // keeps only numeric facts whose unit fails the test.
        return IsComplement
            ? itemList.Where(p => p is Fact && ((Fact)p).IsNumeric && !CheckTest(xpath2ExpressionEvaluator, (Fact)p, new List<XPath2ExpressionNet.IExpressionVariable>())).ToList()
            : itemList.Where(p => p is Fact && ((Fact)p).IsNumeric && CheckTest(xpath2ExpressionEvaluator, (Fact)p, new List<XPath2ExpressionNet.IExpressionVariable>())).ToList();
    }


    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        if (!IsDependOnFactVariables)
        {
            return true;
        }
        var varList = GetExpressionVarsFromCombination(dependentVariableValues);
        // A non-numeric fact or non-Fact item fails even under the complement.
        if (itemToFilter is Fact factItem && factItem.IsNumeric)
        {
            var result = CheckTest(xpath2ExpressionEvaluator, factItem, varList);
            return IsComplement ? !result : result;
        }
        return false;
    }
}
