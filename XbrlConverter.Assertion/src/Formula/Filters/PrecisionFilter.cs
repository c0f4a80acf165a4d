/*
 * Keeps numeric, non-nil facts whose precision is at least Minimum, or, with Complement, those
 * below it. Nil and non-numeric facts are dropped in both modes. Minimum is the integer result of
 * evaluating the resource's minimum attribute once in the constructor.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Instance;
using Linkbase;
using Taxonomy;

public class PrecisionFilter : Filter
{
    private int _minimum;

    public int Minimum
    {
        get { return this._minimum; }
        set { this._minimum = value; }
    }
    public PrecisionFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        var minimum = (string)resource.ResourceXElement.Attribute("minimum") ?? string.Empty;
        minimum = minimum.TrimEnd().TrimStart();
        minimum = Regex.Replace(minimum, "\\s+", " ");

        // A result that does not parse as an int leaves Minimum at 0, and a result of "3" gives 3.
        int.TryParse(this.EvaluateExpression<string>(minimum), out this._minimum);
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            // These facts are skipped before the Complement test, so Complement never brings them
            // back.
            if (itemToFilter.IsNilSpecified ||
                !itemToFilter.Concept.IsNumeric)
            {
                continue;
            }

            // For example, with Minimum 2 a precision of 3 is kept normally, and a precision of 1
            // is kept only with Complement.
            if (this.Complement ? itemToFilter.Precision < this.Minimum
                    : itemToFilter.Precision >= this.Minimum)
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
