/*
 * Read model of a loaded XBRL instance, giving its contexts, units, facts, footnote links, root
 * element and path, with lookup of a context or unit by id. It also keeps Saxon nodes for the
 * document and for contexts keyed by string, and it is disposable.
 */
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Instance
{
    public interface IInstance : IDisposable
    {
        string GetBase();
        Context GetContext(string contextId);
        Unit GetUnit(string unitId);

        List<Context> Contexts { get; }
        Dictionary<string, XdmNode> ContextsXdmNode { get; }
        List<Fact> Facts { get; }
        List<ExtendedLink> FootnoteLinks { get; }
        List<Unit> Units { get; }
        XElement XbrlRootElement { get; }
        string Path {  get; }

        XdmNode ThisXdmNode { get; set; }
        void ReadContextsXdmNode();
    }

}
