/*
 * Builds and supports the filters that narrow which facts a formula variable can bind to. The
 * static CreateFilter maps a filter resource's local name to one concrete subclass and copies
 * complement and cover from the arc that attached it. For and/or filters it recurses through
 * GetSubFilters, which follows boolean-filter arcs to child resources, both local ones and ones
 * reached through locators. Each subclass implements EvaluateFilter over a list of FactItems, and
 * the base supplies shared helpers for XPath evaluation with variable bindings, tuple flattening,
 * lookup of the owning fact variable, dimension-axis walks over locator arcs, and a transitive
 * check of whether an expression depends on fact variables. The DTS given at construction is kept
 * for concept lookups, and one logger is shared by all filter types.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Formula.Filters;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Language;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Trace;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Evaluator;
using System.Numerics;
using XbrlConverter.Assertion.Custom;
using XbrlConverter.Assertion.Trace.CustomFunction;
using Saxon.Api;
using XbrlConverter.Assertion.Serialization;
using XbrlConverter.Assertion.Trace.VariableExecutionTree;
using XbrlConverter.Assertion.Formula.Filters.hyperdim;

namespace XbrlConverter.Assertion.Formula
{
    /// <summary>
    /// Holds the per-filter flags read from the attaching arc and the DTS; subclasses supply the
    /// filtering logic and may override the dependency, matching and sequence hooks whose defaults
    /// are defined below.
    /// </summary>
    public abstract class Filter : FormulaResource //filter resources //filter типы
    {
        /// <summary>
        /// Fully qualified .NET type name of Saxon's empty XDM sequence, kept as a string constant
        /// that subclasses can use.
        /// </summary>
        protected const string SAXON_XDM_EMPTY_SEQUENCE_STRING = "Saxon.Api.XdmEmptySequence";
        /// <summary>
        /// Static, so one logger serves the base class and every subclass; it is created in
        /// Filter's static initializer, so its name is Filter's type whichever subclass writes to
        /// it.
        /// </summary>
        protected static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The XBRL 2.1 instance namespace, created per filter object; adding a local name to an
        /// XNamespace gives an XName in that namespace.
        /// </summary>
        protected XNamespace xbrli = ((XNamespace)"http://www.xbrl.org/2003/instance");
        /// <summary>
        /// Starts empty for each filter object; nothing in this class adds entries.
        /// </summary>
        protected Dictionary<string, string> namespaces = new Dictionary<string, string>();

        /// <summary>
        /// Used for concept lookups such as GetConceptByID in the axis helpers; EvaluateFilter also
        /// receives a DTS as a parameter, separate from this field.
        /// </summary>
        protected DTS dts;
        /// <summary>
        /// Both flags default to false and are set by CreateFilter from the attaching arc, before
        /// any sub-filters are added.
        /// </summary>
        private bool complement;
        private bool cover;

        /// <summary>
        /// Only the DTS is stored here and the resource goes to FormulaResource; Complement, Cover
        /// and ResourceName are not touched, so CreateFilter assigns all three after construction.
        /// </summary>
        public Filter(XbrlConverter.Assertion.Linkbase.Resource resource, DTS dTS) : base(resource)
        {
            this.dts = dTS;
        }

        /// <summary>
        /// Set from the arc's complement attribute; the base class stores it but does not apply it
        /// to any result itself.
        /// </summary>
        public bool Complement { get { return complement; } set { complement = value; } }

        /// <summary>
        /// Set only when the arc carries a cover attribute; otherwise it keeps false.
        /// </summary>
        public bool Cover { get { return cover; } set { cover = value; } }

        /// <summary>
        /// The base returns null rather than an empty list, so callers must accept null for filters
        /// that do not override this.
        /// </summary>
        public virtual List<string> AspectCovered
        {
            get { return null; }
        }

        /// <summary>
        /// Defaults to false for every filter that does not override it.
        /// </summary>
        public virtual bool DependOnFactVariableValue
        {
            get { return false; }
        }

        /// <summary>
        /// Abstract, so each concrete filter decides how the incoming itemList becomes the returned
        /// list; the caller passes the variable set, which EvaluateExpression uses for binding
        /// variables, and the DTS for taxonomy lookups.
        /// </summary>
        public abstract List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemList, DTS dts);

        /// <summary>
        /// Factory from a filter resource to its concrete type. The case is chosen by the
        /// resource's local name alone, and an unrecognised name leaves filter null, which is
        /// returned. Every case does the same steps: build the subclass, read complement and cover
        /// from variableFilterArc, and set ResourceName to the case label. Only the concept-name,
        /// both dimension, period start/end/instant, general and match-dimension constructors
        /// receive variableSet, only AspectCoverFilter's receives factVariable, and only andFilter
        /// and orFilter recurse for sub-filters.
        /// </summary>
        internal static Filter CreateFilter(Arc variableFilterArc, XbrlConverter.Assertion.Linkbase.Resource filterResource,
            VariableSet variableSet, DTS dts, FactVariable? factVariable)
        {
            // Stays null when no case matches.
            Filter filter = null;

            // The match is on LocalName alone and is case-sensitive, so an element with one of
            // these names in any namespace is accepted.
            switch (filterResource.LocalName)
            {
                case "parentFilter":
                    filter = new ParentFilter(filterResource, dts);
                    {
                        // The complement attribute is read on every path, unlike cover below,
                        // which is parsed only when the attribute is present; Boolean.Parse
                        // accepts "true" or "false" in any letter case.
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        // Without a cover attribute, Cover keeps its default of false.
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    // ResourceName always equals the case label, so it matches the resource's
                    // local name for every filter built here.
                    filter.ResourceName = "parentFilter";
                    break;
                case "ancestorFilter":
                    filter = new AncestorFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "ancestorFilter";
                    break;
                case "siblingFilter":
                    filter = new SiblingFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "siblingFilter";
                    break;
                case "locationFilter":
                    filter = new LocationFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "locationFilter";
                    break;
                // ConceptNameFilter is given the variable set at construction, unlike the
                // relationship filters above.
                case "conceptName":
                    filter = new ConceptNameFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptName";
                    break;
                case "conceptBalance":
                    filter = new ConceptBalanceFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptBalance";
                    break;
                case "conceptPeriodType":
                    filter = new ConceptPeriodTypeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptPeriodType";
                    break;
                case "conceptCustomAttribute":
                    filter = new ConceptCustomAttributeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptCustomAttribute";
                    break;
                case "conceptDataType":
                    filter = new ConceptDataTypeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptDataType";
                    break;
                case "conceptSubstitutionGroup":
                    filter = new ConceptSubstitutionGroupFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptSubstitutionGroup";
                    break;
                // Both dimension filters are also constructed with the variable set.
                case "explicitDimension":
                    filter = new ExplicitDimensionFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "explicitDimension";
                    break;
                case "typedDimension":
                    filter = new TypedDimensionFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "typedDimension";
                    break;
                // Unlike Filters.Period, the start, end and instant filters below take the
                // variable set; forever and instantDuration do not.
                case "period":
                    filter = new Filters.Period(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "period";
                    break;
                case "periodStart":
                    filter = new PeriodStartFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "periodStart";
                    break;
                case "periodEnd":
                    filter = new PeriodEndFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "periodEnd";
                    break;
                case "periodInstant":
                    // PeriodInstantFilter and GeneralFilter take the variable set as their first
                    // argument, not their second; keep that order when changing these calls.
                    filter = new PeriodInstantFilter(variableSet, filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "periodInstant";
                    break;
                case "forever":
                    filter = new ForeverFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "forever";
                    break;
                case "instantDuration":
                    filter = new InstantDurationFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "instantDuration";
                    break;
                case "generalMeasures":
                    filter = new GeneralMeasuresFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "generalMeasures";
                    break;
                case "singleMeasure":
                    filter = new SingleMeasureFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "singleMeasure";
                    break;
                case "identifier":
                    filter = new IdentifierFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "identifier";
                    break;
                case "specificScheme":
                    filter = new SpecificSchemeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "specificScheme";
                    break;
                case "regexpScheme":
                    filter = new RegExpSchemeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "regexpScheme";
                    break;
                case "specificIdentifier":
                    filter = new SpecificIdentifierFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "specificIdentifier";
                    break;
                case "regexpIdentifier":
                    filter = new RegExpIdentifierFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "regexpIdentifier";
                    break;
                case "general":
                    filter = new GeneralFilter(variableSet, filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "general";
                    break;
                case "segment":
                    filter = new SegmentFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "segment";
                    break;
                case "scenario":
                    filter = new ScenarioFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "scenario";
                    break;
                case "nil":
                    filter = new NilFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "nil";
                    break;
                case "precision":
                    filter = new PrecisionFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "precision";
                    break;
                // And/or filters are completed in two stages. Their own flags come from
                // variableFilterArc, and then GetSubFilters builds each child from its
                // boolean-filter arc, so a child's complement and cover come from that child arc,
                // not from the parent's.
                case "andFilter":
                    filter = new AndFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    // Children are found by this resource's label within its own extended link,
                    // and variableSet and factVariable pass down unchanged, so nested filters are
                    // built with the same context.
                    filter.ResourceName = "andFilter";
                    (filter as AndFilter).SubFilters.AddRange(GetSubFilters(filterResource.Label, filterResource.ExtendedLinkParent, variableSet, dts, factVariable));
                    break;
                // Built the same way as andFilter; only the resulting type differs.
                case "orFilter":
                    filter = new OrFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "orFilter";
                    (filter as OrFilter).SubFilters.AddRange(GetSubFilters(filterResource.Label, filterResource.ExtendedLinkParent, variableSet, dts, factVariable));
                    break;
                case "conceptRelation":
                    filter = new ConceptRelationFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "conceptRelation";
                    break;
                case "matchConcept":
                    filter = new MatchConceptFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchConcept";
                    break;
                case "matchLocation":
                    filter = new MatchLocationFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchLocation";
                    break;
                case "matchUnit":
                    filter = new MatchUnitFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchUnit";
                    break;
                case "matchEntityIdentifier":
                    filter = new MatchEntityIdentifierFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchEntityIdentifier";
                    break;
                case "matchPeriod":
                    filter = new MatchPeriodFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchPeriod";
                    break;
                case "matchSegment":
                    filter = new MatchSegmentFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchSegment";
                    break;
                case "matchScenario":
                    filter = new MatchScenarioFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchScenario";
                    break;
                case "matchNonXDTSegment":
                    filter = new MatchNonXDTSegmentFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchNonXDTSegment";
                    break;
                case "matchNonXDTScenario":
                    filter = new MatchNonXDTScenarioFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchNonXDTScenario";
                    break;
                // MatchDimensionFilter is the only match filter constructed with the variable set.
                case "matchDimension":
                    filter = new MatchDimensionFilter(filterResource, variableSet, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "matchDimension";
                    break;
                case "relativeFilter":
                    filter = new RelativeFilter(filterResource, dts);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "relativeFilter";
                    break;
                // The one case that hands factVariable to a constructor; when CreateFilter is
                // reached through GetSubFilters, this is the factVariable of the outermost call.
                case "aspectCover":
                    filter = new AspectCoverFilter(filterResource, dts, factVariable);
                    {
                        filter.Complement = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("complement") ?? string.Empty);
                        if (variableFilterArc.ArcElement.Attribute("cover") != null)
                        {
                            filter.Cover = Boolean.Parse((string?)variableFilterArc.ArcElement.Attribute("cover") ?? string.Empty);
                        }
                    }
                    filter.ResourceName = "aspectCover";
                    break;
            }

            // Null here means the local name matched no case, and callers receive it as is.
            return filter;
        }

        /// <summary>
        /// Collects the children of a boolean filter. Arcs are kept when they are stored under the
        /// boolean filter's label, have the boolean-filter arc role and start at that label. Each
        /// target label is resolved two ways: as resources with that label in the same extended
        /// link, and as a locator with that label whose href is looked up across every extended
        /// link of the same document. Each resolved resource becomes one filter through
        /// CreateFilter, so a label matching both a local resource and a locator adds both. Order
        /// follows the arc list, then the resources of each arc.
        /// </summary>
        protected static List<Filter> GetSubFilters(string booleanFilterLabel, ExtendedLink extendedLink, VariableSet variableSet, DTS dts, FactVariable factVariable)
        {
            List<Filter> filters = new List<Filter>();

            List<Arc> arcs = null;            
            // A label with no dictionary entry gives an empty result, not an error.
            if (extendedLink.DictArcs.TryGetValue(booleanFilterLabel, out arcs))
            {
                foreach (Arc arc in arcs)
                {
                    // The FromId test keeps only arcs that leave the boolean filter; any other arc
                    // stored under the same label is skipped.
                    if (arc.RoleType == Linkbase.ArcRole.arcRoleBooleanFilter && arc.FromId == booleanFilterLabel)
                    {
                        List<XbrlConverter.Assertion.Linkbase.Resource> filterResources = GetResources(arc.ToId, arc.ExtendedLinkParent);
                        // GetLocator returns null when no locator carries the label, and the
                        // locator overload of GetResources then adds nothing.
                        filterResources.AddRange(GetResources(GetLocator(arc.ToId, arc.ExtendedLinkParent), arc.ExtendedLinkParent));

                        // This is only logged; the loop continues and no filter is added for this
                        // arc.
                        if (filterResources.Count == 0)
                        {
                            log.Error($"Не найден ресурс для создания фильтра: фильтр {booleanFilterLabel}, ресурс {arc.ToId}.");
                        }

                        foreach (XbrlConverter.Assertion.Linkbase.Resource filterResource in filterResources)
                        {
                            // Recurses when the child is itself an and/or filter; a child whose
                            // local name is not recognised arrives as null and is still added.
                            Filter filter = CreateFilter(arc, filterResource, variableSet, dts, factVariable);
                            filters.Add(filter);
                        }
                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// Linear scan that returns the first locator whose label equals locatorLabel exactly, with
        /// an ordinal, case-sensitive comparison; a null link, a blank label or no match gives
        /// null.
        /// </summary>
        protected static Locator? GetLocator(string locatorLabel, ExtendedLink? extendedLinkParent)
        {
            if (extendedLinkParent != null && !String.IsNullOrWhiteSpace(locatorLabel))
            {
                foreach (Locator locator in extendedLinkParent.Locators)
                {
                    if (locator.Label.Equals(locatorLabel))
                    {
                        return locator;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks only in the given extended link's label dictionary; an unknown label yields a
        /// fresh empty list, so callers can add to the result without a null check.
        /// </summary>
        protected static List<XbrlConverter.Assertion.Linkbase.Resource> GetResources(string resourceLabel, ExtendedLink? extendedLinkParent)
        {
            List<XbrlConverter.Assertion.Linkbase.Resource> resources = null;

            if (!extendedLinkParent.DictResource.TryGetValue(resourceLabel, out resources))
            {
                resources = new List<XbrlConverter.Assertion.Linkbase.Resource>();
            }

            return resources;
        }

        /// <summary>
        /// Follows a locator to its target resources. The locator's href resource id is looked up
        /// in the id dictionary of every extended link in the parent document, and all matches are
        /// joined in link order; a null locator or link gives an empty list. Example: if two links
        /// in the document each hold one resource with that id, two resources come back.
        /// </summary>
        protected static List<XbrlConverter.Assertion.Linkbase.Resource> GetResources(Locator locator, ExtendedLink? extendedLinkParent)
        {
            List<XbrlConverter.Assertion.Linkbase.Resource> resources = new List<XbrlConverter.Assertion.Linkbase.Resource>();

            if (locator != null && extendedLinkParent != null)
            {
                foreach (ExtendedLink extendedLink in extendedLinkParent.ParentDocument.ExtendedLinks)
                {
                    List<XbrlConverter.Assertion.Linkbase.Resource> resourceList = null;
                    if (extendedLink.DictResourceId.TryGetValue(locator.HrefResourceId, out resourceList))
                    {
                        resources.AddRange(resourceList);
                    }

                }
            }

            return resources;
        }

        /// <summary>
        /// Evaluates an XPath 2 expression string and returns the result as T. Without a context
        /// element, the root of InstanceDocument.Instance's document is used. Variables are bound
        /// only when a variable set is passed: the expression's own variable names go to
        /// GetVariableVals4Expression together with any non-empty dependentVariableValues, and its
        /// result becomes the binding list. Without a variable set, dependentVariableValues are
        /// ignored and the expression runs with no bindings.
        /// </summary>
        protected T EvaluateExpression<T>(string expression, VariableSet? variableSet = null, XElement? context = null, List<IExpressionVariable>? dependentVariableValues = null)
        {
            context = context == null ? InstanceDocument.Instance.ThisXDocument.Root : context;
            // The shared factory turns the text into an IExpression, whose variable names decide
            // which values are fetched below.
            IExpression expr = XPath2ExpressionFactory.Instance.GetExpression(expression);

            List<IExpressionVariable> variables = new List<IExpressionVariable>();
            if (variableSet != null)
            {
                // An empty list is treated like null, so the seed stays the fresh empty list.
                if (dependentVariableValues != null && dependentVariableValues.Any())
                {
                    variables = dependentVariableValues;
                }

                // Whatever GetVariableVals4Expression returns replaces variables entirely.
                variables = variableSet.GetVariableVals4Expression(expr.GetExpressionVariableNames(),
                    variables);
            }

            // The context element is wrapped into an evaluation context by the shared context
            // factory before the expression runs.
            return expr.EvaluateExpression<T>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(context), variables);
        }

        /// <summary>
        /// Flattens facts into items depth first, keeping their order. Each tuple is replaced by
        /// the items nested in it at any depth, and the tuples themselves are not returned.
        /// Example: [A, T{B, U{C}}, D], where A to D are items, gives [A, B, C, D]; a fact that is
        /// neither an item nor a tuple is dropped.
        /// </summary>
        protected List<FactItem> GetItems(List<Fact> facts)
        {
            List<FactItem> itemList = new List<FactItem>();

            foreach (Fact fact in facts)
            {
                if (fact is FactItem)
                {
                    itemList.Add((fact as FactItem)!);
                }

                if (fact is FactTuple)
                {
                    itemList.AddRange(GetItems((fact as FactTuple)!.Facts));
                }
            }

            return itemList;
        }

        /// <summary>
        /// Finds the fact variable that owns a filter. It returns the first fact variable, in
        /// FactVariables order, that has a variable-filter arc whose target is filterLabel and
        /// whose source label equals the To of one of the variable-set arcs. Returns null when no
        /// such pair exists.
        /// </summary>
        protected FactVariable? GetFactVariableFromFilter(string filterLabel, VariableSet assertionOrFormula)
        {
            foreach (FactVariable factVar in assertionOrFormula.FactVariables)
            {
                foreach (Arc arcFilter in factVar.VariableFilterArcs)
                {
                    if (arcFilter.ToId.Equals(filterLabel))
                    {
                        foreach (VariableSet varSet in assertionOrFormula.VariableSetArcs)
                        {
                            // A filter arc counts only if its source label is the target of one of
                            // the set's variable arcs; a fact variable linked to the filter
                            // without such an arc is passed over.
                            if (arcFilter.FromId.Equals(varSet.To))
                            {
                                return factVar;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search as GetFactVariableFromFilter but returns the Name carried by the
        /// matching variable-set arc; it returns null when nothing matches.
        /// </summary>
        protected string GetVariableName(string filterLabel, VariableSet assertionOrFormula)
        {
            foreach (FactVariable factVar in assertionOrFormula.FactVariables)
            {
                foreach (Arc arcFilter in factVar.VariableFilterArcs)
                {
                    if (arcFilter.ToId.Equals(filterLabel))
                    {
                        foreach (VariableSet varSet in assertionOrFormula.VariableSetArcs)
                        {
                            if (arcFilter.FromId.Equals(varSet.To))
                            {
                                return varSet.Name;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks a dimension member against the axis named in memberModel, starting from
        /// locatorFrom, the locator of conceptFrom in the relationship network. Concept names are
        /// compared with local names only, so namespaces play no part. An axis string outside the
        /// four handled cases falls through to false.
        /// </summary>
        protected bool IsAxisSatisfied(MemberModel memberModel, Locator locatorFrom, Concept conceptFrom, FactItem itemToFilter, string explicitMemberValue)
        {
            var axis = memberModel.Axis;
            switch (axis)
            {
                // Unlike the other axes, this one ignores explicitMemberValue. It succeeds when
                // any explicit member in the fact's context names the start concept or a direct
                // child. The start concept is checked before the arcs, so it counts even when it
                // has no outgoing arcs.
                case "child-or-self":
                    if (HasDomainValue(conceptFrom.Name, itemToFilter))
                        return true;
                    foreach (Arc arcLocFrom in locatorFrom.OutArcs)
                    {
                        Locator c = arcLocFrom.ToLocator;
                        // Each arc target's href resource id is resolved to its concept through
                        // the DTS.
                        Concept conceptTo = dts.GetConceptByID(c.HrefResourceId);

                        if (HasDomainValue(conceptTo.Name, itemToFilter))
                            return true;
                    }
                    break;
                // Only direct children of the start locator count; the start concept itself does
                // not.
                case "child":
                    foreach (Arc arcLocFrom in locatorFrom.OutArcs)
                    {
                        Locator c = arcLocFrom.ToLocator;
                        Concept conceptTo = dts.GetConceptByID(c.HrefResourceId);

                        // The concept name is compared with explicitMemberValue.GetLocalName(),
                        // not with the full value.
                        if (conceptTo.Name == explicitMemberValue.GetLocalName())
                            return true;
                    }
                    break;
                // Candidates are the whole subtree below the start locator plus the start concept
                // itself. Example: with arcs A→B and B→C, starting at A, the candidates are B, C
                // and A.
                case "descendant-or-self":
                    List<string> desc = GetDescendants(locatorFrom);
                    desc.Add(conceptFrom.Name);

                    if (desc.Contains(explicitMemberValue.GetLocalName()))
                        return true;
                    break;
                // desc is declared in the previous case, and switch sections share one scope, so
                // it is reassigned here rather than redeclared. This is the same subtree without
                // the start concept, so with A→B→C only B and C match.
                case "descendant":
                    desc = GetDescendants(locatorFrom);

                    if (desc.Contains(explicitMemberValue.GetLocalName()))
                        return true;
                    break;
                // An unknown axis matches nothing.
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any element named explicitMember, in any namespace and anywhere under
        /// the fact's context element, has a value whose local name equals domainValue. The
        /// member's dimension attribute is not read, so a match under any dimension counts.
        /// </summary>
        private bool HasDomainValue(string domainValue, FactItem itemToFilter)
        {
            foreach (XElement explicitMember in itemToFilter.ContextRef.ContextElement.Descendants().Where(e => e.Name.LocalName == "explicitMember"))
            {
                if (explicitMember.Value.GetLocalName() == domainValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk over outgoing arcs that lists each child's name followed by its own
        /// subtree. Names reached by more than one path appear more than once: with A→B, A→C and
        /// B→C, the result from A is [B, C, C]. The only callers test membership with Contains, so
        /// duplicates do not change their outcome.
        /// </summary>
        private List<string> GetDescendants(Locator fromLocator)
        {
            List<string> descendants = new List<string>();

            foreach (Arc arclocFrom in fromLocator.OutArcs)
            {
                Locator locTo = arclocFrom.ToLocator;
                Concept conceptTo = dts.GetConceptByID(locTo.HrefResourceId);
                descendants.Add(conceptTo.Name);
                descendants.AddRange(GetDescendants(arclocFrom.ToLocator));
            }

            return descendants;
        }

        /// <summary>
        /// Returns the directory part of a path or URI, including the final separator. A forward
        /// slash is searched first, and a backslash only when there is no forward slash; with
        /// neither, i is -1 and Substring(0, 0) gives an empty result. Examples:
        /// "base/dir/file.xsd" gives "base/dir/", "dir\\file.xsd" gives "dir\\", and "file.xsd"
        /// gives nothing.
        /// </summary>
        protected string GetPath(string uriBase)
        {
            int i = uriBase.LastIndexOf('/');
            if (i == -1)
            {
                i = uriBase.LastIndexOf('\\');
            }

            return uriBase.Substring(0, i + 1);
        }

        /// <summary>
        /// Depth-first search for filter among the sub-filters of booleanFilter and of every nested
        /// boolean filter; membership uses List.Contains, so it relies on Filter's equality.
        /// </summary>
        protected bool IsBooleanFilterContainSubfilter(BooleanFilter booleanFilter, Filter filter)
        {
            if (booleanFilter.SubFilters.Contains(filter))
            {
                return true;
            }

            // Only sub-filters that are BooleanFilters are searched further; other sub-filters
            // have no children to search.
            foreach (BooleanFilter booleanFilterSub in booleanFilter.SubFilters
                                                        .Where(p => p is BooleanFilter)
                                                        .Select(p => p as BooleanFilter))
            {
                if (IsBooleanFilterContainSubfilter(booleanFilterSub, filter))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one listed name resolves to a fact variable, or to a general
        /// variable whose dependency chain reaches one. Names that resolve to any other kind of
        /// variable are passed over.
        /// </summary>
        protected bool CheckIfExpressionDependsOnFactVariables(VariableSet variableSetType, string expression, List<string> exprVariables)
        {
            foreach (string depVarName in exprVariables)
            {
                Variable variableOfExpression = variableSetType.GetVariable(depVarName, variableSetType);
                if (variableOfExpression is FactVariable)
                {
                    return true;
                }
                else if (variableOfExpression is GeneralVariable)
                {
                    if(CheckIfGeneralVariableDependsOnfactVariable(variableSetType, depVarName))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the dependency names of one general variable, recursing through further general
        /// variables until a fact variable is found or the chain ends.
        /// </summary>
        private bool CheckIfGeneralVariableDependsOnfactVariable(VariableSet variableSetType, string depVarName)
        {
            List<string> exprVariables = variableSetType.GetDependecyVariables(variableSetType, depVarName);

            foreach (string depVarNameGen in exprVariables)
            {
                Variable variableOfExpression = variableSetType.GetVariable(depVarNameGen, variableSetType);
                if (variableOfExpression is FactVariable)
                {
                    return true;
                }
                else if (variableOfExpression is GeneralVariable)
                {
                    if (CheckIfGeneralVariableDependsOnfactVariable(variableSetType, depVarNameGen))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expands names into their transitive dependencies and keeps duplicates. Each name
        /// contributes its direct dependencies, then recursively theirs, and the original names are
        /// appended last. Example: if a depends on b and b depends on c, the inner call for [b]
        /// returns [c, c, b], so the call for [a] returns [b, c, c, b, a].
        /// </summary>
        protected List<string> GetAllVariablesWithDependantVariables(VariableSet variableSet, List<string> exprVariables)
        {
            List<string> varsAll = new List<string>();

            foreach (string depVarName in exprVariables)
            {
                List<string> dependentVar = variableSet.GetDependecyVariables(variableSet, depVarName);
                varsAll.AddRange(dependentVar);
                varsAll.AddRange(GetAllVariablesWithDependantVariables(variableSet, dependentVar));
            }

            varsAll.AddRange(exprVariables);

            return varsAll;
        }

        /// <summary>
        /// Decides whether a filter expression depends on fact variables. It collects the
        /// expression's variable names with GetVaribles, expands them with all transitive
        /// dependencies and removes duplicates, so the example above becomes [b, c, a], and then
        /// checks that list. Because the list is already expanded, general variables in it are
        /// examined again by the recursive check.
        /// </summary>
        protected virtual bool CheckIfFilterVariableDependent(VariableSet variableSet, string expression)
        {
            List<string> exprVariables = expression.GetVaribles();

            exprVariables = GetAllVariablesWithDependantVariables(variableSet, exprVariables).Distinct().ToList();

            if (CheckIfExpressionDependsOnFactVariables(variableSet, expression, exprVariables))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Default per-fact hook: every fact passes and dependentVariableValues is ignored unless a
        /// subclass overrides this.
        /// </summary>
        internal virtual bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem?[] dependentVariableValues)
        {
            return true;
        }

        /// <summary>
        /// Default sequence hook: returns the same list instance unchanged, not a copy.
        /// </summary>
        internal virtual List<FactItem> CheckSequence(VariableSet variableSet, List<FactItem> itemsToFilter, List<IExpressionVariable> dependentVariableValues)
        {
            return itemsToFilter;
        }

    }
}
