/*
 * Keeps each fact whose context entity identifier contains a match for Pattern, or, with
 * Complement, each fact with no match. The pattern is whitespace-normalized once at construction
 * and applied unanchored, so "12" matches "A12B".
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using Instance;
using Linkbase;
using Taxonomy;

public class RegExpIdentifierFilter : Filter
{
    private string _pattern;

    public string Pattern
    {
        get { return this._pattern; }
        set { this._pattern = value; }
    }

    public RegExpIdentifierFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        var pattern = (string)resource.ResourceXElement.Attribute("pattern") ?? string.Empty;
        pattern = pattern.TrimEnd().TrimStart();
        pattern = Regex.Replace(pattern, "\\s+", " ");
        this._pattern = pattern;
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            // The match length decides the result. A pattern that can match empty text, such as
            // "a*" against "bcd", counts as no match. An empty pattern keeps facts only with
            // Complement.
            var result = Regex.Match(itemToFilter.ContextRef.Identifier, this._pattern);
            if (this.Complement ? result.Length <= 0 : result.Length > 0)
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
