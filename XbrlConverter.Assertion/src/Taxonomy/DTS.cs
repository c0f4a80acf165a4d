/*
 * Builds a taxonomy set (DTS) and keeps it as one process-wide instance, replaced by each
 * CreateDts call. The constructor has two ways to get concepts and linkbase paths. It either reads
 * schemas recursively from an entry-point XSD and follows their linkbaseRefs, or it takes prepared
 * concepts and a linkbase list from an ITaxonomyInfo. It then loads each linkbase once and groups
 * non-generic arcs into base sets keyed by link name, link role, arc name and arcrole. Prohibited
 * and overridden arcs are dropped to form network relationships and graphs. Only after that are
 * the dimension and formula layers and the default-dimension lookups built, because each of those
 * reads the results of the step before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using log4net;
using Saxon.Api;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Formula;
using XbrlConverter.Assertion.Formula.Functions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.XbrlDimension;


namespace XbrlConverter.Assertion.Taxonomy
{
    /// <summary>
    /// Holds the discovered taxonomy and also registers the XPath extension functions that evaluate
    /// against it, so it is created only through CreateDts and reached through Instance.
    /// </summary>
    public class DTS : IDts, IDisposable
    {
        private DTSDimension dtsDimension;
        private DTSFormula dtsFormula;
        /// <summary>
        /// Every arc of every non-generic extended link, grouped by the key (extended link local
        /// name, extended link role URI, arc local name, arcrole URI); filled by
        /// BuildBaseSetsofArcs.
        /// </summary>
        private MultiMap<Arc> baseSetsArcs;
        /// <summary>
        /// Per base-set key, the arcs left after prohibition and overriding have been applied;
        /// label and reference links are never entered here.
        /// </summary>
        private MultiMap<Arc> networkRelationships;
        private List<NetworkGraph> networkGraphs;
        private List<LinkbaseDocument> linkbaseDocuments;
        private List<RoleRef> roleRefs;
        private List<ArcRoleRef> arcRoleRefs;
        private List<RoleType> roleTypes;
        private List<ArcRoleType> arcRoleTypes;
        private XmlUrlResolver resolver;
        /// <summary>
        /// Dimensions that have a default member, keyed by the dimension's local name; when two
        /// dimensions share a local name, the first one added is kept.
        /// </summary>
        private Dictionary<string, Dimension> dictDimDefaul;
        /// <summary>
        /// Concepts inherited through any Inheritance, keyed by concept Id, so a lookup can tell
        /// whether a concept takes part in a dimensional relationship.
        /// </summary>
        private Dictionary<string, Concept> dictConcept;
        /// <summary>
        /// Inheritances keyed by the Id of their primary item; when Ids repeat, the first one added
        /// is kept.
        /// </summary>
        private Dictionary<string, Inheritance> dictInher;
        /// <summary>
        /// Three-level label map exposed through DictLabels; this class only creates it and clears
        /// it, and its keys are filled elsewhere.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>> dictLabels;

        public IAddressChanger AddressChanger { get; set; }

        public DTSDimension DtsDimension
        {
            get { return this.dtsDimension; }
            set { this.dtsDimension = value; }
        }
        
        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> DictLabels
        {
            get { return dictLabels; }
        }
        
        // saxon
        public Processor DtsProcessor
        {
            get { return dts_processor; }
            set { dts_processor = value; }
        }
        private Processor dts_processor;


        public DTSFormula DtsFormula
        {
            get { return this.dtsFormula; }
            set { this.dtsFormula = value; }
        }
        
        /// <summary>
        /// Saxon node for a full XBRL document; this class only stores it for callers.
        /// </summary>
        public XdmNode XBRLAllDoc
        { 
            get { return _inXBRLDoc; }
            set { _inXBRLDoc = value; }
        }
        private XdmNode _inXBRLDoc;

        public bool ValidatedSchema
        {
            get { return this.validatedSchema; }
            set { this.validatedSchema = value; }
        }
        public bool ValidatedInstance
        {
            get { return this.validatedInstance; }
            set { this.validatedInstance = value; }
        }
        public bool ValidatedLinkbases
        {
            get { return this.validatedLinkbases; }
            set { this.validatedLinkbases = value; }
        }
        public bool ValidatedCalculation
        {
            get { return this.validatedCalculation; }
            set { this.validatedCalculation = value; }
        }
        public bool ValidatedDimension
        {
            get { return this.validatedDimension; }
            set { this.validatedDimension = value; }
        }
        public bool ValidatedFormula
        {
            get { return this.validatedFormula; }
            set { this.validatedFormula = value; }
        }
        /// <summary>
        /// All validation flags start true and are only switched to false when an error is found
        /// (linkbase load or parse errors, or a root element other than linkbase).
        /// </summary>
        private bool validatedSchema = true;
        private bool validatedInstance = true;
        private bool validatedLinkbases = true;
        private bool validatedCalculation = true;
        private bool validatedDimension = true;
        private bool validatedFormula = true;

        /// <summary>
        /// Returns the InstanceDocument singleton rather than any state held by this DTS.
        /// </summary>
        public InstanceDocument InstanceXbrlDoc
        {
            get { return InstanceDocument.Instance; }
        }

        public string BaseUri { get; set; }

        public MultiMap<Arc> BaseSetsArcs
        {
            get { return this.baseSetsArcs; }
            set { this.baseSetsArcs = value; }
        }
        public MultiMap<Arc> NetworkRelationships
        {
            get { return this.networkRelationships; }
            set { this.networkRelationships = value; }
        }
        public List<NetworkGraph> NetworkGraphs
        {
            get { return this.networkGraphs; }
            set { this.networkGraphs = value; }
        }
        public List<LinkbaseDocument> LinkbaseDocuments
        {
            get { return this.linkbaseDocuments; }
            set { this.linkbaseDocuments = value; }
        }
        public List<RoleRef> RoleRefs
        {
            get { return this.roleRefs; }
            set { this.roleRefs = value; }
        }
        public List<ArcRoleRef> ArcRoleRefs
        {
            get { return this.arcRoleRefs; }
            set { this.arcRoleRefs = value; }
        }
        public List<RoleType> RoleTypes
        {
            get { return this.roleTypes; }
            set { this.roleTypes = value; }
        }
        public List<ArcRoleType> ArcRoleTypes
        {
            get { return this.arcRoleTypes; }
            set { this.arcRoleTypes = value; }
        }
        public XmlUrlResolver Resolver
        {
            get { return this.resolver; }
            set { this.resolver = value; }
        }
        public ITaxonomyInfo TaxonomyInfo { get; set; }
        
        public static DTS Instance
        {
            // Throws XbrlException when no DTS has been created yet, or when the last one was
            // cleared, because Clear sets the static instance to null.
            get
            {
                if (_dts == null)
                {
                    throw new XbrlException("DTS не был загружен.");
                }
                return _dts;
            }
        }
        
        /// <summary>
        /// Disposes the current instance before building the new one, so any IDts reference kept
        /// from an earlier call is emptied by Clear and must not be used afterwards.
        /// </summary>
        public static IDts CreateDts(string xsdPointEntryFullName, XmlUrlResolver resolverDts, IAddressChanger addressChanger, ITaxonomyInfo taxonomyInfo = null)
        {
            if (_dts != null)
            {
                _dts.Dispose();
            }
            _dts = new DTS(xsdPointEntryFullName, resolverDts, addressChanger, taxonomyInfo);
            return _dts;
        }
        
        /// <summary>
        /// Private so that construction goes only through CreateDts, which keeps the static
        /// instance in step with the object that was actually built.
        /// </summary>
        private DTS(string xsdPointEntryFullName, XmlUrlResolver resolverDts, IAddressChanger addressChanger, ITaxonomyInfo taxonomyInfo = null)
        {
            // Sets the invariant culture on the calling thread, so number and date text parsed or
            // written later on this thread does not depend on the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            log.Info("DTS creation started");
            // Uses the shared XPath2Processor instance and adds this DTS's extension functions to
            // it, so expressions compiled through that processor can call back into this taxonomy.
            DtsProcessor = XPath2Processor.Instance.Processor;
            this.RegisterExtensionFunctions(this.DtsProcessor);
            this.resolver = resolverDts;
            dictLabels = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>(); 

            this.BaseUri = xsdPointEntryFullName;
            this.AddressChanger = addressChanger;
            this.TaxonomyInfo = taxonomyInfo;

            // Collections must be created before loading, because LoadEP and LoadAllLinkbases add
            // to LinkbaseDocuments directly.
            this.InitializeDTS();
            if (taxonomyInfo == null)
            {
                log.Info("Discovering concepts in schemas");
                // Schema path: reads the entry XSD and every schema and linkbase it reaches,
                // filling concepts, the concept dictionaries and linkbaseRefs, and then loads the
                // linkbases.
                this.LoadEP(xsdPointEntryFullName);
            }
            else
            {
                log.Info("Creating concepts collections");
                // Prepared path: the concept list is taken as given and only the lookup
                // dictionaries are built from it.
                concepts = taxonomyInfo.Concepts;
                // prepare dictionaries
                foreach (Concept concept in concepts)
                {
                    // Dictionary.Add throws on a duplicate key, so two concepts with the same
                    // qualified name stop construction; duplicate Ids are skipped instead, and the
                    // first concept keeps its Id.
                    conceptByQname.Add(concept.Qname, concept);
                    if (!string.IsNullOrEmpty(concept.Id) && !conceptById.Keys.Contains(concept.Id))
                    {
                        conceptById.Add(concept.Id, concept);
                    }
                }
                log.Info("Discovering linkbases");
                // The given list replaces linkbaseRefs, so LoadAllLinkbases loads exactly the
                // paths supplied by taxonomyInfo.
                this.linkbaseRefs = taxonomyInfo.Linkbases;
                this.LoadAllLinkbases();
            }
            log.Info("DiscoveryDts ");
            // Needs the loaded linkbases; the arc sets, the network graphs and then the
            // DTSDimension and DTSFormula are built from them in that order.
            this.DiscoveryDts();
            
            // очищаем, чтобы при создании заного были заново данные.
            dictDimDefaul = null;
            dictConcept = null;
            dictInher = null;
            log.Info("LoadDefaultDimensionDictinary ");
            // Must run after DiscoveryDts, because it enumerates DtsDimension.Dimensions and
            // DtsDimension.Inheritances, and the three dictionaries were set to null just above so
            // that they are rebuilt now.
            this.LoadDefaultDimensionDictinary();
        }

        /// <summary>
        /// Replaces all linkbase, role and arc collections with new empty ones and resets the
        /// used-dimension counter and map, so a fresh discovery never sees results left from a
        /// previous one.
        /// </summary>
        private void InitializeDTS()
        {
            this.LinkbaseDocuments = new List<LinkbaseDocument>();
            this.RoleTypes = new List<RoleType>();
            this.ArcRoleTypes = new List<ArcRoleType>();
            this.RoleRefs = new List<RoleRef>();
            this.ArcRoleRefs = new List<ArcRoleRef>();
            this.baseSetsArcs = new MultiMap<Arc>();
            this.networkRelationships = new MultiMap<Arc>();
            this.networkGraphs = new List<NetworkGraph>();
            // must reset when discovery DTS.
            this.usedDimensionIndex = 0;
            // The used-dimension map is cleared in place when it already exists, so any holder of
            // the same dictionary object sees it emptied rather than replaced.
            if (this.usedDimensions != null)
            {
                this.usedDimensions.Clear();
            }
            else
            {
                this.usedDimensions = new Dictionary<string, UsedDimension>();
            }
        }
        
        /// <summary>
        /// Public, so it can be run again on the linkbases already loaded; each run creates new
        /// DTSDimension and DTSFormula objects over the current network graphs.
        /// </summary>
        public void DiscoveryDts()
        {
            log.Info("BuildBaseSetsofArcs ");
            // Base sets must exist first, because BuildNetworkRelationships reads only
            // BaseSetsArcs.Keys.
            this.BuildBaseSetsofArcs();

            log.Info("BuildNetworkRelationships ");
            this.BuildNetworkRelationships();
            
            log.Info("DTSDimension");
            // DTSDimension and DTSFormula are given this instance, so they can read the network
            // graphs and concepts built above.
            this.dtsDimension = new DTSDimension(this);
            
            log.Info("DTSFormula");
            this.dtsFormula = new DTSFormula(this);
         log.Info("End");
        }
        
        /// <summary>
        /// Builds each of the three lookup dictionaries only while it is null; duplicate keys keep
        /// the first entry, and any exception, such as a missing name or Id, is logged and that
        /// item is skipped so the remaining items are still added.
        /// </summary>
        private void LoadDefaultDimensionDictinary()
        {
            if (dictDimDefaul == null)
            {
                dictDimDefaul = new Dictionary<string, Dimension>();
                foreach (Dimension di in DtsDimension.Dimensions)
                {
                    if (di.DefaultConcept != null)
                    {
                        try
                        {
                            Dimension findKey;
                            // Only dimensions with a DefaultConcept are keyed, so a lookup that
                            // misses means either no such dimension or no default for it.
                            if (!dictDimDefaul.TryGetValue(di.GetName().LocalName, out findKey)) 
                            {
                                dictDimDefaul.Add(di.GetName().LocalName, di);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Info("Dimensions " + di.GetName().LocalName +"\n " + ex.Message);
                        }
                    }
                }
            }
            // Keyed by PrimaryItem.Id; an Inheritance with a null PrimaryItem or a null Id throws,
            // and that exception is logged and the item skipped.
            if (dictInher == null)
            {
                dictInher = new Dictionary<string, Inheritance>();
                foreach (Inheritance i in DtsDimension.Inheritances)
                {
                    try
                    {
                        Inheritance findKey = null;
                        if (!dictInher.TryGetValue(i.PrimaryItem.Id, out findKey))
                        {
                            dictInher.Add(i.PrimaryItem.Id, i);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("DtsDimension.Inheritances " + i.PrimaryItem.Id + "\n " + ex.Message);
                    }
                }
            }
            // Covers every concept inherited by any Inheritance; a concept that appears under
            // several inheritances is stored once.
            if (dictConcept == null)
            {
                dictConcept = new Dictionary<string, Concept>();
                foreach (Inheritance i in DtsDimension.Inheritances)
                {
                    foreach (Concept c in i.PrimaryItemsInherited)
                    {
                        Concept findKey = null;
                        try
                        {
                            if (!dictConcept.TryGetValue(c.Id, out findKey))
                            {
                                dictConcept.Add(c.Id, c);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Info("PrimaryItemsInherited " + c.Id + "\n " + ex.Message);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the name of the dimension's default member only when itemConcept takes part in
        /// dimensional inheritance, either as a primary item or as an inherited concept; otherwise,
        /// or when the dimension has no default, it returns "". For example, a concept with no
        /// inheritance returns "" even for a dimension that does have a default member.
        /// </summary>
        public string GetDimensionValueDefault(Concept itemConcept, string dimension)
        {
            string result = "";
            // Builds the dictionaries lazily when LoadDefaultDimensionDictinary has not filled
            // them, so the method also works after they have been set to null.
            if (dictInher == null)
            {
                dictInher = new Dictionary<string, Inheritance>();
                foreach (Inheritance i in DtsDimension.Inheritances)
                {
                    Inheritance findKey = null;
                    dictInher.TryGetValue(i.PrimaryItem.Id, out findKey);
                    if (findKey == null)
                    {
                        dictInher.Add(i.PrimaryItem.Id, i);
                    }
                }
            }

            Inheritance hasItem = null;
            bool hasFlag = false;
            // The first check is whether the concept is itself a primary item; the
            // inherited-concept dictionary is only consulted when it is not.
            dictInher.TryGetValue(itemConcept.Id, out hasItem);
            if (hasItem != null)
            {
                hasFlag = true;
            }

            if (!hasFlag)
            {
                if (dictConcept == null)
                {
                    dictConcept = new Dictionary<string, Concept>();
                    foreach (Inheritance i in DtsDimension.Inheritances)
                    {
                        foreach (Concept c in i.PrimaryItemsInherited)
                        {
                            Concept findKey = null;
                            try
                            {
                                dictConcept.TryGetValue(c.Id, out findKey);
                                if (findKey == null)
                                {
                                    dictConcept.Add(c.Id, c);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                Concept conceptHasItem = null;
                // Lookups use itemConcept.Id, so a concept without an Id cannot match either
                // dictionary when the key is null, because TryGetValue throws on a null key.
                dictConcept.TryGetValue(itemConcept.Id, out conceptHasItem);
                if (conceptHasItem != null)
                {
                    hasFlag = true;
                }
            }





            // The dimension is matched by dimension.GetLocalName() against keys taken from
            // GetName().LocalName, so the namespace of the dimension does not take part in the
            // match.
            if (hasFlag)
            {
                if (dictDimDefaul == null)
                {
                    dictDimDefaul = new Dictionary<string, Dimension>();
                    foreach (Dimension di in DtsDimension.Dimensions)
                    {
                        if (di.DefaultConcept != null)
                        {
                            try
                            {
                                // In this lazy build a duplicate local name throws from Add; the
                                // exception is only logged, and the first dimension stays in the
                                // dictionary.
                                dictDimDefaul.Add(di.GetName().LocalName, di);
                            }
                            catch (Exception ex)
                            {
                                log.Info("GetDimensionValueDefault " + di.GetName().LocalName + "\n " + ex.Message);
                            }
                        }
                    }
                }

                Dimension hasKey = null;
                dictDimDefaul.TryGetValue(dimension.GetLocalName(), out hasKey);
                if (hasKey != null)
                {
                    result = hasKey.DefaultConcept.Name;
                }
            }




            return result;
        }

        /// <summary>
        /// Does a linear scan with no inheritance check; when several dimensions share the local
        /// name, the last one with a default wins, and "" is returned when none has a default.
        /// </summary>
        public string GetDimensionValueDefault(string dimensionQN)
        {
            string result = "";
            foreach (Dimension di in DtsDimension.Dimensions)
            {
                if (di.GetName().LocalName == dimensionQN.GetLocalName())
                {
                    if (di.DefaultConcept != null)
                    {
                        result = di.DefaultConcept.Name;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Joins the four parts as plain strings in the given order, with no separators and no URI
        /// resolution; for example "a/" + "" + "b/" + "c.xml" gives "a/b/c.xml".
        /// </summary>
        private string ResolveRelativeBaseUri(string baseAttr, string baseAnnotation, string baseAppinfo, string baseLinkbaseRef)
        {
            string relativeBase = baseAttr + baseAnnotation + baseAppinfo + baseLinkbaseRef;
            return relativeBase;
        }

        /// <summary>
        /// A linkbase counts as loaded only when a loaded document has the same file name and the
        /// exact path string is also in loadedLinkbasePaths.
        /// </summary>
        private bool ContainsLinkbase(string path)
        {
            string file = GetFileName(path);
            foreach (LinkbaseDocument doc in this.LinkbaseDocuments)
            {
                if (doc.FileName.Equals(file) && loadedLinkbasePaths.Contains(path))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns the text after the last '/', or the whole string when there is none;
        /// "dir/sub/lab.xml" gives "lab.xml", while backslashes are not treated as separators.
        /// </summary>
        internal string GetFileName(string href)
        {
            string file = href;
            int startIndex = href.LastIndexOf('/');
            if (startIndex != -1)
            {
                file = href.Substring(startIndex + 1);
            }
            return file;
        }

        /// <summary>
        /// Fills BaseSetsArcs; every arc is added under its four-part key, so arcs from different
        /// linkbase documents with the same key fall into one base set.
        /// </summary>
        private void BuildBaseSetsofArcs()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building BaseSets of Arcs..."));
            foreach (LinkbaseDocument linkbaseDoc in this.LinkbaseDocuments)
            {
                foreach (ExtendedLink extended in linkbaseDoc.ExtendedLinks)
                {
                    string eRole = extended.ExtendedLinkRole.AbsoluteUri;
                    string eName = extended.LocalName;
                    // Extended links in the generic-link namespace are left out of the base sets
                    // entirely, so they never become network relationships or graphs here.
                    if (!extended.NamespaceUri.Equals("http://xbrl.org/2008/generic"))
                    {
                        foreach (Arc arc in extended.Arcs)
                        {
                            string arcName = arc.LocalName;
                            string arcArcRole = arc.ArcRole.AbsoluteUri;                            
                            this.BaseSetsArcs.Add(new Tuple<string, string, string, string>(eName, eRole, arcName, arcArcRole), arc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each base set other than label and reference links, it applies prohibition and
        /// overriding pairwise, stores the arcs that remain and builds a NetworkGraph over them.
        /// </summary>
        private void BuildNetworkRelationships()
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building Network Relationships..."));
            foreach (Tuple<string, string, string, string> tuple in this.BaseSetsArcs.Keys)
            {
                if (!tuple.Item1.Equals("labelLink") && !tuple.Item1.Equals("referenceLink"))
                {
                    HashSet<Arc> networkRelationship = this.BaseSetsArcs[tuple];
                    List<Arc> arcs = new List<Arc>(networkRelationship);
                    // Iterates a copy of the arcs, so removing arcs from the set during the loop
                    // does not break the enumeration; arcs that were already removed are still
                    // compared as arc1 and arc2.
                    foreach (Arc arc1 in arcs)
                    {
                        foreach (Arc arc2 in arcs)
                        {
                            if (arc1 == arc2)
                            {
                                continue;
                            }
                            // A prohibiting pair removes both arcs, the prohibited one and the
                            // prohibiting one, so neither appears in the resulting network.
                            if (arc1.IsProhibitedByArc(arc2))
                            {
                                if (networkRelationship.Contains(arc1))
                                {
                                    log.Debug($"Removing prohibited arc: {arc1.LocalName}-{arc1.FromId} to {arc1.ToId}-{arc1.ArcRole}");
                                    networkRelationship.Remove(arc1);
                                }
                                if (networkRelationship.Contains(arc2))
                                {
                                    log.Debug($"Removing prohibiting arc: {arc2.LocalName}-{arc2.FromId} to {arc2.ToId}-{arc2.ArcRole}");
                                    networkRelationship.Remove(arc2);
                                }
                            }
                            // Overriding removes only arc1, the arc being overridden, and keeps
                            // arc2.
                            if (arc1.IsOverriddenByArc(arc2))
                            {
                                if (networkRelationship.Contains(arc1))
                                {
                                    log.Debug($"Removing overridden arc: {arc1.LocalName}-{arc1.FromId} to {arc1.ToId}-{arc1.ArcRole}");
                                    networkRelationship.Remove(arc1);
                                }
                            }
                        }
                    }
                    // The network relationship for a key is the filtered arc set, and that same
                    // set is passed to the graph and to GetDistinctLocators.
                    this.NetworkRelationships[tuple] = networkRelationship;
                    NetworkGraph graph = new NetworkGraph(tuple, networkRelationship, this.GetDistinctLocators(networkRelationship));
                    this.NetworkGraphs.Add(graph);
                }
            }
        }
        
        /// <summary>
        /// Logs the file name, line and position of the failing XObject and marks linkbases as not
        /// validated; sender must be an XObject, because the cast result is used without a null
        /// check.
        /// </summary>
        private void ValidationHandler(object sender, ValidationEventArgs e)
        {
            string file = GetFileName((sender as XObject).BaseUri);
            IXmlLineInfo lineInfo = sender as XObject;
            log.Error("Validation error on linkbase \"" + file + "\", line " + lineInfo.LineNumber + ", position " + lineInfo.LinePosition + "." + e.Message);
            this.ValidatedLinkbases = false;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown Id throws KeyNotFoundException, unlike the
        /// name and qname lookups below, which return null.
        /// </summary>
        public virtual Concept GetConceptByID(string id)
        {
            return this.conceptById[id];
        }
        
        /// <summary>
        /// Builds the qualified name from local name and namespace; the result is null when no
        /// concept has that name.
        /// </summary>
        public virtual Concept GetConceptByName(string ns, string name)
        {
            XmlQualifiedName qname = new XmlQualifiedName(name, ns);
            Concept concept;
            this.conceptByQname.TryGetValue(qname, out concept);
            return concept;
        }

        public virtual Concept GetConceptByQname(XmlQualifiedName name)
        {
            Concept concept;
            this.conceptByQname.TryGetValue(name, out concept);
            return concept;
        }

        /// <summary>
        /// Collects each locator once by the pair (Href, Label) and, the first time a locator is
        /// seen, attaches its incoming and outgoing arcs from this network.
        /// </summary>
        public List<Locator> GetDistinctLocators(HashSet<Arc> networkRelationship)
        {
            List<Locator> res = new List<Locator>();
            foreach (Arc arc in networkRelationship)
            {
                // The from-locator is checked before the to-locators of each arc, so locators
                // appear in the list in the order they first occur in the arc set.
                if (!res.Exists(l => l.Href.Equals(arc.FromLocator.Href) && l.Label.Equals(arc.FromLocator.Label)))
                {
                    this.SetLocatorArcs(arc.FromLocator, networkRelationship);
                    res.Add(arc.FromLocator);
                }
                foreach (Locator loc in arc.ToLocators)
                {
                    if (!res.Exists(l => l.Href.Equals(loc.Href) && l.Label.Equals(loc.Label)))
                    {
                        this.SetLocatorArcs(loc, networkRelationship);
                        res.Add(loc);
                    }
                }
            }
            return res;
        }
        
        /// <summary>
        /// Appends every arc whose FromId equals the locator's label to OutArcs and every arc whose
        /// ToId equals it to InArcs; for example, an arc from label "a" to label "b" goes into
        /// a.OutArcs and b.InArcs.
        /// </summary>
        private void SetLocatorArcs(Locator loc, HashSet<Arc> networkRelationship)
        {
            foreach (Arc arc in networkRelationship)
            {
                if (loc.Label.Equals(arc.FromId))
                {
                    loc.OutArcs.AddLast(arc);
                }
                if (loc.Label.Equals(arc.ToId))
                {
                    loc.InArcs.AddLast(arc);
                }
            }
        }
        
        /// <summary>
        /// Registers the extension functions on the given Saxon processor so that XPath expressions
        /// compiled with it can call them.
        /// </summary>
        protected void RegisterExtensionFunctions(Processor processor)
        {
            processor.RegisterExtensionFunction(new PrecisionXfi());

            processor.RegisterExtensionFunction(new ContextXfi());
            processor.RegisterExtensionFunction(new UnitXfi());
            processor.RegisterExtensionFunction(new UnitNumeratorXfi());
            processor.RegisterExtensionFunction(new UnitDenominatorXfi());
            processor.RegisterExtensionFunction(new MeasureNameXfi());
            processor.RegisterExtensionFunction(new PeriodXfi());
            processor.RegisterExtensionFunction(new ContextPeriodXfi());
            processor.RegisterExtensionFunction(new IsStartEndPeriodXfi());
            processor.RegisterExtensionFunction(new IsForeverPeriodXfi());
            processor.RegisterExtensionFunction(new IsDurationPeriodXfi());
            processor.RegisterExtensionFunction(new IsInstantPeriodXfi());
            processor.RegisterExtensionFunction(new PeriodStartXfi());
            processor.RegisterExtensionFunction(new PeriodEndXfi());
            processor.RegisterExtensionFunction(new PeriodInstantXfi());
            processor.RegisterExtensionFunction(new EntityXfi());
            processor.RegisterExtensionFunction(new ContextEntityXfi());
            processor.RegisterExtensionFunction(new IdentifierXfi());
            processor.RegisterExtensionFunction(new ContextIdentifierXfi());
            processor.RegisterExtensionFunction(new EntityIdentifierXfi());
            processor.RegisterExtensionFunction(new IdentifierValueXfi());
            processor.RegisterExtensionFunction(new IdentifierSchemeXfi());
            // Segment and scenario functions get this DTS and the processor; the label functions
            // below get only the DTS. The other functions are built without either.
            processor.RegisterExtensionFunction(new SegmentXfi(this, processor));
            processor.RegisterExtensionFunction(new EntitySegmentXfi());
            processor.RegisterExtensionFunction(new ContextSegmentXfi());
            processor.RegisterExtensionFunction(new ScenarioXfi(this, processor));
            processor.RegisterExtensionFunction(new ContextScenarioXfi());
            processor.RegisterExtensionFunction(new ItemsInInstanceXfi());
            processor.RegisterExtensionFunction(new TuplesInInstanceXfi());
            processor.RegisterExtensionFunction(new ItemsInTupleXfi());
            processor.RegisterExtensionFunction(new TuplesInTupleXfi());
            processor.RegisterExtensionFunction(new IdenticalNodesXfi());
            processor.RegisterExtensionFunction(new SEqualXfi());
            processor.RegisterExtensionFunction(new UEqualXfi());

            // dimensions
            processor.RegisterExtensionFunction(new FactExplicitDimensionValueXfi());
            processor.RegisterExtensionFunction(new FactDimensionSequal2Xfi());

            // labels
            processor.RegisterExtensionFunction(new ConceptLabelXfi(this));
            processor.RegisterExtensionFunction(new ConceptLabelQNameXfi(this));
        }
        
        /// <summary>
        /// Empties every collection, the label and dimension lookups, DtsDimension and DtsFormula,
        /// and the cached XPath expression and context factories, and then detaches the static
        /// instance.
        /// </summary>
        public void Clear()
        {
            LinkbaseDocuments?.Clear();
            RoleTypes?.Clear();
            ArcRoleTypes?.Clear();
            RoleRefs?.Clear();
            ArcRoleRefs?.Clear();
            baseSetsArcs?.Clear();
            networkRelationships?.Clear();
            networkGraphs?.Clear();
            dictDimDefaul?.Clear();
            dictConcept?.Clear();
            dictInher?.Clear();
            DictLabels?.Clear();
            // памяти очищаем, в отдельных библиотеках.
            usedDimensions?.Clear();
            dtsDimension?.Clear();
            dtsFormula?.Clear();

            namespaces?.Clear();
            schemaLocations?.Clear();
            linkbaseRefs?.Clear();
            // loadedLinkbasePaths is readonly and set where it is declared, so it is cleared
            // without a null check; includedSchemaFiles and readSchemaFiles are reset by
            // ReadRefsFromXsd instead.
            loadedLinkbasePaths.Clear();
            conceptByQname?.Clear();
            conceptById?.Clear();
            concepts?.Clear();

            Parameters?.Clear();
            
            // Schemas get a new dictionary rather than being cleared in place, so any caller still
            // holding the old dictionary keeps its contents.
            schemas = new Dictionary<string, schema>();

            // Она как бы кэширует.
            XPath2ExpressionFactory.Instance.Clear();
            // Both factories are singletons shared across DTS instances, so their caches are
            // emptied here together with this DTS.
            XPath2ExpressionContextFactory.Instance.Clear();

            BaseUri = string.Empty;
            
            // After this, Instance throws until CreateDts is called again.
            _dts = null;
        }
        
        /// <summary>
        /// Dispose only runs Clear; it closes no stream or file, because every reader used while
        /// loading is disposed where it is opened.
        /// </summary>
        public void Dispose()
        {
            Clear();
            
            _dts = null;
        }
        
        /// <summary>
        /// The one current DTS, set by CreateDts and set back to null by Clear and Dispose.
        /// </summary>
        private static DTS _dts = null;
        
        /// <summary>
        /// Counter and map for used dimensions; InitializeDTS resets both for each new discovery.
        /// </summary>
        public int usedDimensionIndex;
        public Dictionary<string, UsedDimension> usedDimensions;

        /// <summary>
        /// Parameters are kept for the lifetime of the instance and only emptied by Clear.
        /// </summary>
        public List<Parameter> Parameters { get; } = new List<Parameter>();
       
        /// <summary>
        /// A single static logger for the class; its name comes from the declaring type found by
        /// reflection.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // for loading
        private XmlNamespaceManager _namsepaceManager;

        /// <summary>
        /// Created on first use; it gathers the prefix bindings of all loaded linkbases, where the
        /// first URI seen for a prefix is kept.
        /// </summary>
        public XmlNamespaceManager NamsepaceManager
        {
            get
            {
                if (_namsepaceManager == null)
                {
                    NameTable nt = new NameTable();
                    _namsepaceManager = new XmlNamespaceManager(nt);
                }

                return _namsepaceManager;
            }
        }

        #region Fields
       
        /// <summary>
        /// Namespaces that imports name, kept once each in the order found.
        /// </summary>
        public List<string> namespaces = new List<string>();
        /// <summary>
        /// Absolute paths of every schema queued for recursive reading, kept once each.
        /// </summary>
        public List<string> schemaLocations = new List<string>();
        /// <summary>
        /// Absolute paths of the linkbases to load: those from linkbaseRefs and non-XSD hrefs found
        /// inside those linkbases.
        /// </summary>
        public List<string> linkbaseRefs = new List<string>();
        /// <summary>
        /// Qualified name to concept; Add is used when filling it, so a repeated qualified name
        /// throws.
        /// </summary>
        public Dictionary<XmlQualifiedName, Concept> conceptByQname = new Dictionary<XmlQualifiedName, Concept>();
        /// <summary>
        /// Id to concept; concepts without an Id are left out, and for a repeated Id the first
        /// concept keeps it.
        /// </summary>
        public Dictionary<string, Concept> conceptById = new Dictionary<string, Concept>();
        public List<Concept> concepts = new List<Concept>();
        /// <summary>
        /// Deserialized schemas keyed by target namespace, one per namespace; this map also stops
        /// the recursive reading from going round import cycles.
        /// </summary>
        public Dictionary<string, schema> schemas = new Dictionary<string, schema>();
        /// <summary>
        /// Paths passed to LoadAllLinkbases that produced a LinkbaseDocument; used by
        /// ContainsLinkbase.
        /// </summary>
        private readonly HashSet<string> loadedLinkbasePaths = new HashSet<string>();
        /// <summary>
        /// Absolute paths of schemas brought in by include; such a file may share a namespace that
        /// has already been read and still be read once.
        /// </summary>
        private readonly HashSet<string> includedSchemaFiles = new HashSet<string>();
        /// <summary>
        /// Absolute paths of schema files actually read, so an included file is not read a second
        /// time.
        /// </summary>
        private readonly HashSet<string> readSchemaFiles = new HashSet<string>();

        #endregion

        #region Properties

        public List<Concept> Concepts
        {
            get
            {
                return concepts;
            }
        }

        #endregion

        #region Create taxonomy
        /// <summary>
        /// Reads all schema references from the entry XSD first, because that fills linkbaseRefs,
        /// which LoadAllLinkbases then walks.
        /// </summary>
        public void LoadEP(string file)
        {
            ReadRefsFromXsd(file);
            LoadAllLinkbases();
        }

        /// <summary>
        /// Read schema from entry point
        /// </summary>
        /// <param name="file"></param>
        public void ReadRefsFromXsd(string file)
        {
            // очищаем;
            schemas.Clear();
            // Clearing here, before the recursion starts, makes every nested ReadRefsFromXsdInt
            // call share one fresh set of schemas, concepts and visited paths.
            namespaces.Clear();
            schemaLocations.Clear();
            linkbaseRefs.Clear();
            concepts.Clear();
            conceptById.Clear();
            conceptByQname.Clear();
            includedSchemaFiles.Clear();
            readSchemaFiles.Clear();

            ReadRefsFromXsdInt(file);
        }

        /// <summary>
        /// Reads one schema file, records its concepts, imports, includes and linkbase references,
        /// and then calls itself for each schema found. It returns true only when this file was
        /// actually read.
        /// </summary>
        public bool ReadRefsFromXsdInt(string file)
        {
            //Наличие дублирующихся пространств имён в DTS - это нормально, однако следует проверять, что такое пространство имён будет использоваться в DTS лишь единожды, согласно правилу
            void AddIfNew(List<string> stringList, string elt)
            {
                if (stringList.Contains(elt)) return;
                stringList.Add(elt);
            }
            
            Console.WriteLine("Read schema from file " + file);
            bool result = false;
            // The schema file is deserialized into the generated schema classes instead of being
            // validated against XSD.
            XmlSerializer serializer = new XmlSerializer(typeof(schema));
            List<string> linksSchema = new List<string>();
            string fullPathFile = file;
            // The address is mapped to a local path and made absolute, so currentFolder is the
            // base for every relative reference in this file.
            fullPathFile = this.AddressChanger.ChangeHttpAddressToLocal(fullPathFile);
            fullPathFile = Path.GetFullPath(fullPathFile);
            string currentFolder = Path.GetDirectoryName(fullPathFile);

            // Files are opened through ZipStreamExt, and each stream and reader is disposed before
            // the recursion below runs.
            using (ZipStreamExt reader = new ZipStreamExt())
            {
                using (Stream myStream = reader.Open(fullPathFile))
                using (StreamReader sr = new StreamReader(myStream))
                {
                    schema s = (schema)serializer.Deserialize(sr);
                    // Schemas are keyed by targetNamespace. A later file with a namespace already
                    // read returns false without reading its elements or following its links,
                    // except a file brought in by include, which is read once. This check is what
                    // ends the recursion on cyclic imports.
                    if (!schemas.Keys.Contains(s.targetNamespace) || (includedSchemaFiles.Contains(fullPathFile) && !readSchemaFiles.Contains(fullPathFile)))
                    {
                        result = true;
                        // Recorded as read before the recursion, so that a later include of the
                        // same file is turned away by the check above.
                        readSchemaFiles.Add(fullPathFile);
                        // An included file with an existing namespace is read, but the first
                        // schema stays registered under that namespace.
                        if (!schemas.ContainsKey(s.targetNamespace))
                        {
                            schemas.Add(s.targetNamespace, s);
                        }
                        if (s.Items != null)
                        {
                            foreach (var od in s.Items)
                            {
                                if (od is import imp)
                                {
                                    // For an import, the namespace is recorded and the
                                    // schemaLocation is queued as written, to be resolved against
                                    // this file's folder when the recursion runs.
                                    AddIfNew(namespaces, imp.@namespace);
                                    // Необходимо с добавлением запускать ReadRefsFromXsdInt  Однако ставится лишь тогда, когда определено, что это новое пространство.
                                    AddIfNew(linksSchema, imp.schemaLocation);
                                }
                                else if (od is include inc)
                                {
                                    // For an include, the location is queued, and its resolved
                                    // absolute path is marked as included so the namespace check
                                    // lets it through once.
                                    AddIfNew(linksSchema, inc.schemaLocation);
                                    includedSchemaFiles.Add(Path.GetFullPath(Path.Combine(currentFolder, AddressChanger.ChangeHttpAddressToLocal(inc.schemaLocation))));
                                }
                            }
                        }
                        if (s.annotation != null)
                        {
                            foreach (annotation ooa in s.annotation)
                            {
                                object[] oo1 = ooa.Items;
                                if (oo1 != null)
                                {
                                    foreach (var oo2 in oo1.Where(p => p is appinfo))
                                    {
                                        XmlNode[] oo3 = ((appinfo)oo2).Any;
                                        if (oo3 != null)
                                        {
                                            foreach (var ann in oo3)
                                            {
                                                if (ann.LocalName == "linkbaseRef")
                                                {
                                                    // Only appinfo linkbaseRef elements are followed,
                                                    // and their xlink href attribute is read directly; a
                                                    // linkbaseRef without that attribute throws a
                                                    // NullReferenceException here.
                                                    string link = ann.Attributes["href", "http://www.w3.org/1999/xlink"].Value;
                                                    if (!link.StartsWith("http://www.xbrl.org"))
                                                    {
                                                        // Here it may be https
                                                        string linkFile = AddressChanger.ChangeHttpAddressToLocal(link);
                                                        // ссылки заполняются.
                                                        linkFile = Path.GetFullPath(Path.Combine(currentFolder, linkFile));
                                                        if (!linkbaseRefs.Contains(linkFile))
                                                        {
                                                            linkbaseRefs.Add(linkFile);
                                                        }
                                                        // заполняются названия файлов и пространств имён, которые могут являться linkbase или xsd
                                                        List<string> xsdList = ReadRefsFromLinkbase(linkFile);
                                                        if (xsdList.Any())
                                                        {
                                                            // Schemas that the linkbase refers to are queued for
                                                            // reading like imports. The paths are already
                                                            // absolute, and Path.Combine returns an absolute
                                                            // second argument as it is, so currentFolder does
                                                            // not change them.
                                                            foreach (var xsd in xsdList.Where(p => p.EndsWith(".xsd") && !p.StartsWith("http://www.xbrl.org")).ToList())
                                                            {
                                                                string fileRefSuffix = AddressChanger.ChangeHttpAddressToLocal(xsd);
                                                                // Here it may be https
                                                                string fileRef = Path.GetFullPath(Path.Combine(currentFolder, fileRefSuffix));
                                                                if (!linksSchema.Contains(fileRef))
                                                                {
                                                                    linksSchema.Add(fileRef);
                                                                }
                                                            }
                                                            // В случае, когда ссылка на linkbase, то её следует добавить в reference
                                                            foreach (var notXSD in xsdList.Where(p => !p.EndsWith(".xsd", true, CultureInfo.InvariantCulture) && !p.StartsWith("http://www.xbrl.org")))
                                                            {
                                                                // Other hrefs from the linkbase, such as linked
                                                                // linkbases or the linkbase itself for "#id" hrefs,
                                                                // are added to the load list once.
                                                                string baseLinkFile = AddressChanger.ChangeHttpAddressToLocal(notXSD);
                                                                string baseLinkbaseRef = Path.GetFullPath(Path.Combine(currentFolder, baseLinkFile));
                                                                if (!linkbaseRefs.Contains(baseLinkbaseRef))
                                                                {
                                                                    linkbaseRefs.Add(baseLinkbaseRef);
                                                                }
                                                                
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Only named top-level elements become concepts; each one records the path
                        // of the schema that declares it.
                        if (s.element != null)
                        {
                            // list of elements
                            foreach (topLevelElement tle in s.element)
                            {
                                if (tle.name != null)
                                {
                                    Concept c = new Concept(s.targetNamespace, tle, fullPathFile);
                                    concepts.Add(c);
                                    // prepare dictionaries
                                    conceptByQname.Add(c.Qname, c);
                                    // conceptByQname.Add just above throws when a qualified name
                                    // repeats; the Id dictionary keeps the first concept for each
                                    // Id.
                                    if (!string.IsNullOrEmpty(c.Id) && !conceptById.Keys.Contains(c.Id))
                                    {
                                        conceptById.Add(c.Id, c);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Following the queued links only after the current file is done means a namespace
            // seen again returns false at once, so the recursion does not repeat.
            if (result)
            {
                foreach (string fileLink in linksSchema)
                {
                    if (!fileLink.StartsWith("http://www.xbrl.org"))
                    {
                        string fileSuffix = AddressChanger.ChangeHttpAddressToLocal(fileLink);
                        // Here it may be https
                        string sloc = Path.GetFullPath(Path.Combine(currentFolder, fileSuffix));
                        // The absolute path is recorded even when the recursive call then returns
                        // false for a namespace that was already read.
                        AddIfNew(schemaLocations, sloc);
                        // Вызов себя, но с использованием новой ссылки. А для вызова выполняются проверки. 
                        ReadRefsFromXsdInt(sloc);
                    }
                }
            }
            // The result is only for the caller: the recursion itself does not use the return
            // values of nested calls.
            return result;
        }

        /// <summary>
        /// Получение списка ссылок на схемы и linkbase по начальному файлу 
        /// на вход имя linkbase, но это может быть и лишь следующая НЕ корневая схема.
        /// Однако рекурсия идёт отдельно.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        // Этот алгоритм должен следить лишь за taxonomy и ссылками.entrypoint (linkbase || xsd)
        public List<string> ReadRefsFromLinkbase(string file)
        {
            // Returns, in first-seen order and without duplicates, the file part of each href on
            // roleRef, arcroleRef and loc elements, whether schemas or linkbases.
            List<string> result = new List<string>();

            // Reads the href of the current element when its local name matches, strips the
            // fragment after '#', and adds the result to the list once.
            void AddHref(XmlReader r, string elementName, List<string> list)
            {
                // LocalName ignores the prefix, so elements match whether or not they are
                // written with one.
                if (r.LocalName == elementName)
                {
                    // Attributes are matched by local name only, so an href attribute in any
                    // namespace is taken.
                    if (r.HasAttributes)
                    {
                        for (int i = 0; i < r.AttributeCount; i++)
                        {
                            r.MoveToAttribute(i);
                            if (r.LocalName == "href")
                            {
                                string hrefFirstPart = null;
                                string hrefSecondPart = r.Value;
                                // Only the part before the first '#' is kept; for example
                                // "s.xsd#item" gives "s.xsd".
                                if (hrefSecondPart.Contains("#"))
                                {
                                    hrefFirstPart = hrefSecondPart.Split('#')[0];
                                }
                                else
                                {
                                    hrefFirstPart = hrefSecondPart;
                                }
                                if (!(hrefFirstPart.StartsWith("http://")))
                                {
                                    // An href with only a fragment, such as "#lab1", points into
                                    // this same file, so the linkbase path itself is added.
                                    if (String.IsNullOrEmpty(hrefFirstPart))
                                    {
                                        hrefFirstPart = file;
                                    } 
                                    else
                                    {
                                        // Path.Combine does not collapse "..": with file
                                        // "/t/lab.xml" and href "../s.xsd" this gives
                                        // "/t/../s.xsd", which the caller then normalizes with
                                        // GetFullPath.
                                        hrefFirstPart = Path.Combine(Path.GetDirectoryName(file), hrefFirstPart);
                                    }

                                }
                                if (!(hrefFirstPart.Equals(string.Empty)) && !list.Contains(hrefFirstPart))
                                {
                                    list.Add(hrefFirstPart);
                                }
                                
                            }
                        }
                    }
                    // Moves the reader back from the last attribute to the element, so the Read
                    // loop below goes on from the element node.
                    r.MoveToElement();
                }
            }
            // The linkbase is read forward only with an XmlReader, so only element start nodes are
            // inspected and no document tree is built.
            using (ZipStreamExt reader = new ZipStreamExt())
            using (Stream myStream = reader.Open(file))
            using (StreamReader sr = new StreamReader(myStream))
            using (var readerLinkbase = XmlReader.Create(sr))
            {
                // An element can match only one of the three names, so calling AddHref three times
                // adds at most one set of hrefs for each element.
                while (readerLinkbase.Read())
                {
                    if (readerLinkbase.NodeType == XmlNodeType.Element)
                    {
                        AddHref(readerLinkbase, "roleRef", result);
                        AddHref(readerLinkbase, "arcroleRef", result);
                        AddHref(readerLinkbase, "loc", result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads each path in linkbaseRefs that is not yet loaded and merges the namespace prefixes
        /// of each loaded document into NamsepaceManager.
        /// </summary>
        public void LoadAllLinkbases()
        {
            foreach (string link in this.linkbaseRefs)
            {
                // The check goes by the path as listed, so a linkbase with the same file name
                // in another folder is still loaded.
                if (!this.ContainsLinkbase(link))
                {
                    log.Debug("Creating LinkbaseDocument(" + link + ") in schema.");
                    LinkbaseDocument doc = null;
                    try
                    {
                        Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Loading " + link));
                        // The LinkbaseDocument constructor parses the file; an XmlException marks
                        // the linkbases as invalid and returns, so the remaining paths in
                        // linkbaseRefs are not loaded.
                        doc = new LinkbaseDocument(this, "", link, "", resolver);
                    }
                    catch (XmlException ex)
                    {
                        log.Error("Validation error on create linkbase", ex);
                        this.ValidatedLinkbases = false;
                        return;
                    }

                    // A document whose root is not linkbase is logged and marks the instance
                    // invalid, but it is still added below.
                    if (!doc.ThisXDocument.Root.Name.LocalName.Equals("linkbase"))
                    {
                        log.Error("Validation error on DTS", new DTSDiscoveryException(doc.ThisXDocument.BaseUri + " is not a Taxonomy, Linkbase or XBRL Instance."));
                        this.ValidatedInstance = false;
                    }


                    this.LinkbaseDocuments.Add(doc);
                    // The path is recorded only after the document is added, which lets
                    // ContainsLinkbase skip it if the same path comes up again.
                    loadedLinkbasePaths.Add(link);

                    foreach (Object oNs in doc.NamespaceManager)
                    {
                        // The empty default prefix and the reserved xmlns prefix are skipped, so
                        // only named prefixes are merged.
                        if (!oNs.Equals(string.Empty) && !oNs.Equals("xmlns"))// empty name
                        {
                            string sPrefix = oNs.ToString();
                            string sUri = doc.NamespaceManager.LookupNamespace(sPrefix);
                            string sPrefix2 = this.NamsepaceManager.LookupNamespace(sPrefix);
                            // A new prefix is added with its URI; a prefix already bound to
                            // another URI keeps the first binding, and a warning is logged.
                            if (String.IsNullOrEmpty(sPrefix2))
                            {
                                this.NamsepaceManager.AddNamespace(sPrefix, sUri);
                            }
                            else if (!sUri.Equals(sPrefix2))
                            {
                                log.Warn($"DTS contains different namspaces for the same prefix {sPrefix}: {sUri} in file {doc.FileName}, while {sPrefix2} was found earlier.");
                            }
                        }
                    }

                }
            }
        }
        #endregion

        #region Methods for manipulations taxonomy

// Вспомогательная структура для проверки атрибутов.
        struct an
        {
            //анализируемый файл.
            public string file;
        }
        
        #endregion
    }
}
