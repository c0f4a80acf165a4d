/*
 * Keeps each fact whose XML parent element has the local name taken from a parent QName, or, with
 * Complement, each fact whose parent differs. The constructor reads the QName from a qname element
 * under a parent element of the resource. It evaluates a qnameExpression element when one is
 * present, and that result replaces the literal. Only local names are compared, so prefixes and
 * namespaces play no part.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Instance;
using Linkbase;
using Taxonomy;

public class ParentFilter : Filter
{
    private string _parent;

    public string Parent
    {
        get { return this._parent; }
        set { this._parent = value; }
    }
    public ParentFilter(Resource resource, DTS dts) : base(resource, dts)
    {
        // The first qname element in document order whose own parent is named parent is used, at
        // any depth.
        XElement qname = resource.ResourceXElement.Descendants()
            .Where(d => d.Parent.Name.LocalName.Equals("parent") && d.Name.LocalName.Equals("qname"))
            .FirstOrDefault();
        if (qname != null)
        {
            string parent = qname.Value;
            // Trims both ends and collapses each whitespace run to one space; for example "  a:b
            // \n" becomes "a:b".
            parent = parent.TrimEnd().TrimStart();
            parent = Regex.Replace(parent, "\\s+", " ");

            this._parent = parent;
        }

        XElement qnameExpression = resource.ResourceXElement.Descendants()
            .Where(d => d.Parent.Name.LocalName.Equals("parent") && d.Name.LocalName.Equals("qnameExpression"))
            .FirstOrDefault();
        if (qnameExpression != null)
        {
            string parent = qnameExpression.Value;
            parent = parent.TrimEnd().TrimStart();
            parent = Regex.Replace(parent, "\\s+", " ");

            // The expression is evaluated once, here, without a variable set, so the parent name
            // is fixed for the filter's lifetime.
            this._parent = EvaluateExpression<string>(parent);
        }
    }

    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        this.dts = dts;

        var matchingFacts = new List<FactItem>();

        // Parent must have been set before this call. Everything up to the first colon is dropped,
        // so "xbrli:xbrl" gives "xbrl". A name without a colon stays whole, because IndexOf
        // returns -1.
        string parent = this.Parent.Substring(this.Parent.IndexOf(':') + 1);
        foreach (var itemToFilter in itemsToFilter)
        {
            if (this.Complement ? !itemToFilter.FactElement.Parent.Name.LocalName.Equals(parent)
                    : itemToFilter.FactElement.Parent.Name.LocalName.Equals(parent))
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
