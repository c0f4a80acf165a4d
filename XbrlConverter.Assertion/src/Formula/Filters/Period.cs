/*
 * Keeps each fact for which the resource's test expression yields the string "true", or, with
 * Complement, each fact where it yields anything else. The test is evaluated with the variable set
 * and with the fact's element as context. The test text is normalized once in the constructor, and
 * the period aspect cover comes from PeriodCoverFilter.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using Instance;
using Linkbase;
using Taxonomy;

public class Period : PeriodCoverFilter, IPeriodFilter
{
    private string _test;

    public string Test
    {
        get { return this._test; }
        set { this._test = value; }
    }
    public Period(Resource resource, DTS dts) : base(resource, dts)
    {
        // A missing test attribute becomes an empty string rather than null. Whitespace runs are
        // then collapsed to single spaces.
        var test = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
        test = test.TrimEnd().TrimStart();
        test = Regex.Replace(test, "\\s+", " ");

        this._test = test;
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        this.dts = dts;
        
        this.namespaces = dts.DtsFormula.Namespaces;
        
        var matchingFacts = new List<FactItem>();

        foreach (FactItem itemToFilter in itemsToFilter)
        {
            string test = EvaluateExpression<string>(this._test, variableSet, itemToFilter.FactElement);

            // The comparison is on the string form and is case-sensitive, so a result of "True" is
            // treated as not true.
            if (this.Complement ? !test.Equals("true") : test.Equals("true"))
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
