using System.Collections.Generic;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// What a report data source has read (its instance, contexts, units, facts and footnotes, each
    /// remembered with its file and line); the sources fill it from their own file formats.
    /// </summary>
    public abstract class XbrlDataLoaderSourceBase : IXbrlDataLoaderSource
    {
        protected readonly IXbrlDataLoaderInformationProvider ip;
        protected XbrlInstance instance;
        protected List<Load.Instance.Context> contexts = new List<Load.Instance.Context>();
        protected List<Load.Instance.Unit> units = new List<Load.Instance.Unit>();
        protected List<Fact> facts = new List<Fact>();
        protected List<FootnoteLinkType> footnotes = new List<FootnoteLinkType>();
        protected Dictionary<IXbrlSourceObject, IXbrlDataLoaderSourceFileRelation> relations = new Dictionary<IXbrlSourceObject, IXbrlDataLoaderSourceFileRelation>();

        protected XbrlDataLoaderSourceBase(IXbrlDataLoaderInformationProvider ip)
        {
            this.ip = ip;
        }

        public string SourceXbrlFileName { get; protected set; }

        public XbrlInstance GetInstance() => instance;

        public IList<Load.Instance.Context> GetContexts() => contexts;

        public IList<Load.Instance.Unit> GetUnits() => units;

        public IList<Fact> GetFacts() => facts;

        public IList<FootnoteLinkType> GetFootnotes() => footnotes;

        public IXbrlDataLoaderSourceFileRelation GetSourceFileRelation(IXbrlSourceObject source)
        {
            return source != null && relations.TryGetValue(source, out var relation) ? relation : null;
        }

        public void Clear()
        {
            instance = null;
            contexts.Clear();
            units.Clear();
            facts.Clear();
            footnotes.Clear();
            relations.Clear();
        }
    }
}
