/*
 * Source of an XBRL instance for loading. It exposes the instance and its contexts, units, facts
 * and footnotes as lists, maps any source object back to a file location, and can be cleared.
 */
using System.Collections.Generic;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    public interface IXbrlDataLoaderSource
    {
        string SourceXbrlFileName { get; }

        XbrlInstance GetInstance();

        IList<Load.Instance.Context> GetContexts();

        IList<Load.Instance.Unit> GetUnits();

        IList<Fact> GetFacts();

        IList<FootnoteLinkType> GetFootnotes();

        IXbrlDataLoaderSourceFileRelation GetSourceFileRelation(IXbrlSourceObject source);

        void Clear();

    }
}
