/*
 * Holds the selectable values of an enumerated property: a key-to-label dictionary, the role it
 * was computed from, the element type and a DomainElement list derived from the dictionary.
 * DomainElement equality depends only on Qname, so elements with different labels or target roles
 * compare equal when their Qname matches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaxonomyReader;
using XbrlConverter.App;
using XbrlConverter.App.Messages;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlConverter.Model;

public class DomainElement
{
    public string Label { get; set; }
    public string Qname { get; set; }

    public string TargetRole { get; set; }

    public override bool Equals(object obj)
    {
        return obj is DomainElement element &&
               Qname == element.Qname;
    }

    public override int GetHashCode()
    {
        // Uses only Qname, which keeps it consistent with Equals; a null Qname hashes as 0 through
        // the default comparer.
        return 1866484111 + EqualityComparer<string>.Default.GetHashCode(Qname);
    }
}

/// <summary>
/// Предоставляет список значений для свойства.
/// </summary>
public class EnumItemsCollection : IEnumItems
{
    /// <summary>
    /// Created lazily by EnumItems.
    /// </summary>
    private Dictionary<string, string> _enumItems;
    private ObservableCollection<DomainElement> _domainElements;

    #region свойства исходящих из enum

    private XsdType _elType = XsdType.String;

    public XsdType ElType
    {
        get => _elType;
        set => _elType = value;
    }

    /// <summary>
    /// Список значений.
    /// </summary>
    public Dictionary<string, string> EnumItems => _enumItems ?? (_enumItems = new Dictionary<string, string>());

    /// <summary>
    /// Роль для вычисления списка элементов.
    /// </summary>
    public string EnumRole { get; set; }

    /// <summary>
    /// Built once, on first read, from the dictionary's keys (Qname) and values (Label), with
    /// TargetRole left null; keys added to EnumItems later do not appear in the cached collection.
    /// </summary>
    public ObservableCollection<DomainElement> DomainElements => _domainElements ?? (_domainElements = new ObservableCollection<DomainElement>(EnumItems.Keys.Select(
        p => new DomainElement { Qname = p, Label = EnumItems[p] })));

    #endregion
}
