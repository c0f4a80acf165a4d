/*
 * Translates the two forms an XBRL dimension filter's member-model axis can take, its literal
 * attribute text or the generated XML enum value, into the library's own MemberModelAxis enum.
 * Both converters accept the same four axes and fail the same way on anything else.
 */
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using membermodelAxis = XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.membermodelAxis;

namespace XbrlAssertionNet.Filters
{
    public static class MemberModelAxisExtensions
    {
        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, null included, falls to default
        /// and throws an ArgumentException with no message.
        /// </summary>
        public static MemberModelAxis FromString(string val)
        {
            switch (val)
            {
                case "child-or-self":
                    return MemberModelAxis.childorself;
                case "child":
                    return MemberModelAxis.child;
                case "descendant-or-self":
                    return MemberModelAxis.descendantorself;
                case "descendant":
                    return MemberModelAxis.descendant;
                default:
                    throw new System.ArgumentException();
            }
        }
        public static MemberModelAxis FromXml(this membermodelAxis val)
        {
            switch (val)
            {
                case membermodelAxis.childorself:
                    return MemberModelAxis.childorself;
                case membermodelAxis.child:
                    return MemberModelAxis.child;
                case membermodelAxis.descendantorself:
                    return MemberModelAxis.descendantorself;
                case membermodelAxis.descendant:
                    return MemberModelAxis.descendant;
                default:
                    throw new System.ArgumentException();
            }
        }
    }
}
