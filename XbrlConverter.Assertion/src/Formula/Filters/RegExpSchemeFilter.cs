/*
 * Keeps each fact whose context identifier scheme contains a match for Pattern, or, with
 * Complement, each fact without one. The pattern is normalized once at construction and is not
 * anchored, so "ex" matches any scheme containing "ex".
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Instance;
using Linkbase;
using Taxonomy;

public class RegExpSchemeFilter: Filter
{
    private string _pattern;

    public string Pattern
    {
        get { return this._pattern; }
        set { this._pattern = value; }
    }

    public RegExpSchemeFilter(Resource resource, DTS dts) : base(resource, dts)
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
            // Success is judged by match length, so an empty match, such as "z*" against a scheme
            // without z, is treated as no match.
            var result = Regex.Match(itemToFilter.ContextRef.IdentifierScheme, this._pattern);
            if (this.Complement ? result.Length <= 0 : result.Length > 0)
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
