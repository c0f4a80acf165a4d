/*
 * Data holder that pairs an axis with an element, each given by namespace and name; the axis
 * counts as typed exactly when TypedDomainRef is not null.
 */
using TaxonomyReader;

namespace XBRLConverter.Model
{
    public class AxisWithMember
    {
        public string AxisNamespace { get; set; }
        public string AxisName { get; set; }

        public string ElementNamespace { get; set; }

        public string ElementName { get; set; }

        public string TypedDomainRefNamespace { get; set; }
        public string TypedDomainRef { get; set; }

        public bool IsTyped
        {
            get { return TypedDomainRef != null; }
        }
    }
}
