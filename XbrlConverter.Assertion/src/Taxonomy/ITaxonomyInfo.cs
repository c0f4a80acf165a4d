/*
 * Taxonomy data made of concepts, parameter values and linkbase entries, with label lookup by
 * href, which defaults to language "ru".
 */
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Taxonomy
{
    public interface ITaxonomyInfo
    {
        List<Concept> Concepts { get; }
        List<ParameterValue> ParameterValues { get; }
        List<string> Linkbases { get; }

        /// <summary>
        /// Element and concept label lookups default to different role URIs, so pass role when the
        /// other is needed.
        /// </summary>
        List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label");

        List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label");
    }
}
