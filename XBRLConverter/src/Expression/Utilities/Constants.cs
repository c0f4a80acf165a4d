/*
 * Holds compile-time string constants: XML and XBRL namespaces, label roles, arcroles, namespace
 * prefixes, attribute names and two format patterns. Because they are const, each value is copied
 * into every assembly compiled against it, so a changed value only reaches those assemblies after
 * they are rebuilt. Several namespaces appear twice under different names with the same text, such
 * as XBRLI and XBRLInstanceUrl. Editing one of a pair leaves its twin unchanged.
 */
namespace XBRLConverter.Expression.Utilities
{
  using System.Xml;

  /// <summary>
  /// Defining standard strings.
  /// </summary>
  public static class Constants
  {
    #region public const string XBRLI= "http://www.xbrl.org/2003/instance";

    /// <summary>
    /// Instance namespace of XBRL documents, holding the xbrl root, context, unit, entity and
    /// period elements.
    /// </summary>
    public const string XBRLI = "http://www.xbrl.org/2003/instance";

    #endregion

    #region public const string XSI= "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>
    /// Namespace of the XML Schema instance attributes such as schemaLocation, nil and type.
    /// </summary>
    public const string XSI = "http://www.w3.org/2001/XMLSchema-instance";

    #endregion

    #region public const string LINK= "http://www.xbrl.org/2003/linkbase";
    /// <summary>
    /// Linkbase namespace, home of schemaRef, linkbaseRef and the label, presentation, calculation,
    /// definition and footnote link elements.
    /// </summary>
    public const string LINK = "http://www.xbrl.org/2003/linkbase";
    #endregion

    #region public const string XLINK= "http://www.w3.org/1999/xlink";
    /// <summary>
    /// Namespace of the href, type, role, arcrole, label, from and to attributes carried by XBRL
    /// links and arcs.
    /// </summary>
    public const string XLINK = "http://www.w3.org/1999/xlink";
    #endregion

    #region public const string XL= "http://www.xbrl.org/2003/XLink";
    /// <summary>
    /// XBRL's own schema namespace for abstract extended link, arc and resource types; it is
    /// distinct from the XLink namespace in XLINK.
    /// </summary>
    public const string XL = "http://www.xbrl.org/2003/XLink";
    #endregion

    #region public const string XS= "http://www.w3.org/2001/XMLSchema";
    /// <summary>
    /// XML Schema namespace, where built-in types such as decimal, QName and boolean are declared.
    /// </summary>
    public const string XS = "http://www.w3.org/2001/XMLSchema";
    #endregion

    #region public const string XBRLDI = "http://xbrl.org/2006/xbrldi";
    /// <summary>
    /// Dimensional instance namespace of the explicitMember and typedMember elements placed in a
    /// context's segment or scenario.
    /// </summary>
    public const string XBRLDI = "http://xbrl.org/2006/xbrldi";
    #endregion

    #region public const string XBRLDT= "http://xbrl.org/2005/xbrldt";
    /// <summary>
    /// Dimensional taxonomy namespace of hypercube and dimension item groups and of arc attributes
    /// such as contextElement, closed and targetRole.
    /// </summary>
    public const string XBRLDT = "http://xbrl.org/2005/xbrldt";
    #endregion
    /// <summary>
    /// Namespace of the formula elements defined by XBRL Formula.
    /// </summary>
    public const string FORMULA = "http://xbrl.org/2008/formula";
    #region public const string XBRLArcroleDomainMember= "http://xbrl.org/int/dim/arcrole/domain-member";
    /// <summary>
    /// Links a domain or primary item to its members; chains of these arcs form the member trees
    /// under dimensions.
    /// </summary>
    public const string XBRLArcroleDomainMember = "http://xbrl.org/int/dim/arcrole/domain-member";
    #endregion

    #region public const string XBRLArcroleHypercubeDimension= "http://xbrl.org/int/dim/arcrole/hypercube-dimension";
    /// <summary>
    /// Links a hypercube to each of its dimensions.
    /// </summary>
    public const string XBRLArcroleHypercubeDimension = "http://xbrl.org/int/dim/arcrole/hypercube-dimension";
    #endregion

    #region public const string XBRLArcroleDimensionDomain= "http://xbrl.org/int/dim/arcrole/dimension-domain";
    /// <summary>
    /// Links a dimension to the root of its domain.
    /// </summary>
    public const string XBRLArcroleDimensionDomain = "http://xbrl.org/int/dim/arcrole/dimension-domain";
    #endregion

    #region public const string XBRLArcroleDimensionDefault= "http://xbrl.org/int/dim/arcrole/dimension-default";
    /// <summary>
    /// Names a dimension's default member; a default member is never written into a context, so an
    /// absent dimension means the default.
    /// </summary>
    public const string XBRLArcroleDimensionDefault = "http://xbrl.org/int/dim/arcrole/dimension-default";
    #endregion

    #region public const string XBRLArcroleHypercubeAll= "http://xbrl.org/int/dim/arcrole/all";
    /// <summary>
    /// Links a primary item to a hypercube whose member combinations are allowed for its facts.
    /// </summary>
    public const string XBRLArcroleHypercubeAll = "http://xbrl.org/int/dim/arcrole/all";
    #endregion

    #region public const string XBRLArcroleHypercubeNotAll= "http://xbrl.org/int/dim/arcrole/notAll";
    /// <summary>
    /// Links a primary item to a hypercube whose member combinations are excluded for its facts.
    /// </summary>
    public const string XBRLArcroleHypercubeNotAll = "http://xbrl.org/int/dim/arcrole/notAll";
    #endregion



    #region public const string XBRLRoleLabel= "http://www.xbrl.org/2003/role/label";
    /// <summary>
    /// Standard label role, taken by a label that gives no other role.
    /// </summary>
    public const string XBRLRoleLabel = "http://www.xbrl.org/2003/role/label";
    #endregion

    #region public const string XBRLRoleLabelDocumentation= "http://www.xbrl.org/2003/role/documentation";
    /// <summary>
    /// Role of labels that carry longer documentation text rather than a display name.
    /// </summary>
    public const string XBRLRoleLabelDocumentation = "http://www.xbrl.org/2003/role/documentation";
    #endregion

    #region public const string XBRLInstanceLinkbaseArcrole= "http://www.w3.org/1999/xlink/properties/linkbase";
    /// <summary>
    /// Arcrole value that linkbaseRef elements carry when they point to a linkbase.
    /// </summary>
    public const string XBRLInstanceLinkbaseArcrole = "http://www.w3.org/1999/xlink/properties/linkbase";
    #endregion

    #region public const string XBRLSummationItemArcrole= "http://www.xbrl.org/2003/arcrole/summation-item";
    /// <summary>
    /// Calculation arcrole; each arc's weight scales the child in the parent's sum, e.g. weights 1
    /// and -1 give parent = A - B.
    /// </summary>
    public const string XBRLSummationItemArcrole = "http://www.xbrl.org/2003/arcrole/summation-item";
    #endregion

    #region public const string DEFINITIONEssenceAliasArcrole= "http://www.xbrl.org/2003/arcrole/essence-alias";
    /// <summary>
    /// Definition linkbase arcrole pairing two concepts that report the same fact under different
    /// names.
    /// </summary>
    public const string DEFINITIONEssenceAliasArcrole = "http://www.xbrl.org/2003/arcrole/essence-alias";
    #endregion

    #region public const string DEFINITIONGeneralSpecialArcrole= "http://www.xbrl.org/2003/arcrole/general-special";
    public const string DEFINITIONGeneralSpecialArcrole = "http://www.xbrl.org/2003/arcrole/general-special";
    #endregion

    #region public const string DEFINITIONSimilarTuplesArcrole= "http://www.xbrl.org/2003/arcrole/similar-tuples";
    public const string DEFINITIONSimilarTuplesArcrole = "http://www.xbrl.org/2003/arcrole/similar-tuples";
    #endregion

    #region public const string DEFINITIONRequiresElementArcrole= "http://www.xbrl.org/2003/arcrole/requires-element";
    /// <summary>
    /// A fact for the source concept requires at least one fact for the target concept in the
    /// instance.
    /// </summary>
    public const string DEFINITIONRequiresElementArcrole = "http://www.xbrl.org/2003/arcrole/requires-element";
    #endregion

    #region public const string PRESENTATIONParentChildArcrole= "http://www.xbrl.org/2003/arcrole/parent-child";

    /// <summary>
    /// Presentation arcrole building a parent and child tree of concepts, ordered by each arc's
    /// order attribute.
    /// </summary>
    public const string PRESENTATIONParentChildArcrole = "http://www.xbrl.org/2003/arcrole/parent-child";

    #endregion

    #region public const string PRESENTATIONChildParentArcrole= "http://www.xbrl.org/2003/arcrole/child-parent";
    public const string PRESENTATIONChildParentArcrole = "http://www.xbrl.org/2003/arcrole/child-parent";
    #endregion


    #region public const string DIMENSIONALAggregatorContributorArcrole= "http://xbrl.org/int/dim/arcrole/aggregator-contributor" 

    public const string DIMENSIONALAggregatorContributorArcrole = "http://xbrl.org/int/dim/arcrole/aggregator-contributor";

    #endregion
    #region GENERICSElementLabelArcrole

    /// <summary>
    /// Generic label arcrole that links any element, not only concepts, to a generic label; compare
    /// ConceptLabelArcrole.
    /// </summary>
    public const string ElementLabelArcrole = "http://xbrl.org/arcrole/2008/element-label";

    #endregion


    #region Assertion and Message Arcroles

    #region AssertionSatisfiedSeverity Arcrole

    /// <summary>
    /// Links an assertion to the severity reported when it is satisfied.
    /// </summary>
    public const string AssertionSatisfiedSeverityArcrole = "http://xbrl.org/arcrole/2016/assertion-satisfied-severity";

    #endregion

    #region AssertionUnsatisfiedSeverity Arcrole

    /// <summary>
    /// Links an assertion to the severity reported when it is not satisfied.
    /// </summary>
    public const string AssertionUnsatisfiedSeverityArcrole = "http://xbrl.org/arcrole/2016/assertion-unsatisfied-severity";

    #endregion

    #region public const string VariableSetArcrole = http://xbrl.org/arcrole/2008/variable-set;
    /// <summary>
    /// Links an assertion or formula to its variables and parameters; the arc's name attribute
    /// gives the variable name used in expressions.
    /// </summary>
    public const string VariableSetArcrole = "http://xbrl.org/arcrole/2008/variable-set";
    #endregion

    #region public const string VariableSetPreconditionArcrole = http://xbrl.org/arcrole/2008/variable-set-precondition";

    /// <summary>
    /// Links a variable set to preconditions that must hold before its result is produced.
    /// </summary>
    public const string VariableSetPreconditionArcrole = "http://xbrl.org/arcrole/2008/variable-set-precondition";

    #endregion

    #region VariableSetAssertionSatisfiedMessage Arcrole

    /// <summary>
    /// Links an assertion to the message shown when it is satisfied.
    /// </summary>
    public const string AssertionSatisfiedMessageArcrole = "http://xbrl.org/arcrole/2010/assertion-satisfied-message";

    #endregion

    #region VariableSetAssertionUnsatisfiedMessage Arcrole

    /// <summary>
    /// Links an assertion to the message shown when it is not satisfied.
    /// </summary>
    public const string AssertionUnsatisfiedMessageArcrole = "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message";

    #endregion

    #region public const string VariableFilterArcrole = http://xbrl.org/arcrole/2008/variable-filter";

    /// <summary>
    /// Links a fact variable to one filter; the arc's complement and cover attributes invert the
    /// filter and mark the aspects it covers.
    /// </summary>
    public const string VariableFilterArcrole = "http://xbrl.org/arcrole/2008/variable-filter";

    #endregion

    #region public const string VariableSetFilterArcrole = http://xbrl.org/arcrole/2008/variable-set-filter";
    /// <summary>
    /// Links a variable set to filters that apply to all its fact variables at once.
    /// </summary>
    public const string VariableSetFilterArcrole = "http://xbrl.org/arcrole/2008/variable-set-filter";
    #endregion

    #region public const string ConceptLabelArcrole = http://www.xbrl.org/2003/arcrole/concept-label";

    /// <summary>
    /// Links a concept to its labels in the label linkbase.
    /// </summary>
    public const string ConceptLabelArcrole = "http://www.xbrl.org/2003/arcrole/concept-label";

    #endregion

    #region public const string BooleanFilterArcrole = http://xbrl.org/arcrole/2008/boolean-filter";

    /// <summary>
    /// Links an and or or filter to the sub-filters it combines.
    /// </summary>
    public const string BooleanFilterArcrole = "http://xbrl.org/arcrole/2008/boolean-filter";

    #endregion

    #region public const string FactFootnoteArcrole = http://www.xbrl.org/2003/arcrole/fact-footnote";

    /// <summary>
    /// Links facts in an instance to footnote resources inside a footnoteLink.
    /// </summary>
    public const string FactFootnoteArcrole = "http://www.xbrl.org/2003/arcrole/fact-footnote";

    #endregion

    #region public const string ConceptReferenceArcrole = http://www.xbrl.org/2003/arcrole/concept-reference";

    /// <summary>
    /// Links a concept to reference resources in the reference linkbase.
    /// </summary>
    public const string ConceptReferenceArcrole = "http://www.xbrl.org/2003/arcrole/concept-reference";

    #endregion


    /// <summary>
    /// Links a consistency assertion to parameters it may use.
    /// </summary>
    public const string ConsistencyAssertionParameterArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-parameter";

    /// <summary>
    /// Links a consistency assertion to the formula whose output it compares with reported facts.
    /// </summary>
    public const string ConsistencyAssertionFormulaArcrole = "http://xbrl.org/arcrole/2008/consistency-assertion-formula";

    #endregion


    #region XmlConstants

    /// <summary>
    ///   <para>Constants for Xml and XmlSchemaKeywords.</para>
    ///   <para>XML Namespaces and associated prefixes.</para>
    /// </summary>
    public const string XMLSchemaUrl = "http://www.w3.org/2001/XMLSchema";

    /// <summary>
    /// Private, so no code outside Constants can read it.
    /// </summary>
    private const string XmlSchemaPrefix = "xsd";

    /// <summary>
    /// Same text as LINK; XBRLLinkbasePrefix is the prefix that goes with it.
    /// </summary>
    public const string XBRLLinkbaseUrl = "http://www.xbrl.org/2003/linkbase";

    public const string XBRLLinkbasePrefix = "link";

    /// <summary>
    /// Same text as XBRLI; XBRLIPrefix is the prefix that goes with it.
    /// </summary>
    public const string XBRLInstanceUrl = "http://www.xbrl.org/2003/instance";

    public const string XBRLIPrefix = "xbrli";

    public const string XLINKPrefix = "xlink";

    /// <summary>
    /// Same text as XLINK; XLINKPrefix is the prefix that goes with it.
    /// </summary>
    public const string XLINKUri = "http://www.w3.org/1999/xlink";

    /// <summary>
    /// Prefix that goes with XBRLDTUri, whose text equals XBRLDT.
    /// </summary>
    public const string XBRLDTPrefix = "xbrldt";

    /// <summary>
    ///<para>XBRL Dimensions specification, Hypercube-Dimension Relationship Set arcroles</para>    
    ///</summary>
    public const string XBRLDTUri = "http://xbrl.org/2005/xbrldt";

    /// <summary>
    /// Prefix that goes with XBRLDIUri, whose text equals XBRLDI.
    /// </summary>
    public const string XBRLDIPrefix = "xbrldi";

    /// <summary>
    ///XBRL Dimensions specification, Dimensional Validity Constraint attribute,    
    /// </summary>
    public const string XBRLDIUri = "http://xbrl.org/2006/xbrldi";

    /// <summary>
    /// Attribute on a schema element that declares the namespace of everything it defines.
    /// </summary>
    public const string TARGETNamespace = "targetNamespace";

    /// <summary>
    /// Internal, so it is visible only inside this assembly, unlike the public constants.
    /// </summary>
    internal const string TargetLinkbaseUri = "http://www.xbrl.org/2003/role";

    /// <summary>
    /// Same text as XSI.
    /// </summary>
    public const string XSIUri = "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>
    /// Reserved attribute name, and prefix, used for namespace declarations.
    /// </summary>
    public const string XMLNS = "xmlns";

    #endregion

    /// <summary>
    /// format strings
    /// </summary>
    #region  public const string IDFormat = "{0}_{1}";

    public const string IDFormat = "{0}_{1}";

    #endregion

    #region public const string NAMEFormat = "{0}:{1}";

    /// <summary>
    /// Format pattern: string.Format(NAMEFormat, "xbrli", "context") gives "xbrli:context".
    /// IDFormat above joins its two parts with an underscore instead, e.g. "a_b".
    /// </summary>
    public const string NAMEFormat = "{0}:{1}";

    #endregion

    #region public const string ID = "id";

    /// <summary>
    /// Attribute name holding an element's id.
    /// </summary>
    public const string ID = "id";

    #endregion
  }
}
