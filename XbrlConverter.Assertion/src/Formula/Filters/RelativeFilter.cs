/*
 * Keeps each fact that agrees with a fact bound to another variable on the aspects that are not
 * covered. The decision is made by an aspects checker obtained from the variable set. The other
 * variable's name is the resource's variable attribute, stored as it stands, or "" when absent.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using Entity;
using Instance;
using Linkbase;
using Taxonomy;

public class RelativeFilter : Filter
{
    private string _variable;

    public string Variable
    {
        get { return this._variable; }
        set { this._variable = value; }
    }

    public RelativeFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        var variable = (string)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
        this._variable = variable;
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        var matchingFacts = new List<FactItem>();

        string relativeVariable = this.Variable.Substring(this.Variable.IndexOf(':') + 1);

        // The filter's own Variable names the related fact variable, and its bound facts are
        // looked up under the same key.
        var factVariable = variableSet.GetFactVariable(this.Variable, variableSet);

        var comparedItems = variableSet.variableItems[this.Variable];

        if (comparedItems.Count == 0)
        {
            // With no bound facts nothing is kept, and Complement is not consulted here.
            return matchingFacts;
        }


        // The fact variable this filter belongs to is found through the filter's Label, and both
        // variables are then handed to the checker.
        var factVariabl = this.GetFactVariableFromFilter(this.Label, variableSet);

        foreach (var itemToFilter in itemsToFilter)
        {
            foreach (var comparedItem in comparedItems)
            {

                // A fact is added once for each bound fact it matches, so it can appear more than
                // once in the result.
                if (variableSet.GetFactAspectsChecker(factVariable, factVariabl).MatchUncoveredAspect(comparedItem, itemToFilter))
                {
                    matchingFacts.Add(itemToFilter);
                }
            }
        }
        return matchingFacts;
    }
}
