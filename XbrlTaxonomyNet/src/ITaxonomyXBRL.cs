/*
 * Declares a loaded taxonomy. LoadEP reads an entry point, and most other members look up links by
 * role, concepts by qualified name, and arcs, locators, parameters and labels.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// A predicate over one string; it is the type of the three filter properties below.
    /// </summary>
    public delegate bool FilterDelegate(string p);

    /// <summary>
    /// A loaded taxonomy with its links, concepts and label lookup.
    /// </summary>
    public interface ITaxonomyXBRL
    {
        XdmItem GetEmptyInstanceDocument(Processor processor = null);

        IList<Link> Links { get; }

        IDictionary<string, IList<Link>> LinksByRole { get; }

        IDictionary<string, SchemaRoleType> SchemaRoleTypes { get; }

        IAddressChanger AddressChanger { get; set; }

        XmlNamespaceManager NamespaceManager { get; }

        IList<Parameter> Parameters { get; }

        void LoadEP(string pathToTaxonomy, string entryPointUri);

        void LoadEP(string pathToTaxonomy, string entryPointUri, ITaxonomyFileProviderFactory fileProviderFactory);

        IList<Concept> Concepts { get; }

        ISet<string> LinkbaseRefs { get; }

        FilterDelegate LinkbaseFilter { get; set; }

        FilterDelegate NamespacePrefixFilter { get; set; }

        FilterDelegate NamespaceFilter { get; set; }

        /// <summary>
        /// Each result pairs a match of type T with the element and the link it was found in.
        /// </summary>
        IList<Tuple<T, Tuple<IElement, Link>>> FindElementsOfType<T>(IList<Link> list);

        IList<Arc> GetArcByStartLabel(Link genlink, string label);

        IList<Arc> GetArcByToLabel(Link genlink, string label);

        /// <summary>
        /// Aspect label code reads href from the result with no null check, so a dimension or
        /// member qname unknown here fails there.
        /// </summary>
        IConcept GetConceptByQname(XmlQualifiedName qname);

        /// <summary>
        /// The label language defaults to "ru"; pass another language when needed.
        /// </summary>
        IList<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label");

        /// <summary>
        /// AspectDimension calls this overload when a target role is set, and the IParentChild
        /// overload below when it is not.
        /// </summary>
        IList<string> GetConceptLabelByHrefForRole(string href, string targetRole, string lang = "ru");

        IList<string> GetConceptLabelByHrefForRole(string href, IParentChild parent, string lang = "ru");

        IList<IHrefElement> GetElementByHref(string href);

        IList<IElement> GetElementByLabel(Link link, string label);

        IList<ILabeledElement> GetElementByLabelInsideLink(Link genlink, string label);

        /// <summary>
        /// Unlike GetConceptLabelByHref, this method and GetLabelByHref default to the 2008 generic
        /// label role rather than the 2003 concept label role.
        /// </summary>
        IList<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label");

        IList<string> GetLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label",
            string linkrole = "http://www.xbrl.org/2008/role/link", string arcrole = "http://xbrl.org/arcrole/2008/element-label");

        IList<Locator> GetLocatorByHref(Link link, string href);

        Parameter GetParameterByQname(XmlQualifiedName qname);

        IList<Link> GetTaxonomyLinkByRole(string roleUri);

        TaxonomyDimensions Dimensions { get; }
    }
}
