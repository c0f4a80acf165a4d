using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;
using XPath2ExpressionNet;

namespace XbrlAssertionNet;

/// <summary>
/// Класс, представляющий переменную, определенную как fact variable в XBRL Formula Specification 1.01
/// Переменные могут определятьс в других переменных, ОЖФ и т.д. Переменные определются в Taxonomy элементах xbrl:formula и
/// xbrli:variableSetFilter
/// Переменные независимы от резолюции. Они могут ссылаться на другие переменные.
///<p>See spec 5.3.3 fact variables.</p>
/// </summary>
public sealed class FactVariable : Variable {
    private readonly bool bindAsSequence;
    private readonly bool nils;
    private readonly bool matches;
    private readonly string fallbackValue;

    private List<Filter> filters = new();
    private readonly ISet<AspectCoverAspectEnum> aspectsCovered = new HashSet<AspectCoverAspectEnum>();
    private ISet<XmlQualifiedName>? dependOnVariables = null; // Кэш
    private readonly ISet<XmlQualifiedName> dimensionsCovered = new HashSet<XmlQualifiedName>();
    private readonly ISet<XmlQualifiedName> aspectIncludeDimensions = new HashSet<XmlQualifiedName>();
    private readonly ISet<XmlQualifiedName> aspectExcludeDimensions = new HashSet<XmlQualifiedName>();
    private bool aspectIncludeAllDimensions;
    private bool? isDependOnVariables;

    public FactVariable(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent)
        : base(taxonomy, resource, arc, link, parent) {
        // The resource must be a factVariable element. A missing fallbackValue is stored as "",
        // which ExistenceAssertion treats as having no fallback.
        if (resource != null && resource.ElementObject is factVariable elementObject) {
            bindAsSequence = elementObject.bindAsSequence;
            nils = elementObject.nils;
            matches = elementObject.matches;
            fallbackValue = elementObject.fallbackValue == null ? "" : elementObject.fallbackValue;
        } else {
            throw new ArgumentException();
        }

        // Читаем фильтры
        readFilters();
    }

    public bool IsBindAsSequence => bindAsSequence;

    public bool IsNils => nils;

    public bool IsMatches => matches;

    public string FallbackValue => fallbackValue;

    private void readFilters() {
        // Filters come from variable-filter arcs and are read in the constructor with this
        // variable as their parent, so Filters is complete before any cover or dependency
        // computation.
        Utils.TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2008/variable-filter",
            (taxonomyXBRL, resource, arc, link, parentChild) => {
                var filter = Filter.CreateFilter(taxonomyXBRL, resource, arc, link, parentChild);
                filters.Add(filter);
            }, this);
    }

    public ISet<AspectCoverAspectEnum> AspectsCovered => aspectsCovered;

    public ISet<XmlQualifiedName> DimensionsCovered => dimensionsCovered;

    public ISet<XmlQualifiedName> AspectIncludeDimensions => aspectIncludeDimensions;

    public ISet<XmlQualifiedName> AspectExcludeDimensions => aspectExcludeDimensions;

    public IList<Filter> Filters => filters;

    /// <summary>
    /// Подбор аспектов, перекрываемых фильтрами
    /// </summary>
    /// <param name="filter"></param>
    public void SetFilterCover(Filter filter) {
        // Only cover filters contribute. A boolean filter that is not a cover is skipped together
        // with all of its sub-filters.
        if (filter.IsCover) {
            if (filter is IAspectsCovered covered) {
                aspectsCovered.UnionWith(covered.AspectsCovered);
            }

            if (filter is AspectCoverFilter aspectCoverFilter) {
                aspectsCovered.UnionWith(aspectCoverFilter.AspectsCovered);
                // Each AspectCoverFilter overwrites this flag, so the last one processed decides.
                // Include dimensions added before the flag turned true are kept.
                aspectIncludeAllDimensions = aspectCoverFilter.IsAspectIncludeAllDimensions;
            }

            if (filter is IDimensionsCovered coveredDimensions) {
                if (coveredDimensions.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                    if (!aspectIncludeAllDimensions) {
                        aspectIncludeDimensions.UnionWith(coveredDimensions.AspectIncludeDimension);
                    }

                    // Excluded dimensions are always accumulated, whatever the include-all flag
                    // says.
                    aspectExcludeDimensions.UnionWith(coveredDimensions.AspectExcludeDimension);
                }
            }

            if (filter is BooleanFilter booleanFilter) {
                foreach (var subFilter in booleanFilter.SubFilters) {
                    // Sub-filters are processed recursively and obey the same cover rule.
                    SetFilterCover(subFilter);
                }
            }
        }
    }

    public override bool IsDependOnVariables {
        get {
            // Бывает крайне часто обращаются 
            if (isDependOnVariables == null) {
                // Cached on first read. Filters added afterwards do not change the result.
                isDependOnVariables = DependOnVariables.Any();
            }

            return isDependOnVariables.Value;
        }
    }

    /// <summary>
    /// Ищем список переменных, от которых зависит данная переменная
    /// </summary>
    public override ISet<XmlQualifiedName> DependOnVariables {
        get {
            // Computed once and cached. Both this set and IsDependOnVariables reflect the filters
            // as they were at first access.
            if (dependOnVariables == null) {
                ISet<XmlQualifiedName> dependOnVariables = new HashSet<XmlQualifiedName>();
                foreach (var filter in Filters) {
                    dependOnVariables.UnionWith(filter.DependOnVariables);
                    // Может быть такая ситуация в тестах VariableSet-Edgar/0063, что поле aspectModel, targetDocumentSchemaRef "зависит" от name, так как они указаны в одном filter
                    // При этом, в фильтре на стоит переменная, чтобы получить name, в этом тесте достается из target.xml - значение информации из самой переменной, а не значение в шаблоне
                    // Помечено соответсвующим комментарием: "так как они указаны в одном filter"
                    dependOnVariables.Remove(this.Name);
                }

                this.dependOnVariables = dependOnVariables;
            }

            return dependOnVariables;
        }
    }
}
