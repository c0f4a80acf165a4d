/*
 * Builds and reuses the facts, value objects, element lookups and labels that tie each taxonomy
 * tree node to its instance data. Nodes get a shared FactValue keyed by axis-member path, and each
 * fact is linked to a ValueClass keyed by path and period, so equal values are shared rather than
 * duplicated. Elements are found by resolving an href to a schema, first from the loaded taxonomy
 * maps, then from AdditionalTaxonomies, and finally by loading the schema from disk and caching it
 * there. Labels fall back from the element's own schema to every loaded schema and finally to the
 * href. Presentation-tree searches return the chain of hrefs from a matching node up to its link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TaxonomyReader;
using TaxonomyReaderApp;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using System.Web;
using XBRLConverter.Model;
using XBRLConverter.Services;
using XBRLConverter.ViewModel;
using XBRLConverter.Log;

namespace XBRLConverter.Xbrl_Handle
{
    /// <summary>
    /// Созадет дерево, всем элементам которого привязаны факты(фаркт содержит контекст), периоды и другие параметры необходимые для создания инстанса. 
    /// ТАКСОНОМИЯ ->ДЕРЕВО ХЭШСИТЕМ
    /// </summary> 
    public partial class TreeViewTaxonomyBuilder
    {        
        /// <summary>
        /// Applies typed-domain edits in two passes, removals first and then renames, to the opened
        /// dimensions matched by Href. Each pass also updates the facts, tuples and filter for the
        /// member. The tuple instance creator is rebuilt only if at least one domain was removed or
        /// renamed.
        /// </summary>
        public void ModifyTypedDomainsInDefinition(List<HycDimension> removedDomains, List<HycDimension> changedFilter, List<HycDimension> openedDimensions)
        {            
            bool doCreateFactsOfTypedMember = false;

            foreach (var dim in removedDomains)
            {
                var currentDim = openedDimensions.FirstOrDefault(d => d.Href == dim.Href);
                foreach (var dom in dim.Domains)
                {
                    // A removed domain is matched by its display name. Facts, tuple members and
                    // filter entries are cleared only when the member is still present in the
                    // opened dimension.
                    var currentDomain = currentDim.Domains.FirstOrDefault(d => d.DisplayName == dom.DisplayName);
                    if (currentDomain != null)
                    {                        
                        RemoveFactsOfRemovedTypedMember(dim, dom.DisplayName);
                        RemoveTupleTypedMember(dim, dom.DisplayName);
                        _filter.DeleteOpenDimensionMember(dim.ElementId, dom.DisplayName);
                        currentDim.Domains.Remove(currentDomain);

                        doCreateFactsOfTypedMember = true;
                    }
                }
            }

            foreach (var dim in changedFilter)
            {//Все факты, что созданы по оси dim будут пересозданы(имя в осевом члене в хемси изменится)
                var currentDim = openedDimensions.FirstOrDefault(d => d.Href == dim.Href);
                foreach (var dom in dim.Domains)
                {
                    // A renamed domain is looked up by its old name. The opened list is updated
                    // only if that name is found. Facts, tuples, the filter and the notification
                    // are renamed or sent for every entry, found or not.
                    var currentDomain = currentDim.Domains.FirstOrDefault(d => d.DisplayName == dom.OldName);
                    if (currentDomain != null)
                        currentDomain.DisplayName = dom.DisplayName;                    

                    RenameFactsOfRenamedTypedMember(dim, dom.OldName, dom.DisplayName);
                    RenameTupleTypedMember(dim, dom.OldName, dom.DisplayName);
                    
                    _filter.RenameOpenDimensionMember(dim.ElementId, dom.OldName, dom.DisplayName);
                    _mediator.Notify(MessageType.OpenDimensionMemberChanged, new OpenDimensionMemberChangedInfo(dim.ElementId, dom.OldName, dom.DisplayName));

                    doCreateFactsOfTypedMember = true;
                }
            }

            // Rebuilding from the current XBRLInstance makes the creator pick up the removed or
            // renamed typed members. It is skipped when both input lists produce no change.
            if (doCreateFactsOfTypedMember)
                _data.Package.AspectTupleInstanceCreator = new AspectTupleInstanceCreator(_data.Package.XBRLInstance);
            
        }

        /// <summary>
        /// Walks the hierarchy depth-first and appends each node whose taxonomy element is not
        /// abstract. Abstract parents are skipped, but their children are still visited. The result
        /// is in pre-order. Labels are not requested, so only the element lookup runs.
        /// </summary>
        private void FindAllHycElements(HycElement hycElement, List<HycElement> hycElements)
        {
            string elLabel = "";
            var el = GetElement(hycElement.Href, ref elLabel, false, "", "");
            if (!el.IsAbstract)
                hycElements.Add(hycElement);

            if (hycElement.Children != null && hycElement.Children.Count > 0)
            {
                foreach (var child in hycElement.Children)
                    FindAllHycElements(child, hycElements);
            }
        }

        private void SetPreferredLabel(string preferredLabelRole, TreeViewItem node2)
        {
            // A null role leaves the node's existing PreferredLabelRole untouched.
            if (preferredLabelRole != null)
            {//If the preferred role (alternative name of the delineator) is not specified, the default will be chosen.
                node2.PreferredLabelRole = preferredLabelRole;
                // A non-abstract node shown with the start label reports at the start date, not
                // the default report date. Abstract nodes keep their date.
                if (!node2.IsAbstract && preferredLabelRole == START_LABEL)
                    node2.ReportDate = ReportDateStart;
            }
        }

        //Fact can have this nodes, but can have not these nodes
        private void CreateFactOrTakeFromList(TreeViewItem node, string preferredLabelRole, bool forTyped)
        {
            // The label role is set before the abstract check, so abstract nodes get it too but
            // never receive a fact.
            SetPreferredLabel(preferredLabelRole, node);

            if (node.IsAbstract)
                return;

            //Key contains members via one dash
            try
            {            
                // The lookup uses the node's axis-member path. On a miss, the node's own Fact is
                // registered under its KeyPath. Later nodes with the same key then share that
                // single FactValue object.
                string key = node.AxisMemberId;
                // The check and the inserts into Facts and FactValueObjects must happen as one
                // step. Otherwise two threads building nodes with the same key could both miss and
                // both try to add.
                lock (objForLock) //Who is the first one, creates the fact
                {
                    FactValue fv;
                    if (Facts.TryGetValue(key, out fv))
                        node.Fact = fv;
                    else
                    {					
                        //Try to find the fact. If it is founded, factBO is assigned. If not founded, a new one is created
                        if (node.ElType == XsdType.none)
                            TryToFindNumericOrNonNumericType(node.Fact);

                        //This preparation was in BeforeInstanceSerialization, but thus the XBRLToExcel files were not displayed correctly in VS                        
                        Facts.Add(node.Fact.KeyPath, node.Fact);
                        //Check if there is already such a value with the same value, attributes and set of parents
                        CheckIfFactValueObjectExist(node.Fact);
                        // After the fact's current-period value is linked, a value object is also
                        // attached for each configured context period.
                        foreach (var contextPeriod in Package.ContextPeriods)
                            AddFactValueObjectForPastPeriod(contextPeriod, node.Fact);
                        
                        // For typed members, the ids of definition nodes that contain this concept
                        // and axis path are gathered from every definition-bearing schema. They
                        // are kept on the fact so that related cubes can be found later without
                        // searching again.
                        if (forTyped)
                        {
                            //Optimization for multicube selection                            
                            List<string> definitionTypedNodesId = new List<string>();
                            foreach (var xsd in TaxonomyAndAllImportsWithDefinitionsOnly)
                                SearchInDefinitionWithoutFact(node.NamespacePrefix + ":" + node.NameForInstance, node.AxisesWithMembersPath, xsd, definitionTypedNodesId);
                            node.Fact.TypedNodeId = definitionTypedNodesId;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only when more than one typed node id is given. It walks up from the node to the
        /// first ancestor, or the node itself, whose Href is in the list. Every other listed node
        /// found in the tree is then collapsed.
        /// </summary>
        public void ReloadSameCubes(TreeViewItem node, List<string> typedNodeId, ObservableCollection<TreeViewItem> treeViewItems, RadTreeListView radTreeListView)
        {           
            if (typedNodeId.Count > 1)
            {                
                var currentNode = node;
                while (!typedNodeId.Contains(currentNode.Href))
                    currentNode = currentNode.Parent;

                foreach (string tn in typedNodeId)
                    if (tn != currentNode.Href)
                        FindNodeAndCollapse(tn, treeViewItems, radTreeListView, node);
            }            
        }

        /// <summary>
        /// Searches the whole tree recursively, including under nodes that match. Each match whose
        /// parent is marked filled has that parent reset to unfilled and collapsed, and the view is
        /// then asked to bring the parent and the current item into view. A parent that is already
        /// unfilled is left alone.
        /// </summary>
        public void FindNodeAndCollapse(string tn, ObservableCollection<TreeViewItem> treeViewItems, RadTreeListView radTreeListView, TreeViewItem currentTreeViewItem)
        {
            foreach (TreeViewItem tvi in treeViewItems)
            {
                if (tvi.Href == tn)
                {
                    if (tvi.Parent != null && tvi.Parent.IsNodeFilled)
                    {                        
                        tvi.Parent.IsNodeFilled = false;
                        tvi.Parent.IsExpanded = false;
                        radTreeListView.ExpandItemIntoView(new List<TreeViewItem>() { tvi.Parent, currentTreeViewItem, currentTreeViewItem });
                    }
                }
                FindNodeAndCollapse(tn, tvi.Children, radTreeListView, currentTreeViewItem);
            }
        }

        /// <summary>
        /// Links the fact to a shared ValueClass keyed by its date-free key path plus period. A
        /// duration fact uses the current context period's start and end. An instant fact uses its
        /// ReportDate as start and null as end. If the key already exists, the fact adopts that
        /// existing value and is recorded as one more parent. Otherwise the fact's own value
        /// becomes the stored object.
        /// </summary>
        public void CheckIfFactValueObjectExist(FactValue fact)
        {
            DateTime? periodStart = null;
            DateTime? periodEnd = null;
            if (fact.PeriodType == XsdPeriodType.duration)
            {
                periodStart = Package.CurrentContextPeriod.StartDate;
                periodEnd = Package.CurrentContextPeriod.EndDate;
            }
            else
                periodStart = fact.ReportDate;

            string currentValueKey = ValueClass.GetKey(fact.KeyPathWithoutDate, periodStart, periodEnd);

            //If there is not such value, that FactValue is added
            ValueClass currentValue;
            if (!FactValueObjects.TryGetValue(currentValueKey, out currentValue))
                AddFactValueObjectValue(fact.Value, currentValueKey, fact, "", false);
            else //Такое значение уже есть - счетчик
            {
                fact.Value = currentValue;
                currentValue.AddParent(fact, false, "");
            }

            // The same keying is repeated for the additional period, and the result is stored in
            // AdditionalValue.
            if (Package.IsAdditionalPeriodNeeded)
            {
                if (fact.PeriodType == XsdPeriodType.duration)
                {
                    periodStart = Package.CurrentAdditionalContextPeriod.StartDate;
                    periodEnd = Package.CurrentAdditionalContextPeriod.EndDate;
                }
                else
                {                    
                    // For an instant fact, a start-of-period fact is keyed on the day before the
                    // additional period starts, and any other instant fact on its end date. For
                    // example, if the additional period starts on day D, the key uses D minus one
                    // day.
                    if (fact.IsForStartOfPeriod(Package))
                        periodStart = Package.CurrentAdditionalContextPeriod.StartDate.AddDays(-1);
                    else
                        periodStart = Package.CurrentAdditionalContextPeriod.EndDate;
                }

                currentValueKey = ValueClass.GetKey(fact.KeyPathWithoutDate, periodStart, periodEnd);
                currentValue = null;
                //If there is not such value, that FactValue is added
                if (!FactValueObjects.TryGetValue(currentValueKey, out currentValue))
                    AddFactValueObjectValue(fact.AdditionalValue, currentValueKey, fact, "", true);
                else //Such a value already exists - counter
                {//To the last FactValue, it's added.
                    fact.AdditionalValue = currentValue;
                    currentValue.AddParent(fact, true, "");
                }
            }
        }

        /// <summary>
        /// Stamps the key onto the value, records the fact as its parent, and registers it.
        /// Dictionary.Add throws if the key is already present, so callers first check with
        /// TryGetValue.
        /// </summary>
        private void AddFactValueObjectValue(ValueClass value, string currentValueKey, FactValue fact, string periodName, bool isAdditional)
        {
            value.Key = currentValueKey;
            value.AddParent(fact, isAdditional, periodName);
            FactValueObjects.Add(value.Key, value);
        }

        /// <summary>
        /// Resolves the fact's XBRL item type by following its custom type's base-type chain until
        /// it reaches an xbrli base type. For example, "p:myType:::x" yields "myType". If myType is
        /// based on "p:midType", and midType is based on "xbrli:someItemType", then "someItemType"
        /// is parsed as an XsdType. The result is cached in additionalTypes, and SetUnit runs after
        /// every resolution, cached or not.
        /// </summary>
        public void TryToFindNumericOrNonNumericType(FactValue fact)
        {
            if (!string.IsNullOrEmpty(fact.ElType_str))
            {
                try
                {
                    // Takes the text before ":::", then the segment after the first colon. A
                    // string with no colon throws here, and the exception is logged by the catch
                    // below.
                    string baseTypeName = fact.ElType_str.Split(new string[] { ":::" }, StringSplitOptions.None)[0].Split(':')[1];
                    if (additionalTypes.ContainsKey(baseTypeName))
                    {
                        fact.ElType = additionalTypes[baseTypeName];
                        SetUnit(fact);
                        return;
                    }

                    ComplexType itemType = GetBaseType(baseTypeName);
                    while (!itemType.baseType.Contains("xbrli:")) //The type can have a lot of base types                    
                        itemType = GetBaseType(itemType.baseType.Split(':')[1]);
                    if (itemType != null)
                    {
                        // Enum.Parse throws for a base type name that XsdType does not define. In
                        // that case the type is not cached, and the error is logged.
                        fact.ElType = (XsdType)Enum.Parse(typeof(XsdType), itemType.baseType.Replace("xbrli:", ""));
                        SetUnit(fact);
                        additionalTypes.Add(baseTypeName, fact.ElType);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("TryToFindNumericOrNonNumericType", ex);
                }
            }
        }

        /// <summary>
        /// Same base-type resolution as the FactValue overload, applied to an element's Type. No
        /// unit is set here. The result shares the additionalTypes cache with the fact overload.
        /// </summary>
        public void TryToFindNumericOrNonNumericType(ElementBO el)
        {
            if (!string.IsNullOrEmpty(el.Type_str))
            {
                try
                {
                    string baseTypeName = el.Type_str.Split(new string[] { ":::" }, StringSplitOptions.None)[0].Split(':')[1];
                    if (additionalTypes.ContainsKey(baseTypeName))
                    {
                        el.Type = additionalTypes[baseTypeName];
                        return;
                    }

                    ComplexType itemType = GetBaseType(baseTypeName);
                    while (!itemType.baseType.Contains("xbrli:")) //The type can have a lot of base types                    
                        itemType = GetBaseType(itemType.baseType.Split(':')[1]);
                    if (itemType != null)
                    {
                        el.Type = (XsdType)Enum.Parse(typeof(XsdType), itemType.baseType.Replace("xbrli:", ""));
                        additionalTypes.Add(baseTypeName, el.Type);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("TryToFindNumericOrNonNumericType", ex);
                }
            }
        }

        /// <summary>
        /// Returns the first definition link, across all definition-bearing schemas, whose extended
        /// link role equals the fact's EnumRole. If nothing matches, the incoming definition is
        /// returned. Pass null to search the whole set, because a non-null value ends the outer
        /// loops after the first linkbase.
        /// </summary>
        private DefinitionLinkBO GetDefinitionFromTaxonomy(IEnumItems fact, DefinitionLinkBO definition)
        {
            foreach (var xsd in TaxonomyAndAllImportsWithDefinitionsOnly)
            {
                if (xsd.DefLink != null)
                {
                    foreach (var defLinkbase in xsd.DefLink)
                    {
                        foreach (var dlink in defLinkbase.DefintionLinks)
                            if (dlink.ExtendedLinkRole == fact.EnumRole)
                            {
                                definition = dlink;
                                break;
                            }
                        if (definition != null)
                            break;
                    }
                }
                if (definition != null)
                    break;
            }
            return definition;
        }

        /// <summary>
        /// Returns the first complex type with this exact name across all loaded schemas, or null
        /// if none declares it.
        /// </summary>
        private ComplexType GetBaseType(string typeName)
        {
            ComplexType itemType = null;
            foreach (var txsd in TaxonomyAndAllImports)
            {
                if (txsd.Value.ComplexTypes != null)
                    itemType = txsd.Value.ComplexTypes.FirstOrDefault(t => t.name == typeName);

                if (itemType != null)
                    break;
            }
            return itemType;
        }

        /// <summary>
        /// True as soon as any child's href satisfies IsLineItem for this definition. An empty list
        /// gives false.
        /// </summary>
        private bool HasLineItems(List<PresentationBO> children, DefinitionLinkBO definition)
        {
            foreach (var presentation in children)
            {
                if (IsLineItem(presentation.Href, definition) != null)
                    return true;
            }
            return false;
        }       

        /// <summary>
        /// Возвращает имя без схемы файла. 
        /// </summary>
        /// <param name="href">Полное имя включая схему файла.</param>
        /// <param name="namespacePrefix">Возвращаемый префикс пространства имен</param>
        /// <returns>Имя без схемы файла.</returns>
        public static string GetNameWithoutFileScheme(string href, ref string namespacePrefix)
        {
            //Newly created facts don't have href. As a result of the heading appears null
            int indexSharp = GetIndexOf(href, '#');
            // Everything after the first '#' is kept. For example, "s.xsd#pre_Assets" gives
            // "pre_Assets", and the split at the first '_' then yields prefix "pre" and name
            // "Assets". A null href passes through as null, and namespacePrefix is left unchanged
            // when there is no underscore.
            string name = indexSharp == -1 ? href : href.Remove(0, indexSharp + 1);

            int indexUnderscore = GetIndexOf(name, '_');
            if (indexUnderscore != -1)
            {
                namespacePrefix = name.Substring(0, indexUnderscore);
                name = name.Remove(0, indexUnderscore + 1);
            }

            return name;
        }

        /// <summary>
        /// Linear scan for the first occurrence of a character. Null, empty and not-found all
        /// return -1. For example, "ab#c" with '#' returns 2.
        /// </summary>
        private static int GetIndexOf(string str, char ch)
        {
            int index = -1;

            if (str != null && str.Length > 0)
            {
                for (index = 0; index < str.Length; index++)
                    if (str[index] == ch)
                        break;

                if (index == str.Length)
                    index = -1;
            }

            return index;
        }

        /// <summary>
        /// Ищет элемент в полной таксономии по имени
        /// </summary>
        /// <param name="fullnmsp">Пространство имен схемы</param>
        /// <param name="elementName">Имя элемента</param>
        /// <param name="xsd">Схема, в которой найден элемент</param>
        /// <returns>Элемент таксономии</returns>
        public ElementBO GetElement(string fullnmsp, string elementName, out XsdBO xsd)
        {
            // Looks in the element-only schemas first. Only schemas whose TargetNamespace equals
            // fullnmsp are considered, and the name must match exactly with ordinal comparison.
            // The found element's Href is rebuilt as schema name plus '#' plus id, and xsd reports
            // the schema it came from.
            xsd = null;
            ElementBO element = null;

            foreach (XsdBO itemXsd in TaxonomyAndAllImportsWithElementsOnly)            
            {
                if (itemXsd.TargetNamespace == fullnmsp)
                {
                    // The length check is a cheap filter applied before the full ordinal
                    // comparison.
                    int targetLength = elementName.Length;
                    List<ElementBO> elementsByName = itemXsd.GetElementsByName(elementName);
                    int count = elementsByName.Count();
                    for (int i = 0; i < count; ++i)
                    {
                        ElementBO el = elementsByName[i];
                        string name = el.Name;
                        if (name != null && name.Length == targetLength && string.Equals(name, elementName, StringComparison.Ordinal))
                        {
                            element = el;
                            break;
                        }
                    }
                }
                if (element != null)
                {
                    element.Href = GetHref(itemXsd.XsdName, element.Id);
                    xsd = itemXsd;
                    break;
                }
            }

            // Extension schemas that were loaded on demand are searched only when the main set has
            // no match.
            if (element == null)
            {
                foreach (var itemXsd in AdditionalTaxonomies)
                {//Searching in extension taxonomies in the already found element.
                    if (itemXsd.TargetNamespace == fullnmsp)
                        element = itemXsd.GetElementsByName(elementName).FirstOrDefault(el => el.Name == elementName);
                    if (element != null)
                    {
                        element.Href = GetHref(itemXsd.XsdName, element.Id);
                        xsd = itemXsd;
                        break;
                    }
                }
            }

            return element;
        }

        /// <summary>
        /// При вызове единица загружается из общей таксономии
        /// </summary>
        /// <param name="schemaPath">Полный путь к схеме. Если путь задан, он используется</param>
        public ElementBO GetElement(string href, ref string elLabel, bool labelNeeded, string preferredLabelRole, string schemaPath)
        {
            // Wraps the lookup so that any exception is logged and null is returned instead.
            try
            {
                return GetElement(href, ref elLabel, labelNeeded, preferredLabelRole, schemaPath, "");
            }
            catch (Exception ex)
            {
                Logger.Log.Error("GetElement", ex);
            }
            return null;
        }

        public ElementBO GetElement(string href, ref string elLabel, bool labelNeeded, string preferredLabelRole, string schemaPath, string actualSchemaPath)
        {
            // The placeholder schema is replaced by the resolved one inside the full overload and
            // is then discarded.
            var xsd = new XsdBO();
            return GetElement(href, ref elLabel, labelNeeded, preferredLabelRole, schemaPath, actualSchemaPath, ref xsd);
        }

        /// <summary>
        /// При вызове единица загружается из общей таксономии
        /// </summary>
        /// <param name="schemaPath">Полный путь к схеме. Если путь задан, он используется</param>
        public ElementBO GetElement(string href, ref string elLabel, bool labelNeeded, string preferredLabelRole, string schemaPath, string actualSchemaPath, ref XsdBO xsd)
        {
            // Resolves the schema from the href, finds the element by id, and optionally fills
            // elLabel. Returns null, after logging, on any exception, including a schema that
            // failed to load.
            try
            {
                string elId;
                xsd = GetXSDForElementByHref(href, schemaPath, out elId, actualSchemaPath);

                var element = GetElementFromXSD(elId, xsd);

                // A label is produced only when requested. If no element exists for the id, the
                // role type with that id supplies its definition as the label for finite-list
                // items.
                if (labelNeeded)
                    if (element != null)
                        elLabel = GetLabel(href, preferredLabelRole, xsd);
                    else
                    {//Check for the availability of a label for a finite list of items.
                        var roleType = xsd.RoleTypes.FirstOrDefault(x => x.Id == elId);
                        if (roleType != null)
                            elLabel = roleType.Definition;
                    }

                // The element's Href is overwritten with the href the caller passed, not the
                // decoded form.
                if (element != null)
                    element.Href = href;

                return element;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("GetElement", ex); 
            }

            return null;
        }

        /// <summary>
        /// Searches for finite list items
        /// </summary>
        public string GetLabelRoleName(XsdBO xsd, string href, string schemaPath, string actualSchemaPath)
        {
            // The href is URL-decoded and split on '#'. The part after the first '#' is treated as
            // a role type id. Returns the role definition, or "" when there is no match or when an
            // error was logged.
            try
            {
                href = HttpUtility.UrlDecode(href);
                var hrefs = href.Split(new char[] { '#' });
                string elId = hrefs[1];

                var roleType = xsd.RoleTypes.FirstOrDefault(x => x.Id == elId);
                if (roleType != null)
                    return roleType.Definition;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("GetLabelRoleName", ex);
            }

            return "";
        }

        /// <summary>
        /// Looks up by id only. It returns null when the schema has no element list or the id is
        /// absent, and the not-found case is logged.
        /// </summary>
        private static ElementBO GetElementFromXSD(string elId, XsdBO xsd)
        {
            ElementBO element = null;
            if (xsd.Elements != null)
                element = xsd.Elements.FirstOrDefault(e => e.Id == elId);

            if (element == null)
                Log.Logger.Log.Error("Элемент не найден GetElementFromXSD: " + elId);

            return element;
        }

        /// <summary>
        /// Same resolution as the private overload, with no actual schema path for relative
        /// references.
        /// </summary>
        public XsdBO GetXSDForElementByHref(string childHref, string schemaPath, out string elId)
        {
            return GetXSDForElementByHref(childHref, schemaPath, out elId, "");
        }

        /// <summary>
        /// Retrieves a scheme for the item on the href, If the scheme is not added to the general map, It defines another scheme or uses the cache.
        /// </summary>
        private XsdBO GetXSDForElementByHref(string childHref, string schemaPath, out string elId, string actualSchemaPath)
        {
            // Resolves the schema for an href. The part before '#' is lowercased and looked up in
            // TaxonomyAndAllImports, then among AdditionalTaxonomies. Failing both, the schema is
            // loaded from disk and appended to AdditionalTaxonomies, so a later call for the same
            // schema is answered from that list. elId receives the part after the first '#'. An
            // href without '#' throws on the index.
            XsdBO xsd = null;

            childHref = HttpUtility.UrlDecode(childHref);
            var hrefs = childHref.Split(new char[] { '#' });
            elId = hrefs[1];
            string schemaName = hrefs[0].ToLower();

            TaxonomyAndAllImports.TryGetValue(schemaName, out xsd);                       

            //Searches among the created bases of extended taxonomies
            if (xsd == null)
            {
                xsd = AdditionalTaxonomies.FirstOrDefault(x => x.XsdName.ToLower() == schemaName);
                if (xsd == null)
                {
                    var taxonomyLoader = new TaxonomyReader.TaxonomyLoader(TaxonomyDirPath, SerializedDirPath, null, Version, TaxonomiesNameFolder, CatalogPath, PathToTaxonomyDir);

                    // With no path given, the schema location is taken from the first presentation
                    // node for this id. If that gives nothing, the path falls back to
                    // TaxonomyDirPath plus the schema name from the href.
                    if (String.IsNullOrEmpty(schemaPath))
                    {
                        List<HrefPlusTreeViewItem> nodesHrefs = new List<HrefPlusTreeViewItem>();
                        PresentationBO pr = null;
                        foreach (XsdBO item in TaxonomyAndAllImportsWithPresentationsOnly)
                        {
                            pr = FindFirstPresentationElement(item, hrefs[1], nodesHrefs);
                            if (pr != null)
                                break;
                        }

                        if (pr != null && !string.IsNullOrEmpty(pr.Element_Href_Schema_Path))
                            schemaPath = Loader.ChangeHttpAddressesToLocalFromMetaInfo(pr.Element_Href_Schema_Path);

                        if (string.IsNullOrEmpty(schemaPath))
                            schemaPath = TaxonomyDirPath + hrefs[0];
                    }
                    else if(schemaPath.Contains("#"))
                    {//так авто-дешборд
                        // Any fragment after '#' in a supplied path is dropped, leaving only the
                        // file path.
                        var paths = schemaPath.Split(new char[] { '#' });
                        schemaPath = paths[0];                        
                    }
                    
                    // Relative paths are resolved from the directory of actualSchemaPath when it
                    // is given, or otherwise from TaxonomyDirPath.
                    if (schemaPath.Contains("../"))
                    {//schemaPath is relative
                        string path = schemaPath;                        
                        if (!String.IsNullOrEmpty(actualSchemaPath))
                        {//actualSchemaPath used and completed                            
                            schemaPath = Path.GetDirectoryName(actualSchemaPath);
                        }
                        else
                        {//actualSchemaPath not used, standart
                            schemaPath = TaxonomyDirPath;
                        }

                        // Each leading "../" moves one directory up and removes three characters
                        // from the path. For example, base C:\t\x\y with "../../b/c.xsd" becomes
                        // C:\t, and the result is C:\t\b\c.xsd. The loop assumes every "../" is at
                        // the front.
                        while (path.Contains("../"))
                        {
                            schemaPath = Directory.GetParent(schemaPath).FullName;
                            path = path.Substring(3, path.Length - 3);
                        }
                        schemaPath = schemaPath + "\\" + path.Replace("/", "\\");
                    }

                    try
                    {
                        // A load failure is logged, and null is returned without caching, so the
                        // next call tries the load again.
                        xsd = taxonomyLoader.LoadEntireTaxonomy(schemaPath, true, null, null);
                        AdditionalTaxonomies.Add(xsd);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error("GetXSDForElementByHref", ex);
                        return null;
                    }
                }
            }

            return xsd;
        }

        /// <summary>
        /// Retrieves a Label for the item on the href
        /// </summary>
        /// <param name="childHref"></param>
        /// <param name="preferredLabelRole"></param>
        /// <param name="xsd"></param>
        public string GetLabel(string childHref, string preferredLabelRole, XsdBO xsd)
        {
            // Tries the element's own schema first, then every loaded schema in turn, stopping at
            // the first non-empty label. If none has a label, the href itself is returned, so the
            // result is never empty for a non-empty href.
            string label = GetLabelFromEntireTaxonomy(childHref, xsd, preferredLabelRole);
            
            if (string.IsNullOrEmpty(label))
            {//Label not founded in xsd
                foreach (var item in TaxonomyAndAllImports)
                {//Such as real estate, there are `competitors`, for which there are no labels in these schemes
                    label = GetLabelFromEntireTaxonomy(childHref, item.Value, preferredLabelRole);
                    if (!string.IsNullOrEmpty(label))
					{
                        break;
					}
				}
            }

			if (string.IsNullOrEmpty(label))
				label = childHref;

			return label;
        }        

		/// <summary>
		/// Labels are fetched by lowercased href. With no preferred role, the order is: the
		/// standard label role in Russian, then any Russian label, then the first label whose
		/// lowercased href matches. With a preferred role, the order is: that role in Russian, then
		/// that role with a matching href. Returns "" when the schema has no labels for the href or
		/// none qualify.
		/// </summary>
		public static string GetLabelFromEntireTaxonomy(string childHref, XsdBO xsd, string preferredLabelRole)
        {
            string label = "";
            
            childHref = childHref.ToLower();
            List<LabelBO> labels = xsd.GetLabelsByHref(childHref);

            if (labels != null)
            {
                LabelBO labelBO;
                if (string.IsNullOrEmpty(preferredLabelRole))
                {
                    labelBO = labels.FirstOrDefault(l => l.LabelRole == TreeViewTaxonomyBuilder.LABEL && l.Language == "ru");
                    if (labelBO == null)
                        labelBO = labels.FirstOrDefault(l => l.Language == "ru");
                    if (labelBO == null)
                        labelBO = labels.FirstOrDefault(l => l.GetHrefLower() == childHref);
                }
                else
                {
                    labelBO = labels.FirstOrDefault(l => l.LabelRole == preferredLabelRole && l.Language == "ru");
                    if (labelBO == null)
                    {
                        int count = labels.Count();
                        for (int i = 0; i < count; ++i)
                        {
                            var l = labels[i];
                            if (l.GetHrefLower() == childHref && l.LabelRole == preferredLabelRole)
                            {
                                labelBO = l;
                                break;
                            }
                        }
                    }
                }
                
                if (labelBO != null)
                {
                    label = labelBO.Label;
                }
            }
            return label;
        }        

        /// <summary>
        /// Builds an href in the same "schema#id" form that the lookups above split on '#'.
        /// </summary>
        private string GetHref(string xsdName, string id)
        {
            return xsdName + "#" + id;
        }        

        /// <summary>
        /// Finds the first presentation node for an id and fills nodesHrefs from that node up to
        /// its link, deepest first. A match on the presentation link itself returns an empty
        /// PresentationBO with only the link's href recorded. That empty object has no schema path,
        /// so the href-based path fallback is used.
        /// </summary>
        private PresentationBO FindFirstPresentationElement(XsdBO taxonomy, string id, List<HrefPlusTreeViewItem> nodesHrefs)
        {            
            PresentationBO pr = null;
            foreach(var defLinkBase in taxonomy.PresLink)
            {
                foreach (var prlink in defLinkBase.PresentationLinks)
                {                    
                    if (prlink.Href.Split(new char[] { '#' })[1] == id)
                    {
                        nodesHrefs.Add(new HrefPlusTreeViewItem() { Href = prlink.Href });
                        return new PresentationBO();
                    }

                    foreach (PresentationBO presentation in prlink.Presentations)
                    {
                        pr = FindFirstPresentationElementInPresentationBO(presentation, id, nodesHrefs);
                        if (pr != null)
                        {
                            // The matched node and its descendants on the path were already added
                            // by the recursive search. Here the top-level presentation is added,
                            // and then the link is added last.
                            nodesHrefs.Add(new HrefPlusTreeViewItem() { Href = presentation.Href });
                            nodesHrefs.Add(new HrefPlusTreeViewItem() { Href = prlink.Href });
                            return pr;
                        }
                    }
                }
            }
            return pr;
        }

        /// <summary>
        /// Depth-first search that returns the first node whose href id equals id. As the recursion
        /// unwinds, each ancestor's child on the path is appended, so the list grows from the match
        /// upward. The node passed in is not added by this method.
        /// </summary>
        private PresentationBO FindFirstPresentationElementInPresentationBO(PresentationBO pr, string id, List<HrefPlusTreeViewItem> nodesHrefs)
        {
            if (pr.Href.Split(new char[] { '#' })[1] == id)
            {                
                return pr;
            }
            else
            {
                PresentationBO newNode = null;
                if (pr.Children != null)
                {
                    foreach (PresentationBO presentation in pr.Children)
                    {
                        newNode = FindFirstPresentationElementInPresentationBO(presentation, id, nodesHrefs);
                        if (newNode != null)
                        {
                            nodesHrefs.Add(new HrefPlusTreeViewItem() { Href = presentation.Href });
                            return newNode;
                        }
                    }
                }
                return newNode;
            }
        }

        /// <summary>
        /// Collects every path to nodes matching id and the optional label role among pr's
        /// descendants. Each match starts a new list holding its own href. On return, every list
        /// created inside a child's subtree gets that child's href appended, so each list reads
        /// from the match up to just below pr. Cancellation returns false at once and may leave the
        /// lists partly built.
        /// </summary>
        private bool FindAllPresentationElementInPresentationBO(PresentationBO pr, string id, string labelRole, 
            List<List<HrefPlusTreeViewItem>> listOfNodesHrefs, System.Threading.CancellationToken token)
        {
            bool res = false;
            if (pr.Children != null)
            {
                foreach (PresentationBO presentation in pr.Children)
                {                    
                    if (token.IsCancellationRequested)
                        return false;

                    if (presentation.Href.Split(new char[] { '#' })[1] == id && 
                        (labelRole == "" || labelRole == presentation.PreferredLabelRole))
                    {//If there is a preferred role of a label, the criteria of its occurrence in the href label are added                        
                        listOfNodesHrefs.Add(new List<HrefPlusTreeViewItem>() { new HrefPlusTreeViewItem() { Href = presentation.Href } });
                        res = true;
                    }

                    // Only lists added during this child's recursion, those after countBefore,
                    // receive this child's href. Lists from earlier siblings are left alone.
                    int countBefore = listOfNodesHrefs.Count;
                    if (FindAllPresentationElementInPresentationBO(presentation, id, labelRole, listOfNodesHrefs, token))
                    {
                        foreach (var nodesHrefs in listOfNodesHrefs.Skip(countBefore))
                        {
                            if (token.IsCancellationRequested)
                                return false;

                            nodesHrefs.Add(new HrefPlusTreeViewItem() { Href = presentation.Href });
                        }
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Checks only the given node, not its children. A match adds a new one-element path list.
        /// An empty labelRole matches any preferred role.
        /// </summary>
        private bool FindAllPresentationElementInOnePresentationBO(PresentationBO pr, string id, string labelRole,
           List<List<HrefPlusTreeViewItem>> listOfNodesHrefs)
        {
            bool res = false;            

            if (pr.Href.Split(new char[] { '#' })[1] == id &&
                (labelRole == "" || labelRole == pr.PreferredLabelRole))
            {//If there is a preferred role of a label, the criteria of its occurrence in the href label are added                        
                listOfNodesHrefs.Add(new List<HrefPlusTreeViewItem>() { new HrefPlusTreeViewItem() { Href = pr.Href } });
                res = true;
            }            

            return res;
        }

               
    }
}
