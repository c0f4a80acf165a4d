/*
 * Builds and caches value lists for enumerated concepts by walking the taxonomy's definition
 * links. GetEnumItems picks the concept's linkrole and returns the cached collection for its qname
 * when one exists. Otherwise it creates a collection and fills it through SetEnum2Items for
 * extensible-enumerations 2.0 types, or through SetEnumItems for all other types. Both fill
 * methods find the domain concept's locator in each definition link of the role and follow usable
 * domain-member arcs one level down, adding each member concept as a key with its label. The cache
 * is emptied by Clear, which runs when a PackageSetNullMessage arrives and on Dispose; Dispose
 * also unregisters from the weak messenger.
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

/// <summary>
/// Содержит методы для создания коллекций значений из таксономии.
/// </summary>
public class EnumItemsFactoryTaxonomy : ObservableRecipient, IEnumItemsFactory, IDisposable, IRecipient<PackageSetNullMessage>
{
    /// <summary>
    /// The taxonomy that every link, locator, arc and label lookup below queries.
    /// </summary>
    protected ITaxonomyXBRL _taxonomy;

    /// <summary>
    /// Словарь коллекций значений. Ключом является полное имя свойства, включая имя таксономии.
    /// </summary>
    private Dictionary<string, IEnumItems> _items = new Dictionary<string, IEnumItems>();

    public EnumItemsFactoryTaxonomy(ITaxonomyXBRL taxonomy)
    {
        _taxonomy = taxonomy;
        // Setting IsActive to true makes ObservableRecipient call OnActivated, which registers for
        // the package-reset message.
        IsActive = true;
    }

    protected override void OnActivated()
    {
        // The handler forwards to Receive, so a package reset clears the cache.
        WeakReferenceMessenger.Default.Register<EnumItemsFactoryTaxonomy, PackageSetNullMessage>(this, (r, m) =>
        {
            r.Receive(m);
        });
    }
    
    public void Receive(PackageSetNullMessage message)
    {
        Clear();
    }

    /// <summary>
    /// The same empty instance is returned on every read of EmptyItemsCollection.
    /// </summary>
    private ObservableCollection<DomainElement> _emptyItemsCollection = new ObservableCollection<DomainElement>();


    /// <summary>
    /// Возвращает пустой набор значений.
    /// </summary>
    public ObservableCollection<DomainElement> EmptyItemsCollection => _emptyItemsCollection;

    /// <summary>
    /// Возвращает коллекцию значений для свойства.
    /// </summary>
    /// <param name="concept">Информация, относящаяся к свойству.</param>
    /// <returns>Коллекция значений.</returns>
    /// <exception cref="System.ArgumentNullException">Передан параметр null</exception>
    public IEnumItems GetEnumItems(IConcept concept)
    {
        if (concept == null)
        {
            throw new System.ArgumentNullException();
        }

        // Cache key: concepts that share a qname share one collection, whichever role is used.
        string name = concept.Qname.ToString();
        // EnumLinkrole takes precedence, and ?? tests only for null, so an empty EnumLinkrole is
        // not replaced by Enum2Linkrole and leads to the exception below.
        string role = concept.EnumLinkrole ?? concept.Enum2Linkrole;

        if (string.IsNullOrEmpty(role))
            throw new ArgumentException("Передан концепт с пустым значением параметра EnumLinkrole и EnumLinkrole2");

        IEnumItems items = null;

        _items.TryGetValue(name, out items);

        if (items != null) return items;

        EnumItemsCollection collection = new()
        {
            EnumRole = role
        };

        //Загрузка привязанных значений
        if (concept.Type.Namespace.Equals("http://xbrl.org/2020/extensible-enumerations-2.0"))
        {
            if (concept.Type.Name == "enumerationItemType")
                collection.ElType = XsdType.QName;
            else if(concept.Type.Name == "enumerationSetItemType")
                collection.ElType = XsdType.EnumListValue;

            SetEnum2Items(concept, collection);
        }
        else
        {
            collection.ElType = XsdType.String;
            SetEnumItems(concept, collection);
        }
        // Cached only after filling completes, so a lookup that throws leaves no entry behind.
        _items.Add(name, collection);

        return collection;
    }

    /// <summary>
    /// Прочитывает таксономию для определения значений свойства.
    /// </summary>
    /// <param name="concept">Информация о свойстве.</param>
    /// <param name="fact">Объект со списком значений свойства.</param>
    public void SetEnumItems(IConcept concept, IEnumItems fact)
    {
        //Список значений
        if ((fact.ElType == XsdType.String) && fact.EnumItems.Count() == 0)
        {
            // Only string-typed collections that are still empty are filled, so a collection that
            // is already loaded is left as it is.
            IEnumerable<Link> links = _taxonomy.GetTaxonomyLinkByRole(fact.EnumRole).Where(p => p.link is definitionLink);
            // The list always starts with a blank entry whose key and label are both empty.
            fact.EnumItems.Add("","");

            foreach (var link in links)
            {
                var m1 = _taxonomy.GetConceptByQname(concept.EnumDomain);
                // Links in which the domain concept has no locator are skipped.
                var locator = _taxonomy.GetLocatorByHref(link, m1.href).FirstOrDefault();

                if (locator == null) continue;

                // Only direct domain-member arcs with usable set to true are followed; arcs that
                // are not DefinitionArc fail the cast and are excluded.
                foreach (var arc in _taxonomy.GetArcByStartLabel(link, locator.label).Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member" && (p as DefinitionArc)?.usable == true))
                {
                    if (_taxonomy.GetElementByLabelInsideLink(link, arc.to).FirstOrDefault() is Locator locator1)
                    {
                        var element = _taxonomy.GetElementByHref(locator1.href).FirstOrDefault();
                        if (element == null) continue;
                        if (element is IConcept concept1)
                        {
                            // The Russian label for the link's role; when none exists, the key
                            // itself is used as the label.
                            string label = _taxonomy.GetConceptLabelByHrefForRole(concept1.href, link.Role, "ru").FirstOrDefault();

                            // The key is prefix:name, with the prefix found in or added to the
                            // namespace manager; prefix abc and name X give abc:X, and an empty
                            // prefix leaves just X.
                            string prefix = Utility.FindOrAddPrefix(_taxonomy.NamespaceManager, concept1.Qname.Namespace);
                            string name = concept1.Qname.Name;
                            if (!string.IsNullOrEmpty(prefix))
                            {
                                name = prefix + ":" + concept1.Qname.Name;
                            }
                            // When a member appears in several links, its first occurrence wins;
                            // labels are trimmed.
                            if (!fact.EnumItems.ContainsKey(name))
                                fact.EnumItems.Add(name, string.IsNullOrEmpty(label) ? name : label.Trim());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one concept under a namespace#name key. Example: namespace ns and name Member give
    /// ns#Member; an empty namespace gives just Member.
    /// </summary>
    private void AddToEnum2Items(IConcept concept, IEnumItems fact, string targetRole)
    {
        string label = _taxonomy.GetConceptLabelByHrefForRole(concept.href, targetRole, "ru").FirstOrDefault();
        string name = concept.Qname.Name;
        if (!string.IsNullOrEmpty(concept.Qname.Namespace))
        {
            name = concept.Qname.Namespace + "#" + concept.Qname.Name;
        }

        if (!fact.EnumItems.ContainsKey(name))
            fact.EnumItems.Add(name, string.IsNullOrEmpty(label) ? name : label.Trim());
    }

    public void SetEnum2Items(IConcept concept, IEnumItems fact)
    {
        if ((fact.ElType == XsdType.QName || fact.ElType == XsdType.EnumListValue))
        {
            if (fact.EnumItems.Count() == 0)
            {
                IEnumerable<Link> links = _taxonomy.GetTaxonomyLinkByRole(fact.EnumRole).Where(p => p.link is definitionLink);
                // The blank entry is added only for single-value QName types; set-valued types
                // start with no entry.
                if (fact.ElType != XsdType.EnumListValue)
                {
                    fact.EnumItems.Add("", "");
                }


                foreach (Link link in links)
                {
                    IConcept c = _taxonomy.GetConceptByQname(concept.Enum2Domain);

                    // When the head is usable, the domain concept itself is added before its
                    // members; the ContainsKey check keeps it to one entry across links.
                    if (concept.Enum2HeadUsable)
                    {
                        AddToEnum2Items(c, fact, link.Role);
                    }
                    var locator = _taxonomy.GetLocatorByHref(link, c.href).FirstOrDefault();

                    // Links in which the domain concept has no locator are skipped.
                    if (locator == null) continue;

                    // As in SetEnumItems, only direct, usable domain-member arcs are followed.
                    foreach (var arc in _taxonomy.GetArcByStartLabel(link, locator.label).Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member" && (p as DefinitionArc)?.usable == true))
                    {
                        if (_taxonomy.GetElementByLabelInsideLink(link, arc.to).FirstOrDefault() is Locator locator1)
                        {
                            var element = _taxonomy.GetElementByHref(locator1.href).FirstOrDefault();
                            if (element == null) continue;
                            if (element is IConcept concept1)
                            {
                                AddToEnum2Items(concept1, fact, link.Role);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Очищает коллекцию кэшированных значений.
    /// </summary>
    public void Clear()
    {
        // After this call, the next GetEnumItems for any concept rebuilds its collection from the
        // taxonomy.
        _items.Clear();
    }

    public void Dispose()
    {
        Clear();
        // Removes every weak-messenger registration of this object, so later package resets no
        // longer reach it.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
