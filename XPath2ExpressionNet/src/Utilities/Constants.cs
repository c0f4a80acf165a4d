/*
 * Groups the XML namespace URIs, XBRL role and arcrole URIs, namespace prefixes and format strings
 * used across the library as string constants. Nothing here holds state or runs code; callers read
 * the members directly by name. Several URIs appear under two names, for example XBRLI and
 * XBRLInstanceUrl, so either name compares equal to the same namespace text.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Utilities
{
    /// <summary>
    /// Public const values are copied into each assembly that references them when that assembly is
    /// compiled, so changing a value here takes effect elsewhere only after those assemblies are
    /// rebuilt.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Same text as XBRLInstanceUrl below; LINK, XLINK, XS, XSI, XBRLDI and XBRLDT likewise
        /// each match a later Url or Uri constant.
        /// </summary>
        public const string XBRLI = "http://www.xbrl.org/2003/instance";
        public const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
        public const string LINK = "http://www.xbrl.org/2003/linkbase";
        public const string XLINK = "http://www.w3.org/1999/xlink";
        /// <summary>
        /// This xbrl.org namespace is distinct from the W3C XLINK namespace above, so names in one
        /// are not matched by the other.
        /// </summary>
        public const string XL = "http://www.xbrl.org/2003/XLink";
        public const string XS = "http://www.w3.org/2001/XMLSchema";
        public const string XBRLDI = "http://xbrl.org/2006/xbrldi";
        public const string XBRLDT = "http://xbrl.org/2005/xbrldt";
        public const string FORMULA = "http://xbrl.org/2008/formula";
        /* Dimensional linkbase relationship types */
        public const string XBRLArcroleDomainMember = "http://xbrl.org/int/dim/arcrole/domain-member";
        public const string XBRLArcroleHypercubeDimension = "http://xbrl.org/int/dim/arcrole/hypercube-dimension";
        public const string XBRLArcroleDimensionDomain = "http://xbrl.org/int/dim/arcrole/dimension-domain";
        public const string XBRLArcroleDimensionDefault = "http://xbrl.org/int/dim/arcrole/dimension-default";
        /// <summary>
        /// The local names are all and notAll, without the hypercube wording used in the constant
        /// names.
        /// </summary>
        public const string XBRLArcroleHypercubeAll = "http://xbrl.org/int/dim/arcrole/all";
        public const string XBRLArcroleHypercubeNotAll = "http://xbrl.org/int/dim/arcrole/notAll";
        /* Common arcrole types */
        public const string XBRLRoleLabel = "http://www.xbrl.org/2003/role/label";
        /// <summary>
        /// Despite the arcrole heading, this and XBRLRoleLabel are role URIs that start with the
        /// role base held in TargetLinkbaseUri.
        /// </summary>
        public const string XBRLRoleLabelDocumentation = "http://www.xbrl.org/2003/role/documentation";
        /// <summary>
        /// Its value lies in the W3C XLink namespace, not under xbrl.org like its neighbours.
        /// </summary>
        public const string XBRLInstanceLinkbaseArcrole = "http://www.w3.org/1999/xlink/properties/linkbase";
        public const string XBRLSummationItemArcrole = "http://www.xbrl.org/2003/arcrole/summation-item";
        public const string DEFINITIONEssenceAliasArcrole = "http://www.xbrl.org/2003/arcrole/essence-alias";
        public const string DEFINITIONGeneralSpecialArcrole = "http://www.xbrl.org/2003/arcrole/general-special";
        public const string DEFINITIONSimilarTuplesArcrole = "http://www.xbrl.org/2003/arcrole/similar-tuples";
        public const string DEFINITIONRequiresElementArcrole = "http://www.xbrl.org/2003/arcrole/requires-element";
        public const string PRESENTATIONParentChildArcrole = "http://www.xbrl.org/2003/arcrole/parent-child";
        public const string PRESENTATIONChildParentArcrole = "http://www.xbrl.org/2003/arcrole/child-parent";
        public const string DIMENSIONALAggregatorContributorArcrole = "http://xbrl.org/int/dim/arcrole/aggregator-contributor";
        public const string ElementLabelArcrole = "http://xbrl.org/arcrole/2008/element-label";
        public const string AssertionSatisfiedSeverityArcrole = "http://xbrl.org/arcrole/2016/assertion-satisfied-severity";
        public const string AssertionUnsatisfiedSeverityArcrole = "http://xbrl.org/arcrole/2016/assertion-unsatisfied-severity";
        public const string VariableSetArcrole = "http://xbrl.org/arcrole/2008/variable-set";
        public const string VariableSetPreconditionArcrole = "http://xbrl.org/arcrole/2008/variable-set-precondition";
        public const string AssertionSatisfiedMessageArcrole = "http://xbrl.org/arcrole/2010/assertion-satisfied-message";
        public const string AssertionUnsatisfiedMessageArcrole = "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message";
        public const string VariableFilterArcrole = "http://xbrl.org/arcrole/2008/variable-filter";
        public const string VariableSetFilterArcrole = "http://xbrl.org/arcrole/2008/variable-set-filter";
        public const string ConceptLabelArcrole = "http://www.xbrl.org/2003/arcrole/concept-label";
        public const string BooleanFilterArcrole = "http://xbrl.org/arcrole/2008/boolean-filter";
        public const string FactFootnoteArcrole = "http://www.xbrl.org/2003/arcrole/fact-footnote";
        public const string ConceptReferenceArcrole = "http://www.xbrl.org/2003/arcrole/concept-reference";
        public const string ConsistencyAssertionParameterArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-parameter";
        public const string ConsistencyAssertionFormulaArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-formula";
        /* Common Namespace URIs */
        public const string XMLSchemaUrl = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Private, so only this class can read it; the other prefix constants below are public.
        /// </summary>
        private const string XmlSchemaPrefix = "xsd";
        public const string XBRLLinkbaseUrl = "http://www.xbrl.org/2003/linkbase";
        public const string XBRLLinkbasePrefix = "link";
        public const string XBRLInstanceUrl = "http://www.xbrl.org/2003/instance";
        public const string XBRLIPrefix = "xbrli";
        public const string XLINKPrefix = "xlink";
        public const string XLINKUri = "http://www.w3.org/1999/xlink";
        public const string XBRLDTPrefix = "xbrldt";
        public const string XBRLDTUri = "http://xbrl.org/2005/xbrldt";
        public const string XBRLDIPrefix = "xbrldi";
        public const string XBRLDIUri = "http://xbrl.org/2006/xbrldi";
        /* Miscelaneous constants */
        public const string TARGETNamespace = "targetNamespace";
        /// <summary>
        /// Internal, so visible only inside this assembly; it is the common prefix of XBRLRoleLabel
        /// and XBRLRoleLabelDocumentation.
        /// </summary>
        internal const string TargetLinkbaseUri = "http://www.xbrl.org/2003/role";
        public const string XSIUri = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Attribute name for namespace declarations, as in xmlns:xbrli.
        /// </summary>
        public const string XMLNS = "xmlns";
        /// <summary>
        /// Format string for string.Format: with "fact" and 3 it yields fact_3.
        /// </summary>
        public const string IDFormat = "{0}_{1}";
        /// <summary>
        /// Builds a prefixed qualified name: string.Format(NAMEFormat, XBRLIPrefix, "context")
        /// gives xbrli:context.
        /// </summary>
        public const string NAMEFormat = "{0}:{1}";
        public const string ID = "id";
    }
}
