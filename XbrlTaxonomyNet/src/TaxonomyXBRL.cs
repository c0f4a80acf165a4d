/*
 * Loads an XBRL taxonomy from an entry-point schema into in-memory indexes and answers label, arc,
 * locator and concept lookups over them. LoadEP clears every index, then walks schemas recursively
 * on a task factory (ReadRefsFromXsdInt), collecting concepts, role types, namespace bindings and
 * linkbase paths; afterwards LoadAllLinkbases parses each linkbase, where ReadElementsInt maps
 * recognised XML elements to types and sends each created element through AddElement into
 * dictionaries keyed by href, per-link label, per-link arc source and role. Each phase counts its
 * outstanding tasks with a CountdownEvent and waits for zero before freezing its collections into
 * immutable snapshots. A shared namespace manager gathers prefix bindings from every schema and
 * linkbase root, so copied element fragments can later be parsed without their documents. Query
 * methods such as GetLabelByHref chain these indexes to go from an href to label text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;
using Tuple2 = System.Tuple<XbrlTaxonomyNet.IElement, XbrlTaxonomyNet.Link>;
using System.Collections.Generic;
using System.Xml.XPath;
using XPath2ExpressionNet.Utilities;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Immutable;
using log4net;
using XbrlTaxonomyNet.Dimension;
using System.Linq;
using XPath2ExpressionNet;
using Saxon.Api;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Globalization;

[assembly: InternalsVisibleTo("TaxonomyTest")]
namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Query methods read the index fields directly, so they return empty results or throw until
    /// LoadEP has run, and each LoadEP call swaps every index for a new empty collection before
    /// reading anything.
    /// </summary>
    public class TaxonomyXBRL : ITaxonomyXBRL
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found through reflection on the
        /// running method, so it needs no type literal.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until LoadAllLinkbases finishes; then it holds an immutable snapshot of the
        /// links bag, in the bag's enumeration order, which ConcurrentBag does not fix, so the
        /// order can differ between loads.
        /// </summary>
        private IList<Link> linksList;
        public IList<Link> Links => linksList;

        /// <summary>
        /// Receives every Link passed to AddElement while linkbases are parsed, repeats included;
        /// LoadAllLinkbases copies it into linksList and sets it to null.
        /// </summary>
        private ConcurrentBag<Link> links = new ConcurrentBag<Link>();

        /// <summary>
        /// Role URI to the links carrying that role; each list holds a given link only once, and
        /// the lists are plain List objects that are changed only under addElementsMonitor.
        /// </summary>
        private IDictionary<string, IList<Link>> linksByRole = new ConcurrentDictionary<string, IList<Link>>();
        public IDictionary<string, IList<Link>> LinksByRole => linksByRole;

        /// <summary>
        /// Full file path to the TaxonomyFile nodes for that path; CreateTaxonomyElementFile keeps
        /// one node per path, and LoadAllLinkbases uses these nodes as parents for linkbase
        /// contents.
        /// </summary>
        private IDictionary<string, IList<TaxonomyFile>> _taxonomyFileByPath = new ConcurrentDictionary<string, IList<TaxonomyFile>>();

        /// <summary>
        /// Filled by AddElement through IDictionary.Add, so a second parameter with the same
        /// qualified name throws.
        /// </summary>
        private IDictionary<XmlQualifiedName, Parameter> _taxonomyParameterByQname = new ConcurrentDictionary<XmlQualifiedName, Parameter>();
        /// <summary>
        /// Href to the href-bearing elements that are not locators; no duplicate check, so adding
        /// the same element twice lists it twice.
        /// </summary>
        private IDictionary<string, IList<IHrefElement>> elementByHref = new ConcurrentDictionary<string, IList<IHrefElement>>();
        /// <summary>
        /// Per link, href to the locators inside that link that point at it.
        /// </summary>
        private IDictionary<Link, IDictionary<string, IList<Locator>>> locatorByHref = new ConcurrentDictionary<Link, IDictionary<string, IList<Locator>>>();
        /// <summary>
        /// Per link, xlink label to the locators and resources carrying it; several elements may
        /// share one label.
        /// </summary>
        private IDictionary<Link, IDictionary<string, IList<ILabeledElement>>> resourceByLabel = new ConcurrentDictionary<Link, IDictionary<string, IList<ILabeledElement>>>();
        /// <summary>
        /// Per link, the from label of arcs to the arcs starting there.
        /// </summary>
        private IDictionary<Link, IDictionary<string, IList<Arc>>> arcByFromLablel = new ConcurrentDictionary<Link, IDictionary<string, IList<Arc>>>();
        private ConcurrentBag<Parameter> parameters = new ConcurrentBag<Parameter>();
        private IList<Parameter> parametersList;
        public IList<Parameter> Parameters => parametersList;

        /// <summary>
        /// Serialises every write to the index dictionaries; the inner Dictionary and List values
        /// are not concurrent collections, so every mutation of them has to happen while this lock
        /// is held. Monitor locks are reentrant, which lets CreateTaxonomyElement call AddElement
        /// while already holding it.
        /// </summary>
        private object addElementsMonitor = new object();

        /// <summary>
        /// LoadEP creates a new ThreadLocal for each load and disposes it when both phases are
        /// done, so every worker thread builds and reuses its own schema serializer only within one
        /// load.
        /// </summary>
        private ThreadLocal<XmlSerializer> schemaSerializer;

        public TaxonomyXBRL()
        {
            // Registers the code-page encodings that .NET Core leaves out by default, so readers
            // can decode taxonomy files declared in such encodings.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // The element-type maps must exist before any parsing, because ReadElementsInt decides
            // from them which XML elements become taxonomy elements.
            GetAssemblyTypes();
        }

        private Saxon.Api.XdmItem emptyInstanceDocument = null;
        /// <summary>
        /// Builds once and caches a Saxon document whose only content is an empty xbrl root element
        /// in the instance namespace; later calls return the cached item even when they pass a
        /// different processor.
        /// </summary>
        public XdmItem GetEmptyInstanceDocument(Processor processor = null)
        {
            Processor p = processor ?? XPath2Processor.Instance.Processor;
            if (emptyInstanceDocument == null)
            {
                XmlDocument doc1 = new XmlDocument();
                // The qualified name has no prefix, so the root is written as a default-namespace
                // element in the instance namespace.
                XmlElement el1 = doc1.CreateElement("xbrl", "http://www.xbrl.org/2003/instance");
                doc1.AppendChild(el1);
                DocumentBuilder builder = p.NewDocumentBuilder();
                emptyInstanceDocument = builder.Build(doc1);
            }
            return emptyInstanceDocument;
        }

        /// <summary>
        /// Hands out one TaxonomyFile per full path: the first call for a path registers the node
        /// it built, and any later call for the same FullName returns that first node, while the
        /// node built in the later call is not stored in the map.
        /// </summary>
        public IElement CreateTaxonomyElementFile(string fileName, string directortName, IParentChild parent = null)
        {
            lock (addElementsMonitor)
            {
                TaxonomyFile te = (TaxonomyFile)GenericElement.CreateTaxonomyElementFile(this, fileName, directortName, parent);

                // TryAdd reserves the path with an empty list and succeeds only for the first
                // caller; under the lock the following Add cannot race another registration.
                if (_taxonomyFileByPath.TryAdd(te.FullName, new List<TaxonomyFile>()))
                {
                    _taxonomyFileByPath[te.FullName].Add(te);
                    return te;
                }
                else
                {
                    return _taxonomyFileByPath[te.FullName].First();
                }
            }
        }

        /// <summary>
        /// Wraps a deserialized XML object in an IElement and indexes it; creation and indexing
        /// happen under one lock, so other tasks never see an element that exists but is not yet
        /// indexed.
        /// </summary>
        public IElement CreateTaxonomyElement(Object element, IParentChild parent = null)
        {
            lock (addElementsMonitor)
            {
                IElement te = GenericElement.CreateTaxonomyElement(this, element, parent);
                AddElement(te);
                return te;
            }
        }

        /// <summary>
        /// Sends the element through three independent switches: href indexing, then label, arc or
        /// link indexing, then parameter indexing. One element may land in more than one index; a
        /// Locator, for example, goes to locatorByHref in the first switch and, being labeled, to
        /// resourceByLabel in the second. Errors are thrown as plain exceptions and propagate to
        /// the caller.
        /// </summary>
        public void AddElement(IElement element)
        {
            lock (addElementsMonitor)
            {
                switch (element)
                {
                    case IHrefElement taxonomyElementHref:
                        switch (element)
                        {
                            // A locator is indexed per enclosing link by its href; a locator whose
                            // parent is not a Link throws.
                            case Locator taxonomyLocator:
                                switch (element.Parent)
                                {
                                    case Link taxonomyLink:
                                        // TryAdd creates the inner dictionary and list on first
                                        // use only; the Contains check below keeps a locator from
                                        // being listed twice under the same href.
                                        locatorByHref.TryAdd(taxonomyLink, new Dictionary<string, IList<Locator>>());
                                        locatorByHref[taxonomyLink].TryAdd(taxonomyLocator.href, new List<Locator>());
                                        if (!locatorByHref[taxonomyLink][taxonomyLocator.href].Contains(element))
                                        {
                                            locatorByHref[taxonomyLink][taxonomyLocator.href].Add(taxonomyLocator);
                                        }
                                        break;
                                    default:
                                        throw new Exception("Родительский элемент locator на является элементом link");
                                }
                                break;
                            default:
                                // Every other href element goes into one global map shared by all
                                // links, so looking up an href returns matches from every linkbase
                                // and schema.
                                elementByHref.TryAdd(taxonomyElementHref.href, new List<IHrefElement>());
                                elementByHref[taxonomyElementHref.href].Add(taxonomyElementHref);
                                break;
                        }
                        
                        break;
                }
                // Because the labeled case comes first, an element that implements ILabeledElement
                // never reaches the Arc or Link branches of this switch.
                switch (element)
                {
                    case ILabeledElement labeledElement:
                        // Each labeled element must carry a non-empty label; a null or empty label
                        // throws, as does a labeled element whose parent is not a Link.
                        if (labeledElement.label != null && labeledElement.label != string.Empty)
                        {
                            switch (element.Parent)
                            {
                                case Link taxonomyLink:
                                    resourceByLabel.TryAdd(taxonomyLink, new Dictionary<string, IList<ILabeledElement>>());
                                    resourceByLabel[taxonomyLink].TryAdd(labeledElement.label, new List<ILabeledElement>());
                                    if (!resourceByLabel[taxonomyLink][labeledElement.label].Contains(element))
                                    {
                                        resourceByLabel[taxonomyLink][labeledElement.label].Add(labeledElement);
                                    }
                                    break;
                                default:
                                    throw new Exception("Родительский элемент locator или resource на является элементом link");
                            }
                        }
                        else
                        {
                            throw new Exception("Значение label элемента locator или resource не должно быть пусто.");
                        }
                        break;
                    default:
                        switch (element)
                        {
                            // Arcs are indexed per link under their from label; an arc whose
                            // parent is not a Link is not indexed and raises no error, unlike
                            // locators and resources.
                            case Arc androaArc:
                                switch (element.Parent)
                                {
                                    case Link taxonomyLink:
                                        arcByFromLablel.TryAdd(taxonomyLink, new Dictionary<string, IList<Arc>>());
                                        arcByFromLablel[taxonomyLink].TryAdd(androaArc.from, new List<Arc>());
                                        if (!arcByFromLablel[taxonomyLink][androaArc.from].Contains(element))
                                        {
                                            arcByFromLablel[taxonomyLink][androaArc.from].Add(androaArc);
                                        }
                                        break;
                                }
                                break;
                            default:
                                switch(element)
                                {
                                    case Link taxonomyLink:
                                        // A link is listed once per role, but the links bag below
                                        // gets it on every call, so adding the same link twice
                                        // makes it appear twice in Links. A null role makes
                                        // ConcurrentDictionary.TryAdd throw ArgumentNullException.
                                        linksByRole.TryAdd(taxonomyLink.role, new List<Link>());
                                        if (!linksByRole[taxonomyLink.role].Contains(taxonomyLink))
                                        {
                                            linksByRole[taxonomyLink.role].Add(taxonomyLink);
                                        }
                                        links.Add(taxonomyLink);
                                        break;
                                }
                                break;
                        }
                        break;
                }
                switch (element)
                {
                    case Parameter parameter:
                        //Из-за ошибки в таксономии
                        parameter.Select = parameter.Select.Replace("http://", "https://");
                        parameters.Add(parameter);
                        // IDictionary.Add throws on a qualified name that is already present,
                        // which makes a duplicate parameter name fail the surrounding parse task.
                        _taxonomyParameterByQname.Add(parameter.Name, parameter);
                        break;
                }
            }
        }

        public IList<ILabeledElement> GetElementByLabelInsideLink(Link genlink, String label)
        {
            // Two-level lookup, link first and label second; a missing link or label yields an
            // empty immutable list. The ReadOnlyCollection wraps the stored list without copying,
            // so later additions to it show through.
            IDictionary<string, IList<ILabeledElement>> linkResource;
            IList<ILabeledElement> labeledResource;
            if (resourceByLabel.TryGetValue(genlink, out linkResource) &&
            linkResource.TryGetValue(label, out labeledResource))
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<ILabeledElement>(labeledResource);
            }
            return System.Collections.Immutable.ImmutableList.Create<ILabeledElement>();
        }
        /**
         * Возвращает список элементов по их URL
         * @param url URL
         * @return элементы таксономии
         */
        public IList<IHrefElement> GetElementByHref(String href)
        {
            // Only non-locator elements are found here; locators live per link in locatorByHref
            // and are reached through GetLocatorByHref.
            IList<IHrefElement> elementList;
            if (elementByHref.TryGetValue(href, out elementList))
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<IHrefElement>(elementList);
            }
            return System.Collections.Immutable.ImmutableList.Create<IHrefElement>();
        }

        /**
         * Возвращает список ссылок с начальной меткой
         * @param label метка
         * @return список Arc
         */
        public IList<Arc> GetArcByStartLabel(Link genlink, String label)
        {
            // Returns the arcs of the given link whose from label equals label, in the order
            // AddElement added them.
            IDictionary<string, IList<Arc>> linkArc;
            IList<Arc> resource;
            if (arcByFromLablel.TryGetValue(genlink, out linkArc) &&
                linkArc.TryGetValue(label, out resource))
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<Arc>(resource);
            }
            return System.Collections.Immutable.ImmutableList.Create<Arc>();
        }

        /// <summary>
        /// Arcs of the link that end at the label.
        /// </summary>
        public IList<Arc> GetArcByToLabel(Link genlink, String label)
        {
            // There is no index by the to side, so this scans every arc list of the link and
            // filters on to; the cost grows with the number of arcs in the link, and the result is
            // a new list whose order follows dictionary enumeration.
            IDictionary<string, IList<Arc>> linkArc;
            if (arcByFromLablel.TryGetValue(genlink, out linkArc))
            {
                return linkArc.Values.SelectMany(arcs => arcs).Where(arc => arc.to == label).ToList();
            }
            return System.Collections.Immutable.ImmutableList.Create<Arc>();
        }

        public IList<Link> GetTaxonomyLinkByRole(string roleUri)
        {
            // Missing roles yield an empty immutable list; found ones are wrapped read-only
            // without copying.
            IList<Link> links;
            if (linksByRole.TryGetValue(roleUri, out links))
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<Link>(links);
            }
            return System.Collections.Immutable.ImmutableList.Create<Link>();
        }

        /**
         * Возвращает список объектов сопоставленных метке внутри ссылки
         * @param link ссылка таксономии
         * @param label метка
         * @return список объектов таксономии TaxonomyObject
         */
        public IList<IElement> GetElementByLabel(Link link, String label)
        {
            // Resolves a label to the elements it stands for: a locator is replaced by every
            // element registered under its href, a resource is returned itself, and any other
            // labeled type throws NotImplementedException. A locator whose href matches nothing in
            // elementByHref adds nothing to the result.
            List<IElement> taxonomyElementList = new List<IElement>();
            IList<ILabeledElement> resourceList = GetElementByLabelInsideLink(link, label);
            foreach (var resource in resourceList)
            {
                switch (resource)
                {
                    case Locator taxonomyLocator:
                        IList<IHrefElement> elementList = GetElementByHref(taxonomyLocator.href);
                        foreach (var element in elementList)
                        {
                            taxonomyElementList.Add(element);
                        }
                        break;
                    case Resource taxonomyResource:
                        taxonomyElementList.Add(taxonomyResource);
                        break;
                    default:
                        throw new NotImplementedException(
                            $"Не реализоана обработка элементов реализующих интерфейс ITaxonomyLabeledElement типа :{resource.GetType()}");
                }
            }
            return taxonomyElementList;
        }

        /**
         * Возвращает список кортежей из класса, к которому она генерирует объект из xml XmlTag, а также дополнительным элементом - ссылкой, в которой она содержится
         * % Поскольку обобщение здесь может указывать любой класс, то мы можем передавать любые классы XmlTag, 
         * реализующие этот интерфейс, а также производить их поиск. Поиск осуществляется внутри определённой ссылки
         * @param list список ссылок
         * @return список элементов
         */
        public IList<Tuple<T, Tuple2>> FindElementsOfType<T>(IList<Link> list)
        {
            // Scans only the direct children of each given link and pairs each matching
            // deserialized object with its element and its link.
            List<Tuple<T, Tuple2>> taxonomyElementsList = new List<Tuple<T, Tuple2>>();
            foreach (var link in list)
            {
                foreach (var child in link.Children)
                {
                    switch (child)
                    {
                        case IElement te:
                            // The comparison is exact type equality, so elements whose type
                            // derives from T are not returned.
                            if (te.ElementType == typeof(T))
                            {
                                taxonomyElementsList.Add(Tuple.Create((T)te.ElementObject, Tuple.Create<IElement, Link>(te, link)));
                            }
                            break;
                    }
                }
            }
            return taxonomyElementsList;
        }

        /// <summary>
        /// Filled while schemas are read, through TryAdd, so when two schemas define the same
        /// qualified name the concept indexed first wins.
        /// </summary>
        private IDictionary<XmlQualifiedName, Concept> conceptByQname = new ConcurrentDictionary<XmlQualifiedName, Concept>();
        /// <summary>
        /// An unknown name throws instead of returning null, so callers that only probe for a
        /// concept must catch the exception.
        /// </summary>
        public IConcept GetConceptByQname(XmlQualifiedName qname)
        {
            Concept concept;
            if (conceptByQname.TryGetValue(qname, out concept))
            {
                return concept;
            }
            throw new Exception("Концепт не найден в таксономии: " + qname);
        }

        public IList<Locator> GetLocatorByHref(Link link, string href)
        {
            IDictionary<string, IList<Locator>> linkLocator;
            IList<Locator> elementList;
            // Both levels are null-checked; a missing link or href yields an empty immutable list
            // and found lists are wrapped read-only.
            if (locatorByHref.TryGetValue(link, out linkLocator) &&
               linkLocator != null &&
               linkLocator.TryGetValue(href, out elementList) &&
               elementList != null)
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<Locator>(elementList);
            }
            return System.Collections.Immutable.ImmutableList.Create<Locator>();
        }

        /// <summary>
        /// Labels for elements in generic label links, following element-label arcs; the default
        /// language is "ru" and the default role the generic standard label role.
        /// </summary>
        public IList<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label")
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label");
        }

        /// <summary>
        /// Labels for concepts in standard label links, following concept-label arcs; the default
        /// language is "ru" and the default role the standard label role.
        /// </summary>
        public IList<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label")
        {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2003/role/link", "http://www.xbrl.org/2003/arcrole/concept-label");
        }

        /// <summary>
        /// Concept labels from the label links of the given link role, or, when that role has none,
        /// from the standard label link.
        /// </summary>
        public IList<string> GetConceptLabelByHrefForRole(string href, string targetRole, string lang = "ru")
        {
            // A null role skips the role-specific search entirely. With role R and no R links
            // holding a matching label, the first call returns an empty list and the standard
            // label link is searched instead; that first search always uses the standard label
            // role.
            IList<string> labels = targetRole == null ? new List<string>() :
                GetLabelByHref(href, lang, "http://www.xbrl.org/2003/role/label", targetRole, "http://www.xbrl.org/2003/arcrole/concept-label");
            return labels.Any() ? labels : GetConceptLabelByHref(href, lang);
        }

        /// <summary>
        /// As above, with the role of the nearest link at or above parent.
        /// </summary>
        public IList<string> GetConceptLabelByHrefForRole(string href, IParentChild parent, string lang = "ru")
        {
            // Climbs the parent chain until it meets a Link or runs out; with no enclosing link
            // the role is null and only the standard label link is searched.
            while (parent != null && !(parent is Link))
            {
                parent = parent.Parent;
            }
            return GetConceptLabelByHrefForRole(href, (parent as Link)?.role, lang);
        }

        /// <summary>
        /// Collects label texts on two paths. First, every href element that is a Resource inside a
        /// Link has its own arcs followed; then every link of linkrole is searched for locators
        /// that point at href and their arcs are followed. Only arcs with the given arcrole count,
        /// taken in ascending order, and only Label targets whose language and role match are kept.
        /// The link-role search sits inside the loop over elementList, so it runs once for each
        /// element registered under href and not at all when none is registered.
        /// </summary>
        public IList<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label", string linkrole = "http://www.xbrl.org/2008/role/link", string arcrole = "http://xbrl.org/arcrole/2008/element-label")
        {
            List<string> conceptLabelStringList = new List<string>();
            IList<IHrefElement> elementList = GetElementByHref(href);
            foreach (var element in elementList)
            {
                switch (element)
                {
                    case Resource resource:
                        switch (resource.Parent)
                        {
                            case Link taxonomyLink:
                                // LINQ OrderBy is a stable sort, so arcs sharing an order value
                                // keep the order in which they were indexed.
                                foreach (var arc in GetArcByStartLabel(taxonomyLink, resource.label).Where(arc => arc.arcrole.Equals(arcrole)).OrderBy(arc => arc.order).Select(arc => arc.to))
                                {
                                    foreach (var conceptElement in GetElementByLabel(taxonomyLink, arc))
                                    {
                                        if (conceptElement is Label conceptLabel && 
                                            conceptLabel.Lang == lang && 
                                            conceptLabel.role == role)
                                        {
                                            conceptLabelStringList.Add(conceptLabel.Text);
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                }

                // Label links are found by role rather than through the element's parent, since a
                // concept's label link only reaches it through a locator.
                foreach (var link in GetTaxonomyLinkByRole(linkrole))
                {
                    IList<Locator> locatorList = GetLocatorByHref(link, href);

                    foreach (var locator in locatorList)
                    {
                        foreach (var arc in GetArcByStartLabel(link, locator.label).Where(arc => arc.arcrole.Equals(arcrole)).OrderBy(arc => arc.order).Select(arc => arc.to))
                        {
                            foreach (var labelElement in GetElementByLabel(link, arc))
                            {
                                if (labelElement is Label label && 
                                    label.Lang == lang && 
                                    label.role == role)
                                {
                                    conceptLabelStringList.Add(label.Text);
                                }
                            }
                        }
                    }
                }
            }
            return conceptLabelStringList;
        }

        public Parameter GetParameterByQname(XmlQualifiedName qname)
        {
            // The indexer throws KeyNotFoundException for an unknown name; it does not return
            // null.
            return _taxonomyParameterByQname[qname];
        }

        /// <summary>
        /// Builds the maps that drive parsing: each type in this assembly carrying XmlRoot is keyed
        /// as its namespace, "#" and its element name, or its type name when ElementName is empty.
        /// For example namespace "ns" with ElementName "loc" gives "ns#loc"; a null Namespace
        /// concatenates as empty and gives "#loc", which matches only elements without a namespace.
        /// When two types map to one key, TryAdd keeps the first one enumerated.
        /// </summary>
        public void GetAssemblyTypes()
        {
            Dictionary<string, Type> localOutputDictionary = new Dictionary<string, Type>();
            Dictionary<Type, XmlTypeCustomDeserializer> localCustomOutputTypeDict = new Dictionary<Type, XmlTypeCustomDeserializer>();

            // GetExecutingAssembly is the assembly that contains this class, so element types
            // declared in other assemblies are not picked up.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();

            foreach (var type in types)
            {
                var xmlRootAttribute = type.GetCustomAttribute(typeof(XmlRootAttribute), false) as XmlRootAttribute;
                if (xmlRootAttribute != null) //Здесь проверка идёт на то, что class должен быть аннотирован атрибутом XmlRootAttribute
                {
                    //create dictionary element
                    string elementKey = xmlRootAttribute.Namespace + "#" + (xmlRootAttribute.ElementName != string.Empty ? xmlRootAttribute.ElementName : type.Name);
                    localOutputDictionary.TryAdd(elementKey, type);
                    log.Debug("Найден класс: " + type.Name + ", с именем в аннотации: " + xmlRootAttribute.ElementName);

                    // A type may also carry XmlTypeCustomDeserializer, which makes ReadElementsInt
                    // read it with that deserializer on the live reader instead of copying it out
                    // for XmlSerializer.
                    var annotation = type.GetCustomAttribute(typeof(XmlTypeCustomDeserializer), false) as XmlTypeCustomDeserializer;
                    if (annotation != null)
                    {
                        localCustomOutputTypeDict.TryAdd(type, annotation);
                        log.Debug($"Для класса: {type.Name}, с именем в аннотации: {xmlRootAttribute.ElementName} добавлен десериализатор {annotation.Type.Name}");
                    }
                }
            }
            // Both maps are replaced wholesale by immutable snapshots, so readers on other threads
            // never see a half-built map.
            elementTypeDict = localOutputDictionary.ToImmutableDictionary();
            elementTypeDeserializerDict = localCustomOutputTypeDict.ToImmutableDictionary();
        }

        public IDictionary<string, Type> ElementTypeDict => elementTypeDict;

        public IDictionary<Type, XmlTypeCustomDeserializer> ElementTypeDeserializerDict => elementTypeDeserializerDict;

        /// <summary>
        /// Keeps one deserializer instance per deserializer type, created through Activator, so the
        /// type needs a public parameterless constructor. The second lookup under the lock returns
        /// the instance another thread may have created since the first, unlocked check.
        /// </summary>
        public XmlTypeDeserializer GetCustomUnmarshaller(Type type)
        {
            XmlTypeDeserializer xmlTypeDeserializer;
            if (!customDeserializerDict.TryGetValue(type, out xmlTypeDeserializer))
            {
                lock (customDeserializersMonitor)
                {
                    {
                        if (customDeserializerDict.TryGetValue(type, out xmlTypeDeserializer))
                        {
                            return xmlTypeDeserializer;
                        }
                    }
                    xmlTypeDeserializer = (XmlTypeDeserializer)Activator.CreateInstance(type);
                    customDeserializerDict.Add(type, xmlTypeDeserializer);
                }
            }
            return xmlTypeDeserializer;
        }

        /// <summary>
        /// Parses a copied element string as an XML fragment and walks it for nested known
        /// elements. readerReadMonitor is held for the whole walk, and CreateTaxonomyElement takes
        /// addElementsMonitor inside it; code that needs both locks should take them in that order.
        /// Nested elements found by the walk are handed to new tasks rather than parsed under this
        /// lock.
        /// </summary>
        public void ReadElements(string element,
                                 TaskFactory factory,
                                 CountdownEvent countdownEvent,
                                 IParentChild parent,
                                 string parentElement = "")
        {
            using (StringReader stringReader = new StringReader(element))
            {
                lock (readerReadMonitor)
                {
                    using (XmlReader reader = GetXmlReader(stringReader))// URI отсутствует - поэтому нужно задавать XmlParserContext
                    {
                        ReadElementsInt(reader, factory, countdownEvent, parent, parentElement);
                    }
                }
            }
        }

        /// <summary>
        /// Walks forward from the reader's position. Each start element whose key is in
        /// ElementTypeDict and differs from parentElementKey becomes a taxonomy element: with a
        /// custom deserializer it is read here on the live reader, otherwise its outer XML is
        /// copied into a task that deserializes it and walks the copy. Unknown elements are not
        /// consumed, so the walk steps into them and still finds known elements nested inside. The
        /// method returns at the end tag whose key equals parentElementKey, or at end of input.
        /// </summary>
        public void ReadElementsInt(XmlReader reader,
                                 TaskFactory factory,
                                 CountdownEvent countdownEvent,
                                 IParentChild parent,
                                 string parentElementKey = "")
        {
            // From LoadLinkbaseElements the reader sits on the linkbase start tag, and this read
            // moves to its first child. From ReadElements the reader is fresh and this read lands
            // on the copied element itself, which the key check below then skips.
            reader.Read();
            while (!reader.EOF)
            {
                XmlNodeType nType = reader.NodeType;
                // Обработка элемента
                switch (nType)
                {
                    case XmlNodeType.Element:
                        // Это элемент
                        // Формируем идентификатор
                        string key = reader.NamespaceURI + "#" + reader.LocalName;
                        // Skipping an element whose key equals parentElementKey keeps a copied
                        // fragment from deserializing its own root again; without it every copy
                        // would schedule another copy of itself.
                        if (parentElementKey != key && ElementTypeDict.TryGetValue(key, out Type t)) // Не должны совпадать и иметь соответствующий класс в нашем словаре
                        {
                            if (ElementTypeDeserializerDict.TryGetValue(t, out XmlTypeCustomDeserializer annAttribute))
                            {
                                // The custom deserializer consumes the live reader, so it runs on
                                // this thread and never inside a task.
                                object o1 = GetCustomUnmarshaller(annAttribute.Type).Deserialize(reader);
                                IElement taxonomyElement = CreateTaxonomyElement(o1, parent);
                                // Recursion happens only when the attribute says the element holds
                                // indexed children and the current node is not self-closing; the
                                // nested call stops at the end tag carrying this same key.
                                if (!reader.IsEmptyElement && annAttribute.ContainsElements)
                                {
                                    ReadElementsInt(reader, factory, countdownEvent, taxonomyElement, key);
                                }
                            }
                            else
                            {
                                // The count is raised before the task is queued, so the countdown
                                // cannot reach zero while this element is still pending; the
                                // task's finally block releases it.
                                countdownEvent.AddCount();
                                // ReadOuterXml leaves the reader after the element's end tag,
                                // already on the next node, which is why the branch ends with
                                // continue instead of the trailing Read that would skip that node.
                                string previous = reader.ReadOuterXml();
                                factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // Exceptions inside the task are logged and swallowed, so
                                        // one malformed element drops only itself and its children
                                        // while the rest of the load continues.
                                        object o = Deserialize(previous, t);
                                        IElement taxonomyElement = CreateTaxonomyElement(o, parent);
                                        // The copy is walked again with this element's key as the
                                        // parent key, so nested known elements become children of
                                        // the element just created.
                                        ReadElements(previous, factory, countdownEvent, taxonomyElement, key);
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("Ошибка при разборе элемента " + previous, e);
                                    }
                                    finally
                                    {
                                        countdownEvent.Signal();
                                    }
                                });
                                continue;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Это конец элемента
                        string endKey = reader.NamespaceURI + "#" + reader.LocalName;
                        // Only the end tag of the element that started this walk ends it; end tags
                        // of other elements fall through to the next read.
                        if (endKey.Equals(parentElementKey)) // Элемент закончился там, где начался. -- Обработка закончилась
                        {
                            return;
                        }
                        break;
                }
                reader.Read();
            }
        }

        /// <summary>
        /// Stays null until ReadRefsFromXsd finishes and copies the concepts bag into it.
        /// </summary>
        private IList<Concept> conceptsList;
        public IList<Concept> Concepts => conceptsList;

        /// <summary>
        /// Namespaces named by schema imports, gathered for the whole load; like the other sets
        /// below, additions go through AddHref, which locks the set.
        /// </summary>
        private ISet<string> namespaces = new HashSet<string>();
        /// <summary>
        /// Absolute local paths of schemas reached through imports, includes and linkbase
        /// references.
        /// </summary>
        private ISet<string> schemaLocations = new HashSet<string>();
        /// <summary>
        /// Absolute paths of files named by include; ReadRefsFromXsdInt keys such a file by its
        /// path instead of its namespace.
        /// </summary>
        private ISet<string> includedSchemaFiles = new HashSet<string>();
        /// <summary>
        /// Absolute local paths of linkbases to parse in the second phase; frozen into an immutable
        /// set at its end.
        /// </summary>
        private ISet<string> linkbaseRefs = new HashSet<string>();
        public ISet<string> LinkbaseRefs { get => linkbaseRefs; }
        private ConcurrentBag<Concept> concepts = new ConcurrentBag<Concept>();
        /// <summary>
        /// Key to parsed schema; a null value marks a key reserved by a task that is still parsing.
        /// LoadEP empties it after loading.
        /// </summary>
        private IDictionary<string, schema> schemas = new ConcurrentDictionary<string, schema>();
        /// <summary>
        /// Role URI to role type, first definition wins.
        /// </summary>
        private IDictionary<string, SchemaRoleType> schemaRoleTypes = new ConcurrentDictionary<string, SchemaRoleType>();
        public IDictionary<string, SchemaRoleType> SchemaRoleTypes => schemaRoleTypes;

        /// <summary>
        /// LoadEP replaces this changer with one built from the taxonomy path, so a value assigned
        /// through the setter before LoadEP is discarded.
        /// </summary>
        private IAddressChanger _addressChanger = new TaxonomyCache("http://");

        public IAddressChanger AddressChanger { 
            get { return _addressChanger; }
            set { _addressChanger = value; }
        }

        /// <summary>
        /// One deserializer instance per deserializer type, filled lazily by GetCustomUnmarshaller.
        /// </summary>
        public IDictionary<Type, XmlTypeDeserializer> customDeserializerDict = new ConcurrentDictionary<Type, XmlTypeDeserializer>();
        private object customDeserializersMonitor = new object();
        /// <summary>
        /// Both ReadElements and Deserialize take this lock, so parsing of copied fragments is
        /// serialised across all tasks.
        /// </summary>
        private object readerReadMonitor = new object(); //Проблема с возможностью запуска асинхронной десериализации объектов, делся в том, что необходимо
        //получать пользовательскую информацию из следующего элемента. Для этого необходимо сдвинуться, но мы этого сделать не можем в многопоточной среде (Будет 
        //получаать не тот объект, который ожидается) Соотвественно, мы либо используем обёртку асинхронной операции, либо запускам задачу и ждём, когда она завершится

        public void LoadEP(string pathToTaxonomy, string entryPointUri)
        {
            // Uses the default file-provider factory and the same loading steps as the overload
            // below.
            LoadEP(pathToTaxonomy, entryPointUri, new TaxonomyFileProviderFactory());
        }

        //При вызове функции в одном потоке, она выполнятся синхронно
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LoadEP(string pathToTaxonomy, string entryPointUri, ITaxonomyFileProviderFactory fileProviderFactory)
        {
            // MethodImplOptions.Synchronized on an instance method locks the instance, so
            // concurrent LoadEP calls run one after another. Every index is replaced with a new
            // empty collection first, so a second load fully discards the previous taxonomy, and
            // Dimensions is reset so the next access builds it from the new data.
            Dimensions = null;
            namespaces = new HashSet<string>();
            schemaLocations = new HashSet<string>();
            includedSchemaFiles = new HashSet<string>();
            linkbaseRefs = new HashSet<string>();
            concepts = new ConcurrentBag<Concept>();
            conceptsList = null;
            conceptByQname = new ConcurrentDictionary<XmlQualifiedName, Concept>();
            schemas = new ConcurrentDictionary<string, schema>();
            schemaRoleTypes = new ConcurrentDictionary<string, SchemaRoleType>();
            links = new ConcurrentBag<Link>();
            linksList = null;
            linksByRole = new ConcurrentDictionary<string, IList<Link>>();
            _taxonomyFileByPath = new ConcurrentDictionary<string, IList<TaxonomyFile>>();
            _taxonomyParameterByQname = new ConcurrentDictionary<XmlQualifiedName, Parameter>();
            elementByHref = new ConcurrentDictionary<string, IList<IHrefElement>>();
            locatorByHref = new ConcurrentDictionary<Link, IDictionary<string, IList<Locator>>>();
            resourceByLabel = new ConcurrentDictionary<Link, IDictionary<string, IList<ILabeledElement>>>();
            arcByFromLablel = new ConcurrentDictionary<Link, IDictionary<string, IList<Arc>>>();
            parameters = new ConcurrentBag<Parameter>();
            parametersList = null;
            // The scheduler is built with the processor count; every parse task of this load,
            // schema and linkbase alike, is started through this factory.
            TaskFactory factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount));

            // The taxonomy root is made absolute once and used both for the file provider and for
            // the address changer.
            string localPath = Path.GetFullPath(pathToTaxonomy);

            _addressChanger = new TaxonomyCache(Path.GetFullPath(pathToTaxonomy));
            // The entry-point URI is mapped to a local path through the changer just created for
            // this root.
            string file = AddressChanger.ChangeHttpAddressesToLocal(entryPointUri);
            // The field gets a new ThreadLocal for this load, and the local copy lets finally
            // dispose that same instance.
            var schemaSerializerTemp = schemaSerializer = new ThreadLocal<XmlSerializer>();
            try
            {
                using (var taxonomyFileProvider = fileProviderFactory.GetProvider(localPath))
                {
                    // Schemas must come first: reading them fills linkbaseRefs and the file nodes
                    // that LoadAllLinkbases iterates over.
                    ReadRefsFromXsd(taxonomyFileProvider, file, factory);
                    LoadAllLinkbases(taxonomyFileProvider, factory);
                }
            }
            finally
            {
                if (schemaSerializerTemp != null)
                {
                    schemaSerializerTemp.Dispose();
                }
            }

            // Parsed schema objects are dropped to free memory. The concurrent indexes are then
            // replaced by immutable snapshots for lock-free reads; only the top level is copied,
            // so the inner per-link dictionaries and lists are the same mutable objects as before.
            schemas.Clear();
            conceptByQname = conceptByQname.ToImmutableDictionary();
            schemaRoleTypes = schemaRoleTypes.ToImmutableDictionary();
            linksByRole = linksByRole.ToImmutableDictionary();
            _taxonomyFileByPath = _taxonomyFileByPath.ToImmutableDictionary();
            _taxonomyParameterByQname = _taxonomyParameterByQname.ToImmutableDictionary();
            elementByHref = elementByHref.ToImmutableDictionary();
            locatorByHref = locatorByHref.ToImmutableDictionary();
            resourceByLabel = resourceByLabel.ToImmutableDictionary();
            arcByFromLablel = arcByFromLablel.ToImmutableDictionary();
            // parametersList becomes the immutable copy, and the bag is released.
            parametersList = parameters.ToImmutableList();
            parameters = null;
        }

        public void ReadRefsFromXsd(ITaxonomyFileProvider taxonomyFileProvider, string file, TaskFactory factory)
        {
            // The count starts at one so it cannot reach zero while the root call is still
            // scheduling; each recursive call raises it before starting its task. The Signal below
            // drops that initial unit, and Wait then blocks until every schema task, however
            // deeply nested, has signalled.
            CountdownEvent countdownEvent = new CountdownEvent(1);
            // The entry file gets a parentless node first, and ReadRefsFromXsdInt then attaches
            // the node for the absolute local path beneath it; the same string serves as both name
            // and directory.
            ReadRefsFromXsdInt(taxonomyFileProvider, file, CreateTaxonomyElementFile(file, file, null), factory, countdownEvent);
            countdownEvent.Signal();
            countdownEvent.Wait();
            // Concepts are frozen only after Wait, when no schema task can add to the bag any
            // more.
            conceptsList = concepts.ToImmutableList();
            concepts = null;
        }

        /// <summary>
        /// Schedules one task per schema file and returns at once; the task parses the file and
        /// schedules the files it refers to, and the shared countdown tracks all of them.
        /// </summary>
        public void ReadRefsFromXsdInt(ITaxonomyFileProvider taxonomyFileProvider, string file, IParentChild parent, TaskFactory factory, CountdownEvent countdownEvent)
        {
            log.Debug("Start reading schema from file " + file);
            var result = false; // Flag indicates that current file has info about elements, period, etc. not only references for other schemas or linkbases
            HashSet<string> newSchemaLocations = new HashSet<string>(); //Local variable to prevent race conditions

            string localFile = AddressChanger.ChangeHttpAddressesToLocal(file);
            // A relative result is resolved against the process working directory here; schema
            // paths built further down are already absolute.
            localFile = Path.GetFullPath(localFile);
            // The file node hangs under the referencing schema's node; a schema reached twice
            // shares one node because CreateTaxonomyElementFile returns the node registered first.
            IParentChild localFileParent = CreateTaxonomyElementFile(localFile, localFile, parent);
            string currentDir = Path.GetDirectoryName(localFile);
            countdownEvent.AddCount();
            factory.StartNew(() =>
            {
                try
                {
                    // Reads only the root element's attributes, returning targetNamespace and
                    // registering the root's prefix declarations in the shared manager.
                    var ns = ReadNamespacesFromXsd(taxonomyFileProvider, localFile);
                    // Schemas are keyed by targetNamespace, and TryAdd with a null value reserves
                    // the key, so only the first file read for a namespace is parsed. Later files
                    // with the same targetNamespace are skipped whole, including their elements
                    // and references. Files without targetNamespace all share one key, so only the
                    // first of them is parsed. A file brought in by include is keyed by its path,
                    // so it is parsed once although it shares the namespace of its includer.
                    string key = includedSchemaFiles.Contains(localFile) ? localFile : ns;
                    // The null placeholder is replaced below with the parsed schema; if
                    // deserialization throws, the key stays reserved with null and the namespace
                    // is not tried again during this load.
                    if (schemas.TryAdd(key, null))
                    {
                        using (var stream = taxonomyFileProvider.GetFileByName(localFile))
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                // Each worker thread builds its own schema serializer on first use
                                // and reuses it for later schemas on that thread.
                                if (!schemaSerializer.IsValueCreated) //Sync with SaveSchema
                                {
                                    schemaSerializer.Value = new XmlSerializer(typeof(schema));
                                }
                                schema s = (schema)schemaSerializer.Value.Deserialize(sr);
                                schemas[key] = s;
                                result = true;
                                if (s.Items != null)
                                {
                                    foreach (var _t in s.Items)
                                    {
                                        switch (_t)
                                        {
                                            // Imports give both a namespace and a location, while
                                            // includes give only a location; the location is
                                            // resolved and followed after this loop.
                                            case import imp:
                                                AddHref(namespaces, imp.@namespace);
                                                AddHref(newSchemaLocations, imp.schemaLocation);
                                                break;
                                            case include inc:
                                                AddHref(newSchemaLocations, inc.schemaLocation);
                                                // The included file is registered before any task
                                                // for it starts, because those tasks are started
                                                // only after this schema is done, so the key check
                                                // in that task already sees the path; it is resolved
                                                // the same way the recursion below resolves schema
                                                // locations.
                                                AddHref(includedSchemaFiles, Path.GetFullPath(Path.Combine(currentDir, AddressChanger.ChangeHttpAddressesToLocal(inc.schemaLocation))));
                                                break;
                                        }
                                    }
                                }
                                // Добавление base для link
                                if (s.annotation != null)
                                {
                                    foreach (var annotation in s.annotation)
                                    {
                                        if (annotation.Items != null)
                                        {
                                            // Only appinfo children of annotations are examined;
                                            // documentation and other items are ignored.
                                            foreach (var appinfo in annotation.Items.Where(p => p is appinfo))
                                            {
                                                var any = ((XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema.appinfo)appinfo).Any;
                                                if (any != null)
                                                {
                                                    foreach (var element in any)
                                                    {
                                                        switch (element.LocalName)
                                                        {
                                                            case "linkbaseRef":
                                                                // The href is read from the xlink namespace;
                                                                // relative paths resolve against the directory of
                                                                // the schema holding the reference.
                                                                string linkbase = element.Attributes["href", "http://www.w3.org/1999/xlink"].Value;
                                                                //Показаны баги таксономии, поэтому нужны такие проверки, чтобы они не загружались:
                                                                //https://www.xbrl.org/taxonomy/pkg/eba/2.8.1/META-INF/taxonomyPackage.xml
                                                                if (!linkbase.StartsWith("http://www.xbrl.org") && !linkbase.StartsWith("https://www.xbrl.org"))
                                                                {
                                                                    string localFilePath = AddressChanger.ChangeHttpAddressesToLocal(linkbase);
                                                                    localFilePath = Path.GetFullPath(Path.Combine(currentDir, localFilePath));
                                                                    AddHref(linkbaseRefs, localFilePath);
                                                                    // The node is created now so LoadAllLinkbases finds
                                                                    // it by path and uses it as the parent of the
                                                                    // linkbase's contents.
                                                                    CreateTaxonomyElementFile(localFilePath, localFilePath, localFileParent);

                                                                    // The linkbase is pre-scanned synchronously for its
                                                                    // references: .xsd targets are loaded as further
                                                                    // schemas, and everything else is treated as another
                                                                    // linkbase to parse.
                                                                    List<string> refs = ReadRefsFromLinkbase(taxonomyFileProvider, localFilePath);
                                                                    if (refs.Any())
                                                                    {
                                                                        foreach (var schemaRefHref in refs.Where(p => p.EndsWith(".xsd")  && !p.StartsWith("http://www.xbrl.org") && !p.StartsWith("https://www.xbrl.org")).ToList())
                                                                        {
                                                                            string localFilePathtemp = AddressChanger.ChangeHttpAddressesToLocal(schemaRefHref);
                                                                            // The refs are already rooted at the linkbase's
                                                                            // directory, and Path.Combine returns a rooted
                                                                            // second argument unchanged, so currentDir has no
                                                                            // effect on them.
                                                                            string localSchemRefChangeHref = Path.GetFullPath(Path.Combine(currentDir, localFilePathtemp));
                                                                            AddHref(newSchemaLocations, localSchemRefChangeHref);
                                                                        }
                                                                        foreach (var linkbaseRefsHref in refs.Where(p => !p.EndsWith(".xsd", true, CultureInfo.InvariantCulture)  && !p.StartsWith("http://www.xbrl.org") && !p.StartsWith("https://www.xbrl.org")))
                                                                        {
                                                                            string localFilePathtemp = AddressChanger.ChangeHttpAddressesToLocal(linkbaseRefsHref);
                                                                            string localLinkFilePath = Path.GetFullPath(Path.Combine(currentDir, localFilePathtemp));
                                                                            // Linkbases found this way get no file node here, so
                                                                            // LoadAllLinkbases creates a parentless node for
                                                                            // them.
                                                                            AddHref(linkbaseRefs, localLinkFilePath);
                                                                        }
                                                                    }
                                                                }
                                                                break;
                                                            case "roleType":
                                                                // Only roleType elements with child nodes are
                                                                // recorded; the role URI and id come from
                                                                // attributes, while definition and each usedOn come
                                                                // from the text of child elements.
                                                                if (element.ChildNodes.Count > 0)
                                                                {
                                                                    SchemaRoleType roleType = new SchemaRoleType();
                                                                    roleType.roleURI = element.Attributes["roleURI"]?.Value;
                                                                    roleType.id = element.Attributes["id"]?.Value;
                                                                    foreach (var childNode in element.ChildNodes)
                                                                    {
                                                                        if (childNode is XmlNode node)
                                                                        {
                                                                            if (node.ChildNodes.Count > 0)
                                                                            {
                                                                                switch (node.LocalName)
                                                                                {
                                                                                    case "definition":
                                                                                        roleType.definition = node.FirstChild?.Value;
                                                                                        break;
                                                                                    case "usedOn":
                                                                                        roleType.usedOn.Add(node.FirstChild?.Value);
                                                                                        break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    // TryAdd keeps the first definition of a role URI
                                                                    // seen across all schema tasks.
                                                                    schemaRoleTypes.TryAdd(roleType.roleURI, roleType);
                                                                }
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Инициализация элементов
                                if (s.element != null)
                                {
                                    foreach (var el in s.element)
                                    {
                                        // Each named top-level element becomes a concept in the
                                        // schema's target namespace; elements without a name are
                                        // skipped. Every concept is indexed through AddElement and
                                        // also added to the bag and the qualified-name map.
                                        if (el.name != null)
                                        {
                                            Concept c = new Concept(s.targetNamespace, el, this, localFileParent);
                                            AddElement(c);
                                            concepts.Add(c);
                                            conceptByQname.TryAdd(c.Qname, c);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // result stays false when another task already holds this key, so the
                    // referenced schemas are not followed twice; an exception jumps straight to
                    // the catch and skips following as well.
                    if (result) //Next files
                    {
                        foreach (var sn in newSchemaLocations)
                        {
                            //Показаны баги таксономии, поэтому нужны такие проверки, чтобы они не загружались:
                            //https://www.xbrl.org/taxonomy/pkg/eba/2.8.1/META-INF/taxonomyPackage.xml
                            if (!sn.StartsWith("http://www.xbrl.org") && !sn.StartsWith("https://www.xbrl.org"))
                            {
                                string localFilePath = AddressChanger.ChangeHttpAddressesToLocal(sn);
                                // Relative locations resolve against this schema's directory;
                                // rooted ones are kept as they are.
                                string localScemaPath = Path.GetFullPath(Path.Combine(currentDir, localFilePath));
                                AddHref(schemaLocations, localScemaPath);
                                // The recursive call only schedules a new task and returns, so
                                // this task does not wait for its children; the shared countdown
                                // does.
                                ReadRefsFromXsdInt(taxonomyFileProvider, localScemaPath, localFileParent, factory, countdownEvent);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so a broken schema loses only its own
                    // content and the files it would have led to.
                    log.Error("Ошибка при загрузке схемы: " + file, e);
                }
                finally
                {
                    // Signalling in finally balances the AddCount made before the task was
                    // started, even when parsing fails.
                    countdownEvent.Signal();
                    log.Debug("Finish reading schema from file " + file);
                }
            });
        }

        /// <summary>
        /// Streams the linkbase once and collects the file part of the href on every roleRef,
        /// arcroleRef and loc element, matched by local name in any namespace; each path appears
        /// once, in order of first occurrence.
        /// </summary>
        public List<string> ReadRefsFromLinkbase(ITaxonomyFileProvider taxonomyFileProvider, string file)
        {
            // For linkbase "/t/lab.xml", href "s.xsd#c1" yields "/t/s.xsd" and href "#c1" yields
            // "/t/lab.xml" itself, since an empty file part means the same document; an http or
            // https href keeps its URL without the fragment.
            void AddHref(XmlReader r, string elementName, List<string> list)
            {
                if (r.LocalName == elementName)
                {
                    if (r.HasAttributes)
                    {
                        for (int i = 0; i < r.AttributeCount; i++)
                        {
                            // MoveToAttribute repositions the reader on the attribute, so its
                            // LocalName and Value refer to the attribute until MoveToElement
                            // below.
                            r.MoveToAttribute(i);

                            if (r.LocalName == "href")
                            {
                                String s = null;
                                String v = r.Value;
                                if (v.Contains("#"))
                                {
                                    s = v.Split('#')[0];
                                }
                                else
                                {
                                    s = v;
                                }
                                if ((!s.StartsWith("http://")) && (!s.StartsWith("https://")))
                                {
                                    if (string.IsNullOrEmpty(s))
                                    {
                                        s = file;
                                    }
                                    else
                                    {
                                        s = Path.Combine(Path.GetDirectoryName(file), s);
                                    }
                                }
                                if (!s.Equals(string.Empty) && !list.Contains(s))
                                {
                                    list.Add(s);
                                }
                            }


                        }
                    }
                    // Returning to the element keeps the outer Read loop advancing from the
                    // element and not from its last attribute.
                    r.MoveToElement();
                }
            }

            List<string> hrefs = new List<string>();
            using (var stream = taxonomyFileProvider.GetFileByName(file))
            {
                using (var sr = new StreamReader(stream))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                AddHref(reader, "roleRef", hrefs);
                                AddHref(reader, "arcroleRef", hrefs);
                                AddHref(reader, "loc", hrefs);
                            }
                        }
                    }
                }
            }
            return hrefs;
        }

        /// <summary>
        /// Adds elt only when absent, locking the set instance itself, so all callers that add to
        /// the same set from different tasks are serialised by that one lock.
        /// </summary>
        internal static void AddHref(ISet<string> stringList, string elt)
        {
            if (!stringList.Contains(elt)) // В try/catch было не обязательно
            {
                // Потокобезопаснось ещё раз
                lock (stringList)
                {
                    if (!stringList.Contains(elt))
                    {
                        stringList.Add(elt);
                    }
                }
            }


        }

        /// <summary>
        /// Namespace and "#" and local name to element type, built once by GetAssemblyTypes in the
        /// constructor.
        /// </summary>
        private IDictionary<string, Type> elementTypeDict;
        /// <summary>
        /// Element type to its custom deserializer attribute, for types that declare one.
        /// </summary>
        private IDictionary<Type, XmlTypeCustomDeserializer> elementTypeDeserializerDict;

        /// <summary>
        /// For each collected linkbase path accepted by LinkbaseFilter, where a null filter accepts
        /// all, schedules LoadLinkbaseElements with the path's file node as parent. Tasks that
        /// ReadElementsInt starts for nested elements add to the same countdown, so Wait also
        /// covers them. Afterwards Links is frozen and the set of linkbase paths becomes immutable.
        /// </summary>
        public void LoadAllLinkbases(ITaxonomyFileProvider taxonomyFileProvider, TaskFactory factory)
        {

            CountdownEvent countdownEvent = new CountdownEvent(1);

            // The schema phase has finished by now, so no task adds to this set while it is being
            // enumerated.
            foreach (var link in linkbaseRefs)
            {
                if (LinkbaseFilter == null || LinkbaseFilter != null && LinkbaseFilter(link))
                {
                    if (_taxonomyFileByPath.TryGetValue(link, out var value)) //currentDirHrefs может привести к ошибкам
                    {
                        // Normally the list has one node, since CreateTaxonomyElementFile stores
                        // only the first node for each path.
                        foreach (var taxonomyElement in _taxonomyFileByPath[link])
                        {
                            countdownEvent.AddCount(1);
                            // C# foreach variables are fresh in each iteration, so every task sees
                            // its own link and file node.
                            factory.StartNew(() =>
                            {
                                try
                                {
                                    LoadLinkbaseElements(taxonomyFileProvider, link, factory, countdownEvent, taxonomyElement);
                                }
                                catch (Exception e)
                                {
                                    log.Error("Ошибка при загрузке базы ссылок", e);
                                }
                                finally
                                {
                                    countdownEvent.Signal();
                                }

                            });
                        }
                    }
                    else //Такого быть не должно в идеале, но так уж вышло
                    {
                        // A path that only the linkbase pre-scan found has no node yet; a
                        // parentless one is created and registered so it also appears in the file
                        // map.
                        TaxonomyFile current = (TaxonomyFile)GenericElement.CreateTaxonomyElementFile(this, link, link, null);
                        _taxonomyFileByPath.Add(link, new List<TaxonomyFile>() { current });
                        countdownEvent.AddCount();
                        factory.StartNew(() =>
                        {
                            try
                            {
                                LoadLinkbaseElements(taxonomyFileProvider, link, factory, countdownEvent, current);
                            }
                            catch (Exception e)
                            {
                                log.Error("Ошибка при загрузке базы ссылок", e);
                            }
                            finally
                            {
                                countdownEvent.Signal();
                            }
                        });
                    }
                }
            }
            // Drops the initial unit and blocks until every linkbase task, and every fragment task
            // they started, has signalled.
            countdownEvent.Signal();
            countdownEvent.Wait();
            // Links becomes readable only here, after all tasks have finished adding to the bag.
            linksList = links.ToImmutableList();
            links = null;
            linkbaseRefs = linkbaseRefs.ToImmutableHashSet();
        }

        /// <summary>
        /// Reads up to the first element; if that is schema, its targetNamespace is returned and
        /// its namespace declarations are registered in the shared manager. The scan ends at the
        /// first element whatever its name, so a file whose root is not schema yields an empty
        /// string.
        /// </summary>
        public string ReadNamespacesFromXsd(ITaxonomyFileProvider taxonomyFileProvider, string file)
        {
            string ns = "";
            using (var stream = taxonomyFileProvider.GetFileByName(file)) //Если здесь не зарыть stream, то будут ошибки
            {
                using (var sr = new StreamReader(stream))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    if (reader.LocalName == "schema")
                                    {
                                        if (reader.HasAttributes)
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.LocalName == "targetNamespace")
                                                {
                                                    ns = reader.Value;
                                                }
                                                else if (reader.LocalName == "xmlns")
                                                {
                                                    // Only the first default namespace declared anywhere
                                                    // is registered; later defaults from other files are
                                                    // ignored.
                                                    if (NamespaceManager.LookupNamespace("") == null)
                                                    {
                                                        lock (addNamespacesMonitor)
                                                        {
                                                            if (NamespaceManager.LookupNamespace("") == null)
                                                            {
                                                                NamespaceManager.AddNamespace("", reader.Value);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Prefix == "xmlns")
                                                {
                                                    // A null filter accepts everything; the prefix
                                                    // filter sees the declared prefix and the namespace
                                                    // filter the URI.
                                                    if (NamespacePrefixFilter == null || NamespacePrefixFilter != null && NamespacePrefixFilter(reader.LocalName))
                                                    {
                                                        if (NamespaceFilter == null || NamespaceFilter != null && NamespaceFilter(reader.Value))
                                                        {
                                                            // Looks up the namespace already bound to this
                                                            // prefix; the check is repeated under the lock
                                                            // before adding, so two tasks cannot bind the same
                                                            // prefix.
                                                            string prefix = NamespaceManager.LookupNamespace(reader.LocalName);
                                                            if (prefix == null)
                                                            {
                                                                lock (addNamespacesMonitor)
                                                                {
                                                                    prefix = NamespaceManager.LookupNamespace(reader.LocalName);
                                                                    if (prefix == null)
                                                                    {
                                                                        NamespaceManager.AddNamespace(reader.LocalName, reader.Value);
                                                                    }
                                                                }
                                                            }
                                                            else if (!prefix.Equals(reader.Value)) // Префикс произвольный, поэтому допускается чтобы один префикс указывал на разные пространства имён.
                                                            {
                                                                // When the prefix already means another namespace
                                                                // and this namespace has no prefix yet, it is bound
                                                                // under the prefix plus the smallest free number.
                                                                // For example, with "ex" bound to A, a file
                                                                // declaring ex for B gets "ex1"; if "ex1" is taken,
                                                                // "ex2" is used.
                                                                if (NamespaceManager.LookupPrefix(reader.Value) == null) // Если пространства имён не найдены
                                                                {
                                                                    lock (addNamespacesMonitor)
                                                                    {
                                                                        if (NamespaceManager.LookupPrefix(reader.Value) == null)
                                                                        {
                                                                            //Нет такого префикса, но такое пространство имён может быть. Поэтому мы ищем это пространсво имён и пишем его в словарь
                                                                            int n = 1;
                                                                            while (NamespaceManager.LookupNamespace(reader.LocalName + n) != null) n++;
                                                                            NamespaceManager.AddNamespace(reader.LocalName + n, reader.Value);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        reader.MoveToElement();  // Element - это тот же узел. Возможно тут появятся проблемы для пользовательских схем
                                    }
                                    // The first element encountered always ends the scan, whether
                                    // or not it was schema.
                                    return ns;
                            }
                        }
                    }
                }
            }
            return ns;
        }

        /// <summary>
        /// Scans to the linkbase element, matched by local name, registers its namespace
        /// declarations under the same rules as ReadNamespacesFromXsd, and creates a linkbase
        /// element with its id under the file node. The live reader is then handed to
        /// ReadElementsInt with the linkbase key, so the walk stops at the linkbase end tag.
        /// </summary>
        public linkbase LoadLinkbaseElements(ITaxonomyFileProvider taxonomyFileProvider, string file, TaskFactory factory, CountdownEvent countdownEvent, IParentChild p)
        {
            linkbase linkbase = null;
            using (var stream = taxonomyFileProvider.GetFileByName(file)) //Если здесь не зарыть stream, то будут ошибки
            {
                using (var sr = new StreamReader(stream))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    if (reader.LocalName == "linkbase")
                                    {

                                        if (reader.HasAttributes)
                                        {
                                            for (int i = 0; i < reader.AttributeCount; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                if (reader.LocalName == "xmlns")
                                                {
                                                    if (NamespaceManager.LookupNamespace("") == null)
                                                    {
                                                        lock (addNamespacesMonitor) //Дабы избежать коллизий
                                                        {
                                                            if (NamespaceManager.LookupNamespace("") == null) 
                                                            {
                                                                NamespaceManager.AddNamespace("", reader.Value);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Prefix == "xmlns")  //xmlns
                                                {
                                                    if (NamespacePrefixFilter == null || NamespacePrefixFilter != null && NamespacePrefixFilter(reader.LocalName))
                                                    {
                                                        if (NamespaceFilter == null || NamespaceFilter != null && NamespaceFilter(reader.Value))
                                                        {
                                                            string prefix = NamespaceManager.LookupNamespace(reader.LocalName);
                                                            if (prefix == null)
                                                            {
                                                                lock (addNamespacesMonitor)
                                                                {
                                                                    prefix = NamespaceManager.LookupNamespace(reader.LocalName);
                                                                    if (prefix == null)
                                                                    {
                                                                        NamespaceManager.AddNamespace(reader.LocalName, reader.Value);
                                                                    }
                                                                }
                                                            }
                                                            else if (!prefix.Equals(reader.Value)) // Префикс произвольный, поэтому допускается чтобы один префикс указывал на разные пространства имён.
                                                            {
                                                                if (NamespaceManager.LookupPrefix(reader.Value) == null) // Если пространства имён не найдены
                                                                {
                                                                    lock (addNamespacesMonitor)
                                                                    {
                                                                        if (NamespaceManager.LookupPrefix(reader.Value) == null)
                                                                        {
                                                                            //Нет такого префикса, но такое пространство имён может быть. Поэтому мы ищем это пространсво имён и пишем его в словарь
                                                                            int n = 1;
                                                                            while (NamespaceManager.LookupNamespace(reader.LocalName + n) != null) n++;
                                                                            NamespaceManager.AddNamespace(reader.LocalName + n, reader.Value);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Returning to the element is needed so the following
                                        // GetAttribute, NamespaceURI and LocalName read the
                                        // linkbase element rather than its last attribute.
                                        reader.MoveToElement();
                                        linkbase linkbase1 = new linkbase();
                                        // Only an id without a namespace is read; it is null when
                                        // the attribute is absent.
                                        linkbase1.id = reader.GetAttribute("id", "");
                                        IElement parent1 = CreateTaxonomyElement(linkbase1, p);

                                        String key = reader.NamespaceURI + "#" + reader.LocalName;
                                        // This task walks the live reader itself;
                                        // custom-deserialized elements are read from it
                                        // synchronously and all others are copied out as strings,
                                        // so the reader is never used from another thread.
                                        ReadElementsInt(reader, factory, countdownEvent, parent1, key);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            return linkbase;
        }

        //Модифицируемы объект, которые может быть изменён любым потоком
        private readonly XmlNamespaceManager _namsepaceManager = new ThreadSafeXmlNamespaceManager(new ThreadSafeNameTable());
        public XmlNamespaceManager NamespaceManager { get { return _namsepaceManager; } }

        /// <summary>
        /// Guards the check-then-add sequences on the namespace manager so two tasks cannot
        /// register the same prefix or default namespace twice.
        /// </summary>
        private object addNamespacesMonitor = new object();

        /// <summary>
        /// Copied fragments have no document around them. Parsing them as fragments with a copy of
        /// the shared manager as context lets prefixes that are not declared inside the fragment
        /// resolve through the collected bindings. Each reader gets its own copy, because a reader
        /// pushes and pops scopes on its manager while other threads add to the shared one.
        /// </summary>
        public XmlReader GetXmlReader(TextReader input)
        {
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment; // Поскольку Документ XML должен иметь элемент root для соответствия стандарту
                                                                            //Нам необходимо изначально сказат програмнному объекту, что это не документ, а фрагмент документа.
            xmlReaderSettings.IgnoreComments = true; //Параметр необходим для того, чтобы избежать ошибок при размещении комментариев на новой строке, т.к они воспринимаются как
                                                     // IgnorableWhitespace (дополнительные пожелания) и поэтому возникают ошибки при их обработке!
            XmlParserContext xmlParserContext = new XmlParserContext(null, ((ThreadSafeXmlNamespaceManager)NamespaceManager).Copy(), null, XmlSpace.None);
            return XmlReader.Create(input, xmlReaderSettings, xmlParserContext);
        }

        private object addXmlSerializerMonitor = new object();

        /// <summary>
        /// Returns the one cached serializer for t, building it under a lock the first time; the
        /// lookup is repeated under the lock so a serializer another thread built meanwhile is
        /// reused.
        /// </summary>
        private XmlSerializer GetXmlSerializer(Type t)
        {
            XmlSerializer serializer;
            if (!xmlSerializersDict.TryGetValue(t, out serializer))
            {
                lock (addXmlSerializerMonitor)
                {
                    if (!xmlSerializersDict.TryGetValue(t, out serializer))
                    {
                        //https://stackoverflow.com/questions/674616/net-xmlserializer-class-use-without-a-temporary-assembly
                        //Объекты создания сериализации нужно создавать раз за всё время 
                        //работы, поэтому они хранятся в памяти и запихиваются в HashMap
                        serializer = new XmlSerializer(t);
                        xmlSerializersDict.TryAdd(t, serializer);
                    }
                }
            }
            return serializer;
        }

        /// <summary>
        /// Parses a copied element string with the cached serializer for t; the reader is created
        /// outside the lock, and readerReadMonitor is held only while Deserialize runs.
        /// </summary>
        public Object Deserialize(string elementStr, Type t)
        {
            object o = null;
            XmlSerializer serializer = GetXmlSerializer(t);
            using (StringReader stringReader = new StringReader(elementStr))
            {
                using (XmlReader reader = GetXmlReader(stringReader))// URI отсутствует - поэтому нужно задавать XmlParserContext
                {
                    lock (readerReadMonitor)
                    {
                        o = serializer.Deserialize(reader);
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Checked with the absolute local path of each linkbase; null accepts every path.
        /// </summary>
        public FilterDelegate LinkbaseFilter { get; set; }
        /// <summary>
        /// Checked with each declared prefix on schema and linkbase roots; null accepts every
        /// prefix.
        /// </summary>
        public FilterDelegate NamespacePrefixFilter { get; set; }
        /// <summary>
        /// Checked with each declared namespace URI on schema and linkbase roots; null accepts
        /// every namespace.
        /// </summary>
        public FilterDelegate NamespaceFilter { get; set; }

        private Dimension.TaxonomyDimensions _dimensions;
        /// <summary>
        /// Built lazily from this instance on first access; LoadEP sets it back to null, so the
        /// next access builds it again for the newly loaded taxonomy.
        /// </summary>
        public TaxonomyDimensions Dimensions
        {
            get
            {
                if (_dimensions == null)
                {
                    _dimensions = new TaxonomyDimensions(this);
                }
                return _dimensions;
            }
            private set { _dimensions = value; }
        }
        /// <summary>
        /// Cached serializers are keyed by type and are not cleared by LoadEP, so they are reused
        /// across loads.
        /// </summary>
        private IDictionary<Type, XmlSerializer> xmlSerializersDict = new ConcurrentDictionary<Type, XmlSerializer>();
    }
}
