/*
 * Holds namespace URIs, prefixes, arcrole and role URIs, attribute names and format strings as
 * constants shared across the assertion code.
 */
namespace XbrlConverter.Assertion.Utilities
{
    /// <summary>
    /// Being const, these values are copied into any assembly that uses them at its build time, so
    /// changing one means rebuilding those assemblies.
    /// </summary>
    public static class Constants
    {
        // Namespaces
        public const string XBRLI = "http://www.xbrl.org/2003/instance";
        /// <summary>
        /// Same value as XSIUri below, so both names mean one namespace.
        /// </summary>
        public const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Same value as XBRLLinkbaseUrl, which is paired with the prefix "link".
        /// </summary>
        public const string LINK = "http://www.xbrl.org/2003/linkbase";
        /// <summary>
        /// Same value as XLINKUri.
        /// </summary>
        public const string XLINK = "http://www.w3.org/1999/xlink";
        public const string XL = "http://www.xbrl.org/2003/XLink";

        /// <summary>
        /// Same value as XMLSchemaUrl.
        /// </summary>
        public const string XS = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Same values as XBRLDIUri and XBRLDTUri below.
        /// </summary>
        public const string XBRLDI = "http://xbrl.org/2006/xbrldi";
        public const string XBRLDT = "http://xbrl.org/2005/xbrldt";
        public const string FORMULA = "http://xbrl.org/2008/formula";

        // Arcroles
        public const string XBRLArcroleDomainMember = "http://xbrl.org/int/dim/arcrole/domain-member";
        /// <summary>
        /// Dimensional arcroles, matching the ArcRole members listed under dimensions.
        /// </summary>
        public const string XBRLArcroleHypercubeDimension = "http://xbrl.org/int/dim/arcrole/hypercube-dimension";
        public const string XBRLArcroleDimensionDomain = "http://xbrl.org/int/dim/arcrole/dimension-domain";
        public const string XBRLArcroleDimensionDefault = "http://xbrl.org/int/dim/arcrole/dimension-default";
        public const string XBRLArcroleHypercubeAll = "http://xbrl.org/int/dim/arcrole/all";
        public const string XBRLArcroleHypercubeNotAll = "http://xbrl.org/int/dim/arcrole/notAll";

        // Roles
        public const string XBRLRoleLabel = "http://www.xbrl.org/2003/role/label";
        /// <summary>
        /// Documentation label role, used next to the standard label role above.
        /// </summary>
        public const string XBRLRoleLabelDocumentation = "http://www.xbrl.org/2003/role/documentation";

        /// <summary>
        /// XLink property arcrole for linkbase references from an instance.
        /// </summary>
        public const string XBRLInstanceLinkbaseArcrole = "http://www.w3.org/1999/xlink/properties/linkbase";

        /// <summary>
        /// Calculation arcrole matching arcRoleSummationItem.
        /// </summary>
        public const string XBRLSummationItemArcrole = "http://www.xbrl.org/2003/arcrole/summation-item";

        /// <summary>
        /// Definition arcroles, matching the ArcRole members of similar names.
        /// </summary>
        public const string DEFINITIONEssenceAliasArcrole = "http://www.xbrl.org/2003/arcrole/essence-alias";
        public const string DEFINITIONGeneralSpecialArcrole = "http://www.xbrl.org/2003/arcrole/general-special";
        public const string DEFINITIONSimilarTuplesArcrole = "http://www.xbrl.org/2003/arcrole/similar-tuples";
        public const string DEFINITIONRequiresElementArcrole = "http://www.xbrl.org/2003/arcrole/requires-element";

        /// <summary>
        /// Presentation arcroles in both directions.
        /// </summary>
        public const string PRESENTATIONParentChildArcrole = "http://www.xbrl.org/2003/arcrole/parent-child";
        public const string PRESENTATIONChildParentArcrole = "http://www.xbrl.org/2003/arcrole/child-parent";

        /// <summary>
        /// Dimensional arcrole matching arcRoleAggregatorContributor.
        /// </summary>
        public const string DIMENSIONALAggregatorContributorArcrole = "http://xbrl.org/int/dim/arcrole/aggregator-contributor";

        /// <summary>
        /// These formula, label and link arcroles sit alongside ArcRole members of matching names,
        /// but this class does not tie a string to its enum value, so the two lists must be kept in
        /// step by hand.
        /// </summary>
        public const string ElementLabelArcrole = "http://xbrl.org/arcrole/2008/element-label";
        /// <summary>
        /// Severity arcroles for satisfied and unsatisfied assertions.
        /// </summary>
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
        /// <summary>
        /// Consistency assertion arcroles matching the last two ArcRole members.
        /// </summary>
        public const string ConsistencyAssertionParameterArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-parameter";
        public const string ConsistencyAssertionFormulaArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-formula";

        /// <summary>
        /// Same value as XS.
        /// </summary>
        public const string XMLSchemaUrl = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Private, so only members of this class can read it.
        /// </summary>
        private const string XmlSchemaPrefix = "xsd";

        // Linkbases
        public const string XBRLLinkbaseUrl = "http://www.xbrl.org/2003/linkbase";
        /// <summary>
        /// Prefix paired with XBRLLinkbaseUrl.
        /// </summary>
        public const string XBRLLinkbasePrefix = "link";

        // Instance
        public const string XBRLInstanceUrl = "http://www.xbrl.org/2003/instance";
        /// <summary>
        /// Prefix paired with XBRLInstanceUrl, whose value equals XBRLI.
        /// </summary>
        public const string XBRLIPrefix = "xbrli";

        /// <summary>
        /// Prefix and namespace for XLink; the URI equals XLINK.
        /// </summary>
        public const string XLINKPrefix = "xlink";
        public const string XLINKUri = "http://www.w3.org/1999/xlink";

        // Dimensions
        public const string XBRLDTPrefix = "xbrldt";
        /// <summary>
        /// Dimension prefixes with their URIs, which equal XBRLDT and XBRLDI.
        /// </summary>
        public const string XBRLDTUri = "http://xbrl.org/2005/xbrldt";
        public const string XBRLDIPrefix = "xbrldi";
        public const string XBRLDIUri = "http://xbrl.org/2006/xbrldi";

        /// <summary>
        /// An attribute name, not a URI.
        /// </summary>
        public const string TARGETNamespace = "targetNamespace";

        // Roles
        internal const string TargetLinkbaseUri = "http://www.xbrl.org/2003/role";

        /// <summary>
        /// Same value as XSI.
        /// </summary>
        public const string XSIUri = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// The name reserved for namespace declaration attributes.
        /// </summary>
        public const string XMLNS = "xmlns";
        /// <summary>
        /// Composite format string: string.Format(IDFormat, "a", "b") gives "a_b".
        /// </summary>
        public const string IDFormat = "{0}_{1}";
        /// <summary>
        /// Composite format string: string.Format(NAMEFormat, "a", "b") gives "a:b", a prefix:local
        /// name.
        /// </summary>
        public const string NAMEFormat = "{0}:{1}";
        /// <summary>
        /// Attribute name "id", not a value.
        /// </summary>
        public const string ID = "id";
    }
}
