/*
 * Declares a loaded DTS: its linkbase documents, network graphs and arc relationships, its
 * dimension and formula parts, its instance document, base URI, URL resolver, address changer and
 * Saxon processor. It also looks up concepts by id or by namespace and name.
 */
using Saxon.Api;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;

namespace XBRLConverter.Assertion.Taxonomy {
    public interface IDts : IDisposable {
        IAddressChanger AddressChanger { get; set; }
        string BaseUri { get; set; }
        DTSDimension DtsDimension { get; set; }
        DTSFormula DtsFormula { get; set; }
        Processor DtsProcessor { get; set; }
        InstanceDocument InstanceXbrlDoc { get; }
        List<LinkbaseDocument> LinkbaseDocuments { get; set; }
        List<NetworkGraph> NetworkGraphs { get; set; }
        MultiMap<Arc> NetworkRelationships { get; set; }
        XmlUrlResolver Resolver { get; set; }

        Concept GetConceptByID(string id);
        Concept GetConceptByName(string ns, string name);
    }
}
