/*
 * Base for formula filters. It reads the complement and cover flags from the arc that attaches the
 * filter, finds the enclosing variable set through the parent chain, and provides a factory that
 * picks the concrete filter from the resource's element type. Subclasses register the variables
 * they depend on and override EvaluateFilter, CheckMatch or CheckSequence; by default these pass
 * items through or report no match. The dependency flags are computed lazily and cached on first
 * read.
 */
using System.Collections.Immutable;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_boolean_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_general_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2010_aspect_cover_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters;

public abstract class
    Filter : FormulaResource
{
    private bool complement;
    private bool cover;

    private Link link;

    private VariableSet variableSet;

    public Filter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy,
        resource, parent)
    {
        this.link = link;
        // A variable-filter arc supplies both complement and cover. A variable-set-filter arc
        // supplies only complement and leaves cover false. Any other kind of arc throws
        // ArgumentException.
        variableFilterArc variableFilterArc = arc.ElementObject as variableFilterArc;
        if (variableFilterArc != null)
        {
            complement = variableFilterArc.complement;
            cover = variableFilterArc.cover;
        }
        else
        {
            variableSetFilterArc? variableSetFilterArc = arc.ElementObject as variableSetFilterArc;
            if (variableSetFilterArc != null)
            {
                complement = variableSetFilterArc.complement;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        // Stored once here; VariableSet, IsDependOnFactVariables and
        // GetExpressionVarsFromCombination rely on it.
        this.variableSet = Utils.GetParentOfType<VariableSet>(parent);
    }

    public Link Link => link;

    public bool IsComplement => complement;

    public bool IsCover => cover;

    private readonly ISet<XmlQualifiedName> dependOnVariables = new HashSet<XmlQualifiedName>();
    /// <summary>
    /// Nothing in this class adds to this set, so DependOnFactVariables returns an empty set unless
    /// a subclass overrides the property.
    /// </summary>
    private readonly ISet<XmlQualifiedName> dependOnFactVariables = ImmutableHashSet<XmlQualifiedName>.Empty;

    /// <summary>
    /// Dispatches on the runtime type of the resource's element object and hands off to that filter
    /// kind's own factory. Both dimension element types go to DimensionFilter, and an unrecognised
    /// element throws ArgumentException.
    /// </summary>
    public static Filter CreateFilter(ITaxonomyXBRL taxonomy,
        Resource resource, Arc arc, Link link, IParentChild parent)
    {
        if (resource.ElementObject is general)
            return GeneralFilter.CreateFilter(taxonomy, (general)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is andFilter)
            return BooleanFilter.CreateFilter(taxonomy, (andFilter)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is orFilter)
            return BooleanFilter.CreateFilter(taxonomy, (orFilter)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is matchmodel)
            return MatchModel.CreateFilter(taxonomy, (matchmodel)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is datetimemodel)
            return DatetimeModel.CreateFilter(taxonomy, (datetimemodel)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is period)
            return PeriodFilter.CreateFilter(taxonomy, (period)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is instantDuration)
            return InstantDurationFilter.CreateFilter(taxonomy, (instantDuration)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is aspectCover)
            return AspectCoverFilter.CreateFilter(taxonomy, (aspectCover)resource.ElementObject, resource, arc,
                link, parent);
        if (resource.ElementObject is conceptRelation)
            return ConceptRelationFilter.CreateFilter(taxonomy, (conceptRelation)resource.ElementObject, resource,
                arc, link, parent);
        if (resource.ElementObject is conceptName)
            return ConceptNameFilter.CreateFilter(taxonomy, (conceptName)resource.ElementObject, resource,
                arc, link, parent);
        if (resource.ElementObject is conceptDataType)
            return ConceptDataTypeFilter.CreateFilter(taxonomy, (conceptDataType)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is conceptPeriodType)
            return ConceptPeriodTypeFilter.CreateFilter(taxonomy, (conceptPeriodType)resource.ElementObject,
                resource, arc, link, parent);
        if (resource.ElementObject is typedDimension)
            return DimensionFilter.CreateFilter(taxonomy, (typedDimension)resource.ElementObject, resource,
                arc, link, parent);
        if (resource.ElementObject is explicitDimension)
            return DimensionFilter.CreateFilter(taxonomy, (explicitDimension)resource.ElementObject, resource,
                arc, link, parent);
        if (resource.ElementObject is singleMeasure)
            return SingleMeasureFilter.CreateFilter(taxonomy, (singleMeasure)resource.ElementObject, resource,
                arc, link, parent);
        if (resource.ElementObject is generalMeasures)
            return GeneralMeasuresFilter.CreateFilter(taxonomy, (generalMeasures)resource.ElementObject,
                resource, arc, link, parent);
        throw new ArgumentException();
    }

    /// <summary>
    /// Returns an immutable snapshot, so callers cannot change the registered dependencies through
    /// it.
    /// </summary>
    public virtual ISet<XmlQualifiedName> DependOnVariables => dependOnVariables.ToImmutableHashSet();


    /// <summary>
    /// Call this before IsDependOnVariables is first read, because that property caches its answer
    /// and does not see later additions.
    /// </summary>
    protected void AddDependOnVariables(IEnumerable<XmlQualifiedName> variables)
    {
        dependOnVariables.UnionWith(variables);
    }

    /// <summary>
    /// The default passes the list through unchanged, so a filter kind that does not override this
    /// method filters nothing.
    /// </summary>
    public virtual IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemList)
    {
        return itemList;
    }

    /// <summary>
    /// By default no item matches.
    /// </summary>
    public virtual bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter,
        IList<IFactItem> dependentVariableValues)
    {
        return false;
    }

    /// <summary>
    /// By default the items come back unchanged, whatever the dependent variable values are.
    /// </summary>
    public virtual IList<IFactItem> CheckSequence(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
        IList<IFactItem> itemsToFilter,
        IList<IExpressionVariable> dependentVariableValues)
    {
        return itemsToFilter;
    }

    private bool? isDependOnVariables = null;

    private bool? isDependOnFactVariables = null;

    public virtual bool IsDependOnVariables
    {
        get
        {
            // Evaluated once, so a set that is empty at first read stays false afterwards.
            isDependOnVariables ??= dependOnVariables.Any();
            return isDependOnVariables.Value;
        }
    }

    public virtual bool IsDependOnFactVariables
    {
        get
        {
            // Cached after the first read and computed from the enclosing variable set and the
            // DependOnVariables snapshot taken at that moment.
            isDependOnFactVariables ??=
                Utils.CheckIfVariableDependsOnFactVariables(this.variableSet, this.DependOnVariables);
            return isDependOnFactVariables.Value;
        }
    }

    public virtual ISet<XmlQualifiedName> DependOnFactVariables => dependOnFactVariables;

    /// <summary>
    /// Pairs values by position with the variable set's evaluation order: with order [a, b] and
    /// values [f1, f2], a binds to f1 and b to f2. The values list must be no longer than that
    /// order, or the indexing throws.
    /// </summary>
    protected IList<IExpressionVariable> GetExpressionVarsFromCombination(
        IList<IFactItem> dependentVariableValues)
    {
        IList<IExpressionVariable> expressionVars =
            new List<IExpressionVariable>(dependentVariableValues.Count);
        for (int i = 0; i < dependentVariableValues.Count; i++)
        {
            expressionVars.Add(new XPath2ExpressionVariable(
                this.VariableSet.VariableEvaluationOrder[i],
                dependentVariableValues[i], false));
        }

        return expressionVars;
    }

    public VariableSet VariableSet => variableSet;
}
