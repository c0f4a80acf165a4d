/*
 * Exposes a taxonomy's concepts and linkbase list and looks up labels by href; both label lookups
 * default to language "ru" but use different default role URIs.
 */
using XBRLConverter.Assertion.Linkbase;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Taxonomy {
    public interface ITaxonomyInfo {
        List<Concept> Concepts { get; }
        List<string> Linkbases { get; }

        List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label");
        List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label");
    }
}
