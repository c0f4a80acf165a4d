/*
 * Contract for a loaded taxonomy set, holding linkbase documents, network graphs, a relationship
 * multimap, dimension and formula parts, a Saxon processor, a URL resolver and an address changer.
 * Concepts can be found by id or by namespace plus name. The instance document is read-only here,
 * all other listed properties can be replaced, and the object is disposable.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Xml;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Taxonomy
{
    public interface IDts : IDisposable
    {
        IAddressChanger AddressChanger { get; set; }
        string BaseUri { get; set; }
        DTSDimension DtsDimension { get; set; }
        DTSFormula DtsFormula { get; set; }
        Processor DtsProcessor { get; set; }
        List<LinkbaseDocument> LinkbaseDocuments { get; set; }
        List<NetworkGraph> NetworkGraphs { get; set; }
        MultiMap<Arc> NetworkRelationships { get; set; }
        XmlUrlResolver Resolver { get; set; }
        InstanceDocument InstanceXbrlDoc { get; }
        Concept GetConceptByID(string id);
        Concept GetConceptByName(string ns, string name);
    }
}
