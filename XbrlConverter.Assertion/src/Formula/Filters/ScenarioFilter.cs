/*
 * Keeps each fact whose context scenario satisfies the resource's test expression, evaluated as a
 * boolean with the scenario element as context, or, with Complement, each fact that fails it.
 * Facts without a scenario are decided without evaluating the test. AspectCovered reports
 * complete-scenario while Cover is set.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using Entity;
using Instance;
using Linkbase;
using Taxonomy;

public class ScenarioFilter : Filter
{
    private string _test;
    public string Test
    {
        get { return this._test; }
        set { this._test = value; }
    }
    private List<string> aspectCovered;

    public ScenarioFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        // A missing test attribute becomes an empty string, and whitespace runs are collapsed to
        // single spaces.
        var test = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
        test = test.TrimEnd().TrimStart();
        test = Regex.Replace(test, "\\s+", " ");

        this._test = test;
    }

    /// <summary>
    /// While Cover is true the list is recreated on each read. Otherwise the field is returned as
    /// it stands, which is null until such a read.
    /// </summary>
    public override List<string> AspectCovered
    {
        get
        {
            if (this.Cover)
            {
                this.aspectCovered =
                [
                    // scenario
                    "complete-scenario",
                ];
            }

            return this.aspectCovered;
        }
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        this.dts = dts;

        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            // Facts with no scenario never match the test, so they are kept only when Complement
            // is set.
            if (itemToFilter.ContextRef.ScenarioElement == null)
            {
                if (this.Complement)
                {
                    matchingFacts.Add(itemToFilter);
                }
                continue;
            }

            // The scenario element is the evaluation context, so paths in the test read the
            // scenario content, and variable values come from variableSet.
            var test = EvaluateExpression<bool>(this.Test, variableSet,
                itemToFilter.ContextRef.ScenarioElement);

            if (this.Complement ? !test : test)
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
