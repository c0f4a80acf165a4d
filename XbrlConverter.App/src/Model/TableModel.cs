/*
 * Holds a table's label and role; non-breaking spaces in the label become plain spaces, and a null
 * label stays null.
 */
using System;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model;

public class TableModel
{
    public TableModel(string? label, string role)
    {
        Label = label?.Replace('\u00A0', ' ');
        Role = role;
    }

    public string Label { get; }

    /// <summary>
    /// Значение Role сгруппированной Network 
    /// </summary>
    public string Role { get; }
}
