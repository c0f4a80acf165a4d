/*
 * Wraps a TaxonomyXBRL and forwards almost every ITaxonomyXBRL member straight to it, so callers
 * can work against the interface instead of the concrete taxonomy. Only two members add behaviour
 * of their own. GetEmptyInstanceDocument builds a Saxon document holding a lone xbrl root element
 * and caches it. GetLabelByHref falls back to concept labels when the element-label lookup throws
 * or returns nothing. The only state kept here is the wrapped taxonomy, which is fixed in the
 * constructor, and the cached empty document.
 */
namespace XbrlConverter.Model {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Saxon.Api;
	using XbrlTaxonomyNet;
	using XbrlTaxonomyNet.Dimension;
	using XbrlTaxonomyNet.Utilities;
	using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
	using XPath2ExpressionNet;

	using XMLNS = System.Xml;
	using System.Xml;

	public class TaxonomyXBRLAdapter : ITaxonomyXBRL {

		/// <summary>
		/// The constructor rejects null so that every forwarding member can dereference _taxonomy
		/// without its own check.
		/// </summary>
		public TaxonomyXBRLAdapter(TaxonomyXBRL taxonomy) {
			if (taxonomy == null) {
				throw new ArgumentNullException();
			}
			_taxonomy = taxonomy;
		}

		public TaxonomyDimensions Dimensions
			=> _taxonomy.Dimensions;

		public XdmItem GetEmptyInstanceDocument(Processor processor = null) {
			// When no processor is passed, the shared XPath2Processor instance is used.
			Processor proc = processor == null ? XPath2Processor.Instance.Processor : processor;
			// The document is built only on the first call, so the processor argument only matters
			// then; every later call returns the same cached item.
			if (emptyInstanceDocument == null) {
				// Using the taxonomy's NameTable means element names are atomized in the same
				// table that backs the taxonomy's namespace manager.
				XmlDocument emptyInstanceXmlDocument = new XmlDocument(_taxonomy.NamespaceManager.NameTable);

				// The qualified name has no prefix, so the root element becomes the
				// default-namespace xbrl element of the XBRL 2003 instance namespace.
				emptyInstanceXmlDocument.AppendChild(emptyInstanceXmlDocument.CreateElement("xbrl", "http://www.xbrl.org/2003/instance"));

				// Building through the processor's DocumentBuilder turns the DOM into an XdmNode,
				// which XPath evaluation over Saxon can use as a context item.
				emptyInstanceDocument = proc.NewDocumentBuilder().Build(emptyInstanceXmlDocument);
			}

			return emptyInstanceDocument;
		}

		public IList<Link> Links
			=> _taxonomy.Links;

		public IDictionary<string, IList<Link>> LinksByRole
			=> _taxonomy.LinksByRole;

		public XMLNS.XmlNamespaceManager NamespaceManager
			=> _taxonomy.NamespaceManager;

		public IList<Parameter> Parameters
			=> _taxonomy.Parameters;

		/// <summary>
		/// The setter writes through to the wrapped taxonomy, so a change made here is seen by
		/// anything else holding that same taxonomy.
		/// </summary>
		public IAddressChanger AddressChanger {
			get { return _taxonomy.AddressChanger; }
			set { _taxonomy.AddressChanger = value; }
		}

		public IList<Tuple<T, Tuple<IElement, Link>>> FindElementsOfType<T>(IList<Link> list) {
			return _taxonomy.FindElementsOfType<T>(list);
		}

		public IList<Arc> GetArcByStartLabel(Link genlink, string label) {
			return _taxonomy.GetArcByStartLabel(genlink, label);
		}

		public IList<Arc> GetArcByToLabel(Link genlink, string label) {
			return _taxonomy.GetArcByToLabel(genlink, label);
		}

		public IConcept GetConceptByQname(XMLNS.XmlQualifiedName qname) {
			return _taxonomy.GetConceptByQname(qname);
		}

		/// <summary>
		/// Concept labels default to Russian and the XBRL 2003 standard label role, while the
		/// element and generic label lookups below default to the 2008 label role.
		/// </summary>
		public IList<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label") {
			return _taxonomy.GetConceptLabelByHref(href, lang, role);
		}

		public IList<string> GetConceptLabelByHrefForRole(string href, IParentChild parent, string lang = "ru")
			=> _taxonomy.GetConceptLabelByHrefForRole(href, parent, lang);

		public IList<string> GetConceptLabelByHrefForRole(string href, string targetRole, string lang = "ru")
			=> _taxonomy.GetConceptLabelByHrefForRole(href, targetRole, lang);

		public IList<IHrefElement> GetElementByHref(string href) {
			return _taxonomy.GetElementByHref(href);
		}

		public IList<IElement> GetElementByLabel(Link link, string label) {
			return _taxonomy.GetElementByLabel(link, label);
		}

		public IList<ILabeledElement> GetElementByLabelInsideLink(Link genlink, string label) {
			return _taxonomy.GetElementByLabelInsideLink(genlink, label);
		}

		public IList<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label") {
			return _taxonomy.GetElementLabelByHref(href, lang, role);
		}

		/// <summary>
		/// Any exception from the wrapped lookup is swallowed. A null or empty result then falls
		/// back to GetConceptLabelByHref with the same href, lang and role, so the 2008 role
		/// default is passed on and linkrole and arcrole are dropped.
		/// </summary>
		public IList<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label", string linkrole = "http://www.xbrl.org/2008/role/link", string arcrole = "http://xbrl.org/arcrole/2008/element-label") {
			IList<string> list = null;
			try {
				list = _taxonomy.GetLabelByHref(href, lang, role, linkrole, arcrole);
			} catch {
			}

			if (list == null || !list.Any()) {
				return GetConceptLabelByHref(href, lang, role);
			}
			
			return list;
		}

		public IList<Locator> GetLocatorByHref(Link link, string href) {
			return _taxonomy.GetLocatorByHref(link, href);
		}

		public Parameter GetParameterByQname(XmlQualifiedName qname) {
			return _taxonomy.GetParameterByQname(qname);
		}

		public IList<Link> GetTaxonomyLinkByRole(string roleUri) {
			return _taxonomy.GetTaxonomyLinkByRole(roleUri);
		}

		public ISet<string> LinkbaseRefs => _taxonomy.LinkbaseRefs;

		public void LoadEP(string pathToTaxonomy, string entryPointUri) {
			_taxonomy.LoadEP(pathToTaxonomy, entryPointUri);
		}

		public void LoadEP(string pathToTaxonomy, string entryPointUri, ITaxonomyFileProviderFactory fileProviderFactory) {
			_taxonomy.LoadEP(pathToTaxonomy, entryPointUri, fileProviderFactory);
		}

		/// <summary>
		/// This and the two filter properties below write through to the wrapped taxonomy, so they
		/// need to be set before LoadEP if they are to affect loading.
		/// </summary>
		public FilterDelegate LinkbaseFilter {
			get {
				return _taxonomy.LinkbaseFilter;
			}
			set {
				_taxonomy.LinkbaseFilter = value;
			}
		}

		public FilterDelegate NamespacePrefixFilter {
			get {
				return _taxonomy.NamespacePrefixFilter;
			}
			set {
				_taxonomy.NamespacePrefixFilter = value;
			}
		}

		public FilterDelegate NamespaceFilter {
			get {
				return _taxonomy.NamespaceFilter;
			}
			set {
				_taxonomy.NamespaceFilter = value;
			}
		}

		public IList<Concept> Concepts => _taxonomy.Concepts;

		public IDictionary<string, SchemaRoleType> SchemaRoleTypes => _taxonomy.SchemaRoleTypes;

		/// <summary>
		/// This field is never null after construction and is never reassigned.
		/// </summary>
		private TaxonomyXBRL _taxonomy;
		/// <summary>
		/// This stays null until the first GetEmptyInstanceDocument call and is then reused for the
		/// life of the adapter.
		/// </summary>
		private XdmItem emptyInstanceDocument;
	}

}
