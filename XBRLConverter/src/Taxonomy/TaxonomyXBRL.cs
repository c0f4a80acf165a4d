/*
 * Loads an XBRL taxonomy into memory and indexes it for lookup. LoadEP drives the load.
 * ReadRefsFromXsdInt deserializes a schema, records its concepts and role types, collects linkbase
 * references, and recurses into imported and included schemas. LoadAllLinkbases then parses each
 * collected linkbase through LoadLinkbaseElements and the recursive ReadElements, which wrap every
 * known XML element via CreateTaxonomyElement. AddElement files each wrapped element into per-link
 * dictionaries keyed by href, xlink label and arc start label, and into link-by-role and parameter
 * tables, which query methods such as GetLabelByHref walk. Prefixes gathered from linkbase roots
 * live in one shared namespace manager that later fragment parsing relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Globalization;
using XBRLConverter.XML.www_w3_org_2001_XMLSchema;
using XBRLConverter.XML.www_xbrl_org_2003_linkbase;

namespace XBRLConverter.Taxonomy {
    /// <summary>
    /// Holds both the raw schema data and the indexes built over wrapped elements. Every loading
    /// method writes into the same instance, so the indexes grow with each file read.
    /// </summary>
    public class TaxonomyXBRL : ITaxonomyXBRL {
        /// <summary>
        /// Namespaces named by import elements, each kept once.
        /// </summary>
        private List<string> namespaces = new List<string>();

        /// <summary>
        /// Import and include locations that were followed, each recorded once before the recursive
        /// read.
        /// </summary>
        private List<string> schemaLocations = new List<string>();

        /// <summary>
        /// Full local paths of schemas brought in by include. ReadRefsFromXsdInt keys such a schema
        /// by this path instead of by its target namespace.
        /// </summary>
        private List<string> includedSchemaFiles = new List<string>();

        /// <summary>
        /// Full local paths of linkbases to load. They come from linkbaseRef nodes and from
        /// non-schema hrefs inside those linkbases, and LoadAllLinkbases walks them in order.
        /// </summary>
        private List<string> linkbaseRefs = new List<string>();

        private List<Concept> concepts = new List<Concept>();

        private Dictionary<string, topLevelElement> elementsById = new Dictionary<string,topLevelElement>();

        /// <summary>
        /// Filled only from named schema elements. Add throws on a second concept with the same
        /// qualified name.
        /// </summary>
        private Dictionary<XmlQualifiedName,Concept> conceptByQname= new Dictionary<XmlQualifiedName,Concept>();

        /// <summary>
        /// Deserialized schemas keyed by target namespace, or by full path for included files. A
        /// key that is already present means the schema is skipped.
        /// </summary>
        private Dictionary<string, schema> schemas = new Dictionary<string, schema>();

        /// <summary>
        /// Role type declarations from schema appinfo, keyed by roleURI. The first declaration of a
        /// URI is kept.
        /// </summary>
        private Dictionary<string, SchemaRoleType> schemaRoleTypes = new Dictionary<string, SchemaRoleType>();

        private List<string> notUniqueElementsById = new List<string>();

        private List<Link> _links = new List<Link>();

        private Dictionary<string, List<Link>> _linksByRole = new Dictionary<string, List<Link>>();

        /// <summary>
        /// Holds one entry per full path. CreateTaxonomyElementFile stores only the first wrapper
        /// for a path, while LoadAllLinkbases loads a linkbase once under every wrapper listed for
        /// its path.
        /// </summary>
        private Dictionary<string, List<TaxonomyFile>> _taxonomyFileByPath = new Dictionary<string, List<TaxonomyFile>>(); 

        private Dictionary<XmlQualifiedName, Parameter> _taxonomyParameterByQname = new Dictionary<XmlQualifiedName, Parameter>();
        
        /// <summary>
        /// Non-locator elements that carry an href, from the whole taxonomy, keyed by the href
        /// string.
        /// </summary>
        private Dictionary<string,List<IHrefElement>> _elementByHref = new Dictionary<string,List<IHrefElement>>();

        /// <summary>
        /// Locators grouped first by their parent link and then by href, so the same href used in
        /// two links stays apart.
        /// </summary>
        private Dictionary<Link,Dictionary<string, List<Locator>>> _locatorByHref = new Dictionary<Link,Dictionary<string, List<Locator>>>();

        /// <summary>
        /// Locators and resources grouped by parent link and then by xlink label. Labels are only
        /// meaningful within one link, which is why the link level is needed.
        /// </summary>
        private Dictionary<Link,Dictionary<string, List<ILabeledElement>>> _resourceByLabel = new Dictionary<Link,Dictionary<string, List<ILabeledElement>>>();

        /// <summary>
        /// Arcs grouped by parent link and then by their from label. GetArcByStartLabel uses this
        /// to step from a locator or resource to its targets.
        /// </summary>
        private Dictionary<Link,Dictionary<string, List<Arc>>> _arcByFromLablel = new Dictionary<Link,Dictionary<string, List<Arc>>>();

        public List<Link> Links {
            get { return _links; }
        }

        public Dictionary<string, List<Link>> LinksByRole {
            get { return _linksByRole; }
        }

        private List<Parameter> _parameters = new List<Parameter>(); 
        
        public List<Parameter> Parameters { get { return _parameters; } }

        private XmlNode _emptyInstanceDocument = null;
        /// <summary>
        /// Built on first read and reused afterwards. The document shares the name table of
        /// NamsepaceManager, and its only node is an empty xbrl root in the XBRL instance
        /// namespace.
        /// </summary>
        public XmlNode EmptyInstanceDocument {
            get {
                if (_emptyInstanceDocument == null) {
                    System.Xml.XmlDocument dom = new XmlDocument(NamsepaceManager.NameTable);
                    _emptyInstanceDocument = dom;
                    _emptyInstanceDocument.AppendChild(dom.CreateElement("xbrl", "http://www.xbrl.org/2003/instance"));
                }
                return _emptyInstanceDocument;
            }
        }

        /// <summary>
        /// If a wrapper is already registered under the same full name, that wrapper is returned,
        /// so repeated references to one file yield a single node. A wrapper created in that case
        /// is not stored.
        /// </summary>
        public IElement CreateTaxonomyElementFile(string fileName, string directortName, IParentChild parent = null) {
            TaxonomyFile element = (TaxonomyFile)GenericElement.CreateTaxonomyElementFile(this, fileName, directortName, parent);
            if (!_taxonomyFileByPath.Keys.Contains(element.FullName)) {
                _taxonomyFileByPath.Add(element.FullName, new List<TaxonomyFile>());
                _taxonomyFileByPath[element.FullName].Add(element);
                return element;
            } else {
                return _taxonomyFileByPath[element.FullName].First();
            }
        }
        /// <summary>
        /// Wraps a deserialized XML object and indexes it at once, so lookups can find it as soon
        /// as it exists under its parent.
        /// </summary>
        public IElement CreateTaxonomyElement(object element, IParentChild parent = null) {
            IElement taxonomyElement = GenericElement.CreateTaxonomyElement(this, element, parent);
            AddElement(taxonomyElement);
            return taxonomyElement;
        }

        /// <summary>
        /// Files one element into every index it qualifies for. An href element goes to the
        /// per-link locator index if it is a Locator, and otherwise to the global href index. A
        /// labeled element goes to the per-link label index. An element that is not labeled goes to
        /// the from-label index if it is an Arc, or to the role index and Links if it is a Link. A
        /// Parameter also goes to the parameter list and table. Indexing reads element.Parent, so
        /// the parent must already be set when the element is created.
        /// </summary>
        public void AddElement(IElement element) {
            IHrefElement elHref;
            if ((elHref = element as IHrefElement)!= null){
                Locator elLocator;
                if ((elLocator = element as Locator) != null) {
                    Link linkParent;
                    // A locator that is not inside a link cannot be indexed per link, so the
                    // method throws.
                    if ((linkParent = element.Parent as Link)!= null) {
                        if (!_locatorByHref.Keys.Contains(linkParent)) _locatorByHref.Add(linkParent, new Dictionary<string, List<Locator>>());
                        if (!_locatorByHref[linkParent].Keys.Contains(elLocator.href)) _locatorByHref[linkParent].Add(elLocator.href, new List<Locator>());
                        if (!_locatorByHref[linkParent][elLocator.href].Contains(element))_locatorByHref[linkParent][elLocator.href].Add(elLocator);
                    }  else throw new Exception("Родительский элемент locator на является элементом link");
                } else {
                    if (!_elementByHref.Keys.Contains(elHref.href)) _elementByHref.Add(elHref.href,new List<IHrefElement>());
                    _elementByHref[elHref.href].Add(elHref);
                }
            }
            ILabeledElement elLabeled;
            if ((elLabeled = element as ILabeledElement)!= null) {
                string label = elLabeled.label;
                // A null or empty label throws, because the per-link index is keyed by label and
                // arcs reach elements only through it.
                if (label != null && label!=string.Empty){
                    Link linkParent;
                    if ((linkParent = element.Parent as Link) != null) {
                        if (!_resourceByLabel.Keys.Contains(linkParent)) _resourceByLabel.Add(linkParent, new Dictionary<string, List<ILabeledElement>>());
                        if (!_resourceByLabel[linkParent].Keys.Contains(label)) _resourceByLabel[linkParent].Add(label, new List<ILabeledElement>());
                        if (!_resourceByLabel[linkParent][label].Contains(element))_resourceByLabel[linkParent][label].Add(elLabeled);
                    } else throw new Exception("Родительский элемент locator или resource на является элементом link");
                } else throw new Exception("Значение label элемента locator или resource не должно быть пусто.");
            } else {
                // Reached only for elements without a label. An arc whose parent is not a link is
                // left out of the index without error.
                Arc elArc;
                if ((elArc = element as Arc) != null){
                    Link linkParent;
                    if ((linkParent = element.Parent as Link) != null) {
                        if (!_arcByFromLablel.Keys.Contains(linkParent)) _arcByFromLablel.Add(linkParent, new Dictionary<string, List<Arc>>());
                        if (!_arcByFromLablel[linkParent].Keys.Contains(elArc.from)) _arcByFromLablel[linkParent].Add(elArc.from, new List<Arc>());
                        if (!_arcByFromLablel[linkParent][elArc.from].Contains(element))_arcByFromLablel[linkParent][elArc.from].Add(elArc);
                    }
                } else {
                    Link linkLink;
                    if ((linkLink = element as Link) != null) {
                        // Links with the same role share one list. For example, two links with
                        // role R give _linksByRole[R] two entries. Links receives every link
                        // passed in, even one already in its role list.
                        if (!_linksByRole.Keys.Contains(linkLink.role)) _linksByRole.Add(linkLink.role,new List<Link>());
                        if (!_linksByRole[linkLink.role].Contains(linkLink))_linksByRole[linkLink.role].Add(linkLink);
                        Links.Add(linkLink);
                    }
                }
            }
            Parameter elParameter;
            if ((elParameter = element as Parameter)!=null){
                Parameters.Add(elParameter);
                // Dictionary.Add throws if a parameter with this qualified name was added before,
                // and by then the list already holds the new one.
                _taxonomyParameterByQname.Add(elParameter.Name,elParameter);
            }
        }

        /// <summary>
        /// When found, the indexed list itself is returned, so the caller shares it with the index.
        /// An unknown link or label gives a new empty list, never null.
        /// </summary>
        public List<ILabeledElement> GetElementByLabelInsideLink(Link genlink, string label) {
            List<ILabeledElement> taxonomyElements = null;
            Dictionary<string, List<ILabeledElement>> taxonomyElementsOfLink;
            if (_resourceByLabel.TryGetValue(genlink, out taxonomyElementsOfLink)) {
                if (taxonomyElementsOfLink.TryGetValue(label, out taxonomyElements)) {
                    return taxonomyElements;
                }
            }
            return new List<ILabeledElement>(); ;
        }

        /// <summary>
        /// Covers only non-locator href elements. Locators are reached through GetLocatorByHref,
        /// per link.
        /// </summary>
        public List<IHrefElement> GetElementByHref(string href) {
            List<IHrefElement> taxonomyElements = null;
            if (_elementByHref.TryGetValue(href, out taxonomyElements)) {
                return taxonomyElements;
            } else return new List<IHrefElement>(); 
        }

        /// <summary>
        /// Like the label lookup, this returns the shared indexed list on a hit and a new empty
        /// list on any miss.
        /// </summary>
        public List<Arc> GetArcByStartLabel(Link genlink, string label) {
            List<Arc> arcs = null;
            Dictionary<string, List<Arc>> arcsOfLink;
            if (_arcByFromLablel.TryGetValue(genlink, out arcsOfLink)) {
                if (arcsOfLink.TryGetValue(label, out arcs)) {
                    return arcs;
                }
            }
            return new List<Arc>(); ;
        }

        public List<Link> GetTaxonomyLinkByRole(string roleUri) {
            List<Link> links = null;
            if (_linksByRole.TryGetValue(roleUri, out links)) return links;
            else return new List<Link>();
        }

        /// <summary>
        /// Resolves an xlink label inside one link to concrete elements. Each locator with that
        /// label is followed through its href to every element registered under that href anywhere
        /// in the taxonomy, and a resource is returned as itself. Any other labeled kind throws.
        /// For example, label L on one locator with href H, where two elements carry H, yields both
        /// of them.
        /// </summary>
        public List<IElement> GetElementByLabel(Link link, string label) {
            List<IElement> elements = new List<IElement>();
            List<ILabeledElement> taxonomyLabels = GetElementByLabelInsideLink(link, label);
            foreach (var taxonomyLabel in taxonomyLabels) {
                Locator locator;
                if ((locator = taxonomyLabel as Locator) != null) {
                    foreach (var taxonomyElement in GetElementByHref(locator.href)) {
                        elements.Add((IElement)taxonomyElement);
                    }
                }else {
                    Resource resource;
                    if ((resource = taxonomyLabel as Resource) != null) elements.Add(resource);
                    else throw new NotImplementedException(string.Format("Не реализоана обработка элементов реализующих интерфейс ITaxonomyLabeledElement типа :{0}", taxonomyLabel.GetType()));
                }
            }
            return elements;
        }
        
        /// <summary>
        /// Scans only the direct children of each link. It matches the exact type of the wrapped
        /// object, so subclasses of T are not returned. Each result pairs the unwrapped object with
        /// its wrapper and the link it came from.
        /// </summary>
        public List<Tuple<T, Tuple<IElement, Link>>> FindElementsOfType<T>(List<Link> list) 
        {
            List<Tuple<T, Tuple<IElement, Link>>> returnValue = new List<Tuple<T, Tuple<IElement, Link>>>();

            foreach (Link l in list)
            {
                foreach (IParentChild children in l.Children) 
                {
                    IElement element;
                    if ((element = children as IElement) != null) 
                    {
                        if (element.ElementType == typeof(T))
                            returnValue.Add(Tuple.Create((T)element.ElementObject, Tuple.Create(element, l)));
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Throws instead of returning null when the qualified name is absent.
        /// </summary>
        public IConcept GetConceptByQname(XmlQualifiedName qname) {
            Concept element;
            if (conceptByQname.TryGetValue(qname, out element))  return element;
            else {
                throw new Exception("Концепт не найден в таксономии: "+ qname.ToString());
            } 
        }

        /// <summary>
        /// Either level of the lookup may miss, and in both cases a new empty list is returned.
        /// </summary>
        public List<Locator> GetLocatorByHref(Link link, string href) {
            List<Locator> locators = null;
            Dictionary<string, List<Locator>> linkTaxonomyLocator;
            _locatorByHref.TryGetValue(link,out linkTaxonomyLocator);
            if (linkTaxonomyLocator !=null)linkTaxonomyLocator.TryGetValue(href, out locators);
            if (locators != null)
                return locators;
            else
                return new List<Locator>(); ;
        }

        /// <summary>
        /// Preset for element labels: it follows element-label arcs of the 2008 arcrole inside
        /// links of the 2008 link role.
        /// </summary>
        public List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label") {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label");
        }
        /// <summary>
        /// Preset for concept labels: it follows concept-label arcs inside links of the standard
        /// 2003 link role.
        /// </summary>
        public List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label") {
            return GetLabelByHref(href, lang, role, "http://www.xbrl.org/2003/role/link", "http://www.xbrl.org/2003/arcrole/concept-label");
        }

        /// <summary>
        /// Collects label texts for href in two ways. If an element registered under href is a
        /// resource inside a link, arcs with the given arcrole that leave its label are followed to
        /// label elements. Then every link with linkrole is searched for locators pointing at href,
        /// and their arcs are followed the same way. Only Label results whose language and role
        /// both match are kept. Both searches run once per element found under href, so when there
        /// is none the result is empty.
        /// </summary>
        public List<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label", string linkrole = "http://www.xbrl.org/2008/role/link", string arcrole = "http://xbrl.org/arcrole/2008/element-label") {
            List<string> returnValue = new List<string>();
            
            List<IHrefElement> hrefElements = GetElementByHref(href);
            foreach (IHrefElement hrefElement in hrefElements) {
                Resource resource;
                if (hrefElement is Resource && (resource = hrefElement as Resource).Parent is Link) {
                    // Arcs are filtered by arcrole and sorted by order before their to labels are
                    // taken. For example, arcs with order 2 and 1 yield the order-1 target first.
                    var arcs = GetArcByStartLabel((Link)resource.Parent, resource.label).Where(arc => arc.arcrole.Equals(arcrole)).OrderBy(arc => arc.order).Select(arc => arc.to);
                    foreach (string to in arcs) {
                        var labels = GetElementByLabel((Link)resource.Parent, to);
                        foreach (IElement label in labels) {
                            Label taxonomyLabel;
                            if ((taxonomyLabel = (label as Label)) != null) {
                                // Both comparisons are exact ordinal string equality, so language
                                // tags that differ only in case do not match.
                                if (taxonomyLabel.Lang == lang && taxonomyLabel.role == role) {
                                    returnValue.Add(taxonomyLabel.Text);
                                }
                            }
                        }
                    }
                }
                List<Link> links = GetTaxonomyLinkByRole(linkrole);
                foreach (Link link in links) {
                    List<Locator> locators = GetLocatorByHref(link,href);
                    foreach (Locator locator in locators) {
                        var arcs = GetArcByStartLabel(link, locator.label).Where(arc => arc.arcrole.Equals(arcrole)).OrderBy(arc => arc.order).Select(arc => arc.to);
                        foreach (string to in arcs) {
                            var labels = GetElementByLabel(link, to);
                            foreach (IElement label in labels) {
                                Label taxonomyLabel;
                                if ((taxonomyLabel = (label as Label)) != null) {
                                    if (taxonomyLabel.Lang == lang && taxonomyLabel.role == role) {
                                        returnValue.Add(taxonomyLabel.Text);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown name.
        /// </summary>
        public Parameter GetParameterByQname(XmlQualifiedName qname) {
            return _taxonomyParameterByQname[qname];
        }

        private XBRLConverter.Taxonomy.Dimension.TaxonomyDimensions _dimensions = null;
        /// <summary>
        /// Built lazily from this taxonomy. LoadEP resets it, so the next read rebuilds it against
        /// the newly loaded data.
        /// </summary>
        public XBRLConverter.Taxonomy.Dimension.TaxonomyDimensions Dimensions {
            get {
                if (_dimensions == null) _dimensions = new XBRLConverter.Taxonomy.Dimension.TaxonomyDimensions(this);
                return _dimensions;
            }
            private set {
                _dimensions = value;
            }
        }


        public Dictionary<string, SchemaRoleType> SchemaRoleTypes {
            get { return schemaRoleTypes; }
        }

        private IAddressChanger _addressChanger;
        /// <summary>
        /// Defaults to a TaxonomyCache on first use. Every schema and linkbase address passes
        /// through it before it is turned into a full local path.
        /// </summary>
        public IAddressChanger AddressChanger {
            get {
                if (_addressChanger == null) _addressChanger = new TaxonomyCache("http://");
                return _addressChanger;
            }
            set {
                _addressChanger = value;
            }
        }

        /// <summary>
        /// Schemas are read first because reading them fills linkbaseRefs; then the linkbases they
        /// named are loaded.
        /// </summary>
        public void LoadEP(string file) {
            Dimensions = null;
            ReadRefsFromXsd(file);
            LoadAllLinkbases();
        }

        /// <summary>
        /// Clears only the schema-level collections. Links, the per-link indexes, parameters, role
        /// types and file wrappers from earlier loads remain.
        /// </summary>
        public void ReadRefsFromXsd(string file) {
            schemas.Clear();
            namespaces.Clear();
            schemaLocations.Clear();
            includedSchemaFiles.Clear();
            linkbaseRefs.Clear();
            elementsById.Clear();
            concepts.Clear();
            conceptByQname.Clear();
            // The entry file gets a root wrapper under its given path, and ReadRefsFromXsdInt
            // hangs the full-path wrapper beneath it.
            ReadRefsFromXsdInt(file, CreateTaxonomyElementFile(file, file));
        }

        /// <summary>
        /// Reads one schema and, recursively, everything it imports or includes. For the whole
        /// call, including the recursive calls, the current directory is the schema's folder, so
        /// relative schemaLocation values and linkbase hrefs resolve against that folder. Each
        /// nested call restores its caller's folder on exit. Returns true only when the schema had
        /// not been read before.
        /// </summary>
        public bool ReadRefsFromXsdInt(string file, IParentChild parent) {
            System.Console.WriteLine("Read schema from file " + file);
            bool schemaFromTaxonomyFile = false;
            System.Xml.Serialization.XmlSerializer s = new XmlSerializer(typeof(schema));
            List<string> imports = new List<string>();
            // Remote addresses are mapped to local paths first. A relative result then resolves
            // against the current directory, which is the folder of the schema that referenced it.
            string addr = AddressChanger.ChangeHttpAddressesToLocal(file);
            addr = Path.GetFullPath(addr);
            IParentChild schemaElement = CreateTaxonomyElementFile(addr, addr, parent);
            string path = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(addr);
            string file2 = Path.GetFileName(addr);
            // The file is opened by its bare name, which works only because the current directory
            // was just set to its folder.
            using (StreamReader r = new StreamReader(file2)) {
                schema sch = (schema)s.Deserialize(r);
                // A schema whose target namespace was already read is skipped entirely, and the
                // false return value stops its imports from being followed again. This is what
                // ends recursion on cyclic imports. A file brought in by include is keyed by its
                // path, so it is read once although it shares the namespace of its includer.
                string key = includedSchemaFiles.Contains(addr) ? addr : sch.targetNamespace;
                if (!schemas.Keys.Contains(key)) {
                    schemaFromTaxonomyFile = true;
                    schemas.Add(key, sch);
                    if (sch.Items != null)
                        foreach (var item in sch.Items) {
                            import import;
                            include include;
                            if ((import = item as import) != null) {
                                // The import namespace is recorded for the whole taxonomy, while
                                // its location is queued for this call only.
                                AddStringToList(namespaces, import.@namespace);
                                AddStringToList(imports, import.schemaLocation);
                            } else {
                                if ((include = item as include) != null) {
                                    AddStringToList(imports, include.schemaLocation);
                                    // The included file's full path is recorded before that file
                                    // is read, so when the recursive call reaches it, it is keyed
                                    // by path and not by the namespace it shares.
                                    AddStringToList(includedSchemaFiles, Path.GetFullPath(AddressChanger.ChangeHttpAddressesToLocal(include.schemaLocation)));
                                }
                            }
                        }
                    if (sch.annotation != null) {
                        foreach (annotation ann in sch.annotation) {
                            if (ann.Items != null)
                                foreach (object elem in ann.Items.Where(p => p is appinfo)) {
                                    if (((appinfo)elem).Any != null)
                                        foreach (System.Xml.XmlNode node in ((appinfo)elem).Any) {
                                            if (node.LocalName == "linkbaseRef") {
                                                string fileRef = node.Attributes["href", "http://www.w3.org/1999/xlink"].Value;
                                                if (!fileRef.StartsWith("http://www.xbrl.org")) {
                                                    string fileRefAddr = AddressChanger.ChangeHttpAddressesToLocal(fileRef);
                                                    fileRefAddr = Path.GetFullPath(fileRefAddr);
                                                    if (!linkbaseRefs.Contains(fileRefAddr)) linkbaseRefs.Add(fileRefAddr);

                                                    var linkImportElement = CreateTaxonomyElementFile(fileRefAddr, fileRefAddr, schemaElement);
                                                    // The linkbase is scanned for roleRef, arcroleRef
                                                    // and loc hrefs before it is fully loaded, to find
                                                    // more files. Schemas among them join this call's
                                                    // imports, and anything else joins linkbaseRefs.
                                                    var list = ReadRefsFromLinkbase(fileRefAddr);
                                                    if (list.Any()) {
                                                        // Union removes duplicates, and the extension test
                                                        // ignores case. For example, imports {a.xsd} with
                                                        // list {a.xsd, B.XSD, lab.xml} becomes {a.xsd,
                                                        // B.XSD}, and lab.xml goes to linkbaseRefs below.
                                                        imports = imports.Union(list.Where(p => p.EndsWith(".xsd", true, CultureInfo.InvariantCulture) && !p.StartsWith("http://www.xbrl.org"))).ToList();
                                                        var list2 = list.Where(p => !p.EndsWith(".xsd", true, CultureInfo.InvariantCulture) && !p.StartsWith("http://www.xbrl.org"));
                                                        foreach (string item in list2) {
                                                            // These paths were already combined with the
                                                            // linkbase's folder by ReadHref, so GetFullPath only
                                                            // normalises them.
                                                            fileRefAddr = Path.GetFullPath(item);
                                                            if (!linkbaseRefs.Contains(fileRefAddr)) linkbaseRefs.Add(fileRefAddr);
                                                        }
                                                    }
                                                }
                                            } else {
                                                // Only roleType nodes with children are read.
                                                // definition and usedOn are taken from the value of
                                                // each child's first node.
                                                if (node.LocalName == "roleType" && node.ChildNodes.Count > 0) {
                                                    SchemaRoleType srt = new SchemaRoleType();
                                                    srt.roleURI = node.Attributes["roleURI"]?.Value;
                                                    srt.id = node.Attributes["id"]?.Value;
                                                    foreach (var n in node.ChildNodes) {
                                                        XmlNode childNode;
                                                        if ((childNode = n as XmlNode) !=null && childNode.ChildNodes.Count > 0) {
                                                            if (childNode.LocalName == "definition") srt.definition = childNode.FirstChild?.Value;
                                                            else if (childNode.LocalName == "usedOn") srt.usedOn.Add(childNode.FirstChild?.Value);
                                                        }
                                                    }
                                                    // The first schema to declare a roleURI keeps it,
                                                    // and later declarations are ignored.
                                                    if (!SchemaRoleTypes.Keys.Contains(srt.roleURI)) {
                                                        SchemaRoleTypes.Add(srt.roleURI, srt);
                                                    }
                                                }
                                            }
                                        }
                                }
                        }
                    }
                    if (sch.element != null) {
                        foreach (topLevelElement element in sch.element) {
                            // Each named top-level element becomes a concept in the schema's
                            // target namespace, placed under the schema's file wrapper.
                            if (element.name != null) {
                                Concept concept = new Concept(sch.targetNamespace, element, this, schemaElement);
                                AddElement(concept);
                                Concepts.Add(concept);

                                conceptByQname.Add(concept.Qname, concept);

                            }
                        }
                    }

                }
            }
            // Recursion runs while the current directory still points at this schema's folder,
            // which relative import locations depend on.
            if (schemaFromTaxonomyFile) {
                foreach (var item in imports) {
                    if (!item.StartsWith("http://www.xbrl.org")) {
                        AddStringToList(schemaLocations, item);
                        ReadRefsFromXsdInt(item, schemaElement);
                    }
                }
            }
            // Restores the caller's folder. Appending a separator makes GetDirectoryName return
            // the path unchanged; for example, C:\work\ gives C:\work.
            Environment.CurrentDirectory = Path.GetDirectoryName(path + "\\");
            return schemaFromTaxonomyFile;
        }

        public List<string> ReadRefsFromLinkbase(string file) {
            List<string> list = new List<string>();
            using (StreamReader r = new StreamReader(file)) {
                using (XmlReader reader = XmlReader.Create(r)) {
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element) {
                            ReadHref(reader, "roleRef", list, file);
                            ReadHref(reader, "arcroleRef", list, file);
                            ReadHref(reader, "loc", list, file);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps insertion order while skipping duplicates.
        /// </summary>
        internal static void AddStringToList(List<string> stringList, string elt) {
            if (!stringList.Contains(elt)) stringList.Add(elt);
        }

        /// <summary>
        /// Takes any attribute whose local name is href, whatever its prefix, drops the fragment
        /// after '#', and resolves the rest. For example, in C:\t\lab.xml, href gaap.xsd#c1 gives
        /// C:\t\gaap.xsd, and href #c1 gives C:\t\lab.xml itself.
        /// </summary>
        private static void ReadHref(XmlReader r, string elementName, List<string> list, string file) {
            if (r.LocalName == elementName) {
                if (r.HasAttributes) {
                    for (int i = 0; i < r.AttributeCount; i++) {
                        r.MoveToAttribute(i);
                        if (r.LocalName == "href") {
                            string s = null;
                            string str = r.Value;
                            if (str.Contains("#")) {
                                string[] st = str.Split('#');
                                s = st[0];
                            } else s = str;
                            if (!s.StartsWith("http://")) if (string.IsNullOrEmpty(s)) s = file; else s = Path.Combine(Path.GetDirectoryName(file), s);
                            if (!s.Equals(string.Empty) && !list.Contains(s)) list.Add(s);
                        }
                    }
                }
                // Puts the reader back on the element, so the caller's next Read continues from
                // the element and not from its last attribute.
                r.MoveToElement();
            }
        }
        private Dictionary<string, Type> _elementTypeDict;
        private Dictionary<string, List<object>> _elementsDict;

        /// <summary>
        /// Maps 'namespace#element name' to each type in this assembly that carries XmlRoot, using
        /// the type name when the attribute gives no element name. ReadElements builds the same key
        /// from the reader, so only elements with such a type get wrapped. Two types that claim the
        /// same key make Add throw.
        /// </summary>
        public Dictionary<string, Type> GetAssemblyTypes() {
            Dictionary<string, Type> dictAssemblyTypes = new Dictionary<string, Type>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (Type type in assembly.GetTypes()) {
                var atribut = type.GetCustomAttributes(typeof(XmlRootAttribute), false);
                foreach (XmlRootAttribute attr in atribut) {
                    string typename = attr.Namespace + "#" + (attr.ElementName != string.Empty ? attr.ElementName : type.Name);
                    dictAssemblyTypes.Add(typename, type);
                }
            }
            return dictAssemblyTypes;
        }

        /// <summary>
        /// The assembly is reflected over only once, on first use.
        /// </summary>
        public Dictionary<string, Type> ElementTypeDict {
            get {
                if (_elementTypeDict == null) _elementTypeDict = GetAssemblyTypes();
                return _elementTypeDict;
            }
        }

        /// <summary>
        /// Holds the raw deserialized objects, grouped by the same 'namespace#name' key in load
        /// order. Nothing in this class clears it.
        /// </summary>
        public Dictionary<string, List<object>> ElementsDict {
            get {
                if (_elementsDict == null) _elementsDict = new Dictionary<string, List<object>>();
                return _elementsDict;
            }
        }

        /// <summary>
        /// Walks an XML fragment and wraps every element whose key has a registered type. Such an
        /// element is read whole, deserialized, wrapped under parent and then processed recursively
        /// with its wrapper as parent, so the tree of wrappers mirrors the XML. parentElement holds
        /// the key of the fragment's own root, which keeps the root from being wrapped a second
        /// time inside its own recursion. Unknown elements are stepped into, so known elements
        /// beneath them attach to the nearest known ancestor.
        /// </summary>
        public void ReadElements(string element, IParentChild parent, string parentElement = "") {
            object taxonomyElement = null;
            using (StringReader r1 = new StringReader(element)) {
                using (XmlReader reader1 = GetXmlReader(r1)) {
                    reader1.Read();
                    while (!reader1.EOF) {
                        switch (reader1.NodeType) {
                            case XmlNodeType.Element:
                                string typename = reader1.NamespaceURI + "#" + reader1.LocalName;
                                // An element whose key equals parentElement is stepped into rather
                                // than wrapped. This also applies to nested elements of the same
                                // type as the fragment root.
                                if (parentElement != typename) {
                                    Type t;
                                    if (ElementTypeDict.TryGetValue(typename, out t)) {
                                        // ReadOuterXml already moves past the element. The
                                        // continue below then skips the Read at the loop's end,
                                        // which would otherwise step over the next node.
                                        string element1 = reader1.ReadOuterXml();
                                        taxonomyElement = Deserialize(element1, t);

                                        IElement newTaxonomyElement = CreateTaxonomyElement(taxonomyElement, parent);

                                        List<object> list;
                                        if (ElementsDict.TryGetValue(typename, out list)) {
                                            list.Add(taxonomyElement);
                                        } else {
                                            List<object> list2 = new List<object>();
                                            list2.Add(taxonomyElement);
                                            ElementsDict.Add(typename, list2);
                                        }

                                        ReadElements(element1, newTaxonomyElement, typename);
                                        continue;
                                    }

                                }
                                break;
                        }
                        reader1.Read();
                    }
                }
            }

        }

        /// <summary>
        /// Reads a whole file as a fragment and passes each known element it meets to ReadElements
        /// with no parent. Unknown elements are stepped into until a known one is found.
        /// </summary>
        public void LoadAllElements(string file) {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            readerSettings.IgnoreWhitespace = true;
            readerSettings.IgnoreComments = true;
            XmlNameTable xmlNameTable = new NameTable();
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlNameTable);
            // Binds the xlink prefix in advance, so content that uses it without declaring it
            // still parses. This reader has its own name table, separate from NamsepaceManager.
            xmlNamespaceManager.AddNamespace("xlink", "urn:http://namespaceurl.com");
            XmlParserContext xmlParserContext = new XmlParserContext(null, xmlNamespaceManager, null, XmlSpace.None);
            using (StreamReader r = new StreamReader(file)) {
                using (XmlReader reader = XmlReader.Create(r, readerSettings, xmlParserContext)) {
                    reader.Read();
                    while (!reader.EOF) {
                        switch (reader.NodeType) {
                            case XmlNodeType.Element:
                                string typename = reader.NamespaceURI + "#" + reader.LocalName;
                                Type t;
                                if (ElementTypeDict.TryGetValue(typename, out t)) {
                                    string element = reader.ReadOuterXml();
                                    ReadElements(element, null);
                                    continue;
                                }
                                break;
                        }
                        reader.Read();
                    }
                }
            }
        }

        public List<Concept> Concepts { get { return concepts; } }

        public List<string> LinkbaseRefs { get { return linkbaseRefs; } }

        public FilterDelegate LinkbaseFilter { get; set; }

        /// <summary>
        /// Loads each collected linkbase that passes LinkbaseFilter, and a null filter loads them
        /// all. A path with registered file wrappers is loaded once under each of them. A path with
        /// none gets a fresh wrapper, which is recorded after loading.
        /// </summary>
        public void LoadAllLinkbases() {
            foreach (string file in linkbaseRefs) {
                if (LinkbaseFilter == null || (LinkbaseFilter != null && LinkbaseFilter(file))) {
                    List<TaxonomyFile> list;
                    if (_taxonomyFileByPath.TryGetValue(file, out list)) {
                        foreach (var taxonomyFilePathList in _taxonomyFileByPath[file]) {
                            var x = LoadLinkbaseElements(file, taxonomyFilePathList);
                        }
                    } else {
                        TaxonomyFile element = (TaxonomyFile)GenericElement.CreateTaxonomyElementFile(this, file, file);
                        LoadLinkbaseElements(file, element);
                        _taxonomyFileByPath.Add(file, new List<TaxonomyFile>() { element });
                    }
                }
            }
        }

        /// <summary>
        /// Finds the linkbase root, merges its namespace declarations into NamsepaceManager,
        /// deserializes the whole root into a linkbase object, wraps it under p and then wraps its
        /// contents through ReadElements. Returns the last linkbase deserialized, or null when the
        /// file has none.
        /// </summary>
        public linkbase LoadLinkbaseElements(string file,IParentChild p) {
            linkbase dd = null;
            XmlSerializer s = new XmlSerializer(typeof(linkbase));
            using (StreamReader r = new StreamReader(file)) {
                using (XmlReader reader = XmlReader.Create(r)) {
                    while (reader.Read()) {
                        switch (reader.NodeType) {
                            case XmlNodeType.Element:
                                if (reader.LocalName == "linkbase") {
                                    if (reader.HasAttributes) {
                                        for (int i = 0; i < reader.AttributeCount; i++) {
                                            reader.MoveToAttribute(i);
                                            // An attribute named xmlns declares the default
                                            // namespace, so it rebinds the empty prefix in the
                                            // shared manager.
                                            if (reader.LocalName == "xmlns")
                                                NamsepaceManager.AddNamespace("", reader.Value);
                                            else if (reader.Prefix == "xmlns") {
                                                string curNs = NamsepaceManager.LookupNamespace(reader.LocalName);
                                                if (curNs == null) {
                                                    NamsepaceManager.AddNamespace(reader.LocalName, reader.Value);
                                                } else if (!curNs.Equals(reader.Value)) {
                                                    if (NamsepaceManager.LookupPrefix(reader.Value) == null) {
                                                        int  n = 1;
                                                        while (NamsepaceManager.LookupNamespace(string.Format("{0}{1}", reader.LocalName, n)) != null) n++;
                                                        NamsepaceManager.AddNamespace(string.Format("{0}{1}", reader.LocalName, n), reader.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Leaves the attribute position so that ReadOuterXml returns
                                    // the whole element.
                                    reader.MoveToElement();
                                    string element1 = reader.ReadOuterXml();
                                    dd = Deserialize<linkbase>(element1);
                                    IParentChild taxonomyElement = CreateTaxonomyElement(dd, p);
                                    string typename = reader.NamespaceURI + "#" + reader.LocalName;
                                    List<object> list;
                                    if (ElementsDict.TryGetValue(typename, out list)) {
                                        list.Add(dd);
                                    } else {
                                        List<object> list2 = new List<object>();
                                        list2.Add(dd);
                                        ElementsDict.Add(typename, list2);
                                    }

                                    ReadElements(element1, taxonomyElement);
                                }
                                break;
                            // Other node kinds need no handling; only linkbase elements are acted
                            // on.
                            case XmlNodeType.CDATA:
                                break;
                            case XmlNodeType.ProcessingInstruction:
                                break;
                            case XmlNodeType.Comment:
                                break;
                            case XmlNodeType.XmlDeclaration:
                                break;
                            case XmlNodeType.Document:
                                break;
                            case XmlNodeType.DocumentType:
                                break;
                            case XmlNodeType.EntityReference:
                                break;
                            case XmlNodeType.Text:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
            }
            return dd;
        }

        /// <summary>
        /// Takes XML text, not a path, and deserializes it without the shared namespace manager.
        /// </summary>
        public static T Deserialize<T>(string file) {
            T link;
            XmlSerializer s = new XmlSerializer(typeof(T));
            using (StringReader r1 = new StringReader(file)) {
                link = (T)s.Deserialize(r1);
            }
            return link;
        }

        private XmlNamespaceManager _namsepaceManager;
        /// <summary>
        /// Created lazily with its own name table. It is shared by EmptyInstanceDocument,
        /// GetXmlReader and the prefix merging in LoadLinkbaseElements, and it collects prefixes
        /// from every linkbase loaded.
        /// </summary>
        public XmlNamespaceManager NamsepaceManager {
            get {
                if (_namsepaceManager == null) {
                    XmlNameTable xmlNameTable = new NameTable();
                    _namsepaceManager = new XmlNamespaceManager(xmlNameTable);
                }
                return _namsepaceManager;
            }
        }
        /// <summary>
        /// Fragment conformance lets ReadElements parse single elements without a document wrapper.
        /// The parser context supplies the prefixes collected from linkbase roots, which a fragment
        /// may use without declaring them.
        /// </summary>
        public XmlReader GetXmlReader(TextReader input) {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            readerSettings.IgnoreComments = true;
            XmlParserContext xmlParserContext = new XmlParserContext(null, NamsepaceManager, null, XmlSpace.None);
            return XmlReader.Create(input, readerSettings, xmlParserContext);
        }
        /// <summary>
        /// Works like Deserialize&lt;T&gt; but reads through GetXmlReader, so prefixes known to
        /// NamsepaceManager resolve.
        /// </summary>
        public object Deserialize(string file, Type t) {
            object s = null;
            XmlSerializer xmll = new XmlSerializer(t);
            using (StringReader r = new StringReader(file)) {
                using (XmlReader rr = GetXmlReader(r)) {
                    s = xmll.Deserialize(rr);
                }
            }
            return s;
        }
        /// <summary>
        /// Deserializes from the reader's current position, and builds a new XmlSerializer on every
        /// call.
        /// </summary>
        public object Deserialize(XmlReader r, Type t) {
            XmlSerializer xmll = new XmlSerializer(t);
            return xmll.Deserialize(r);
        }

    }
}
