/*
 * Reads an aspect-cover resource and sorts its items into a set of covered aspects plus two lists
 * of dimension models, one included and one excluded. Nothing is resolved at construction. The
 * first EvaluateFilter call runs init, which turns each dimension model into a qualified name:
 * either its literal name, or the result of evaluating its XPath expression against the instance
 * document. From those names init derives whether dimensions are covered and whether every
 * dimension is. DependOnVariables separately reports the variables referenced by the dimension
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2010_aspect_cover_filter;

namespace XbrlAssertionNet.Filters;

    /// <summary>
    /// Declares which aspects a variable covers; it never removes facts and only resolves dimension
    /// names on first evaluation.
    /// </summary>
    public class AspectCoverFilter : Filter, IDimensionsCovered, IAspectsCovered
    {
        /// <summary>
        /// Models from dimension items, in document order; init resolves them into
        /// aspectIncludeDimension.
        /// </summary>
        private readonly IList<DimensionModel> dimension = new List<DimensionModel>();
        /// <summary>
        /// Models from excludeDimension items; init resolves them into aspectExcludeDimension.
        /// </summary>
        private readonly IList<DimensionModel> excludeDimension = new List<DimensionModel>();
        /// <summary>
        /// Stays null until DependOnVariables is first read, so null marks the cache as not yet
        /// filled.
        /// </summary>
        private ISet<XmlQualifiedName> dependOnVariable;
        /// <summary>
        /// Becomes true only in init, when dimensions are covered but neither name set has entries.
        /// </summary>
        private bool aspectIncludeAllDimensions;
        private bool wasInitialized;

        public AspectCoverFilter(ITaxonomyXBRL taxonomy, aspectCover filterResource, Resource resource, Arc arc,
            Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            // A filter with no items fails at construction.
            if (filterResource.Items == null) throw new ArgumentException();

            // Items and ItemsElementName are parallel arrays. Both dimension kinds carry the same
            // dimensionmodel type, so the element name at the same index is what tells them apart.
            for (var i = 0; i < filterResource.Items.Length; i++)
            {
                var item = filterResource.Items[i];
                var itemElement = filterResource.ItemsElementName[i];
                // Aspect items are recognised by type alone, before any element name is checked.
                if (item is aspectCoverAspect itemAspectCoverAspect)
                {
                    // An aspect that does not map to the enum by name fails construction.
                    if (Enum.TryParse<AspectCoverAspectEnum>(itemAspectCoverAspect.ToString(),
                            out var aspectCoverAspectEnum))
                        aspectsCovered.Add(Enum.Parse<AspectCoverAspectEnum>(itemAspectCoverAspect.ToString()!));
                    else
                        throw new ArgumentException();
                }
                else if (itemElement == ItemsChoiceType.excludeDimension &&
                         item is dimensionmodel dimensionmodel1)
                {
                    excludeDimension.Add(new DimensionModel(dimensionmodel1));
                }
                else if (itemElement == ItemsChoiceType.dimension &&
                         item is dimensionmodel dimensionmodel)
                {
                    dimension.Add(new DimensionModel(dimensionmodel));
                }
                else
                {
                    // Any other pairing, such as a dimensionmodel under another element name,
                    // rejects the whole resource.
                    throw new ArgumentException();
                }
            }
        }

        public IList<DimensionModel> Dimension => dimension;

        public IList<DimensionModel> ExcludeDimension => excludeDimension;

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, aspectCover filterResource, Resource resource,
            Arc arc, Link link, IParentChild parent)
        {
            return new AspectCoverFilter(taxonomy, filterResource, resource, arc, link, parent);
        }


        /// <summary>
        /// Filled from aspect items at construction; init may add dimensions later. Being a set, a
        /// repeated aspect is kept once.
        /// </summary>
        private readonly ISet<AspectCoverAspectEnum> aspectsCovered = new HashSet<AspectCoverAspectEnum>();

        public ISet<AspectCoverAspectEnum> AspectsCovered => aspectsCovered;

        /// <summary>
        /// Empty until init runs.
        /// </summary>
        private readonly ISet<XmlQualifiedName> aspectExcludeDimension =
            new HashSet<XmlQualifiedName>();

        public ISet<XmlQualifiedName> AspectExcludeDimension => aspectExcludeDimension;

        private readonly ISet<XmlQualifiedName> aspectIncludeDimension =
            new HashSet<XmlQualifiedName>();

        public ISet<XmlQualifiedName> AspectIncludeDimension => aspectIncludeDimension;

        /// <summary>
        /// Reads false before the first evaluation, whatever the resource declares.
        /// </summary>
        public bool IsAspectIncludeAllDimensions => aspectIncludeAllDimensions;


        /// <summary>
        /// Variables are gathered once from the dimension expressions and the result is cached;
        /// later changes to the dimension lists are not reflected.
        /// </summary>
        public override ISet<XmlQualifiedName> DependOnVariables
        {
            get
            {
                if (dependOnVariable == null)
                {
                    // Only models with a non-empty expression contribute; a model given only a
                    // literal name adds no variables. ToList is needed because ForEach is a List
                    // method.
                    dimension.Where(p => !string.IsNullOrEmpty(p.QnameExpression)).ToList()
                        .ForEach(p => AddDependOnVariables(
                            Utils.GetVaribles(Taxonomy.NamespaceManager, p.QnameExpression)));
                    excludeDimension.Where(p => !string.IsNullOrEmpty(p.QnameExpression)).ToList()
                        .ForEach(p => AddDependOnVariables(
                            Utils.GetVaribles(Taxonomy.NamespaceManager, p.QnameExpression)));
                    // Read after the adds so that the cached set includes the expression
                    // variables.
                    dependOnVariable = base.DependOnVariables;
                }

                return dependOnVariable;
            }
        }


        /// <summary>
        /// Dimension names are resolved at most once per filter, using the first evaluator passed
        /// in.
        /// </summary>
        public void init(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            // Example: aspects {concept} plus one exclude dimension resolving to d:X give excludes
            // {d:X}, add dimensions, and leave all-dimensions false. With only the dimensions
            // aspect and no lists, all-dimensions becomes true.
            if (!wasInitialized)
            {
                // Each resolution gets a fresh empty variable list, so expression variables are
                // bound only through VariableSet inside GetQName.
                foreach (var dimensionModel in dimension)
                    aspectIncludeDimension.Add(GetQName(xpath2ExpressionEvaluator, dimensionModel,
                        new List<XPath2ExpressionNet.IExpressionVariable>()));

                foreach (var dimensionModel in excludeDimension)
                    aspectExcludeDimension.Add(GetQName(xpath2ExpressionEvaluator, dimensionModel,
                        new List<XPath2ExpressionNet.IExpressionVariable>()));

                // Any explicit dimension list implies that the filter covers dimensions.
                if (aspectIncludeDimension.Any() || aspectExcludeDimension.Any())
                    aspectsCovered.Add(AspectCoverAspectEnum.dimensions);

                // Covering dimensions with no include or exclude list means every dimension is
                // covered.
                if (!aspectIncludeDimension.Any()
                    && !aspectExcludeDimension.Any() && aspectsCovered.Contains(AspectCoverAspectEnum.dimensions))
                    aspectIncludeAllDimensions = true;
            }

            // Set outside the check, so every later call, with any evaluator, does nothing.
            wasInitialized = true;
        }


        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            IList<IFactItem> itemList)
        {
            // Evaluation only triggers initialization; the item list is returned unchanged.
            init(xpath2ExpressionEvaluator);

            // The same list instance comes back, so callers see no facts removed.
            return itemList;
        }


        /// <summary>
        /// Both init loops call this for each model and store the result directly in a name set.
        /// </summary>
        protected XmlQualifiedName? GetQName(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            DimensionModel dimensionModel,
            List<XPath2ExpressionNet.IExpressionVariable> variables)
        {
            // A literal name takes precedence over an expression.
            if (dimensionModel.Qname != null) return dimensionModel.Qname;

            // An expression is evaluated when present; otherwise
            // null is returned.
            if (!string.IsNullOrEmpty(dimensionModel.QnameExpression))
            {
                // Collects the variable names referenced by the expression, resolving prefixes
                // with the evaluator's namespace manager.
                var varNames = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager,
                    dimensionModel.QnameExpression);
                // Binds values for those names against the instance document. The supplied list is
                // empty when called from init.
                var newVariables = VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, varNames, variables, false);
                // The expression is evaluated with the instance document's node as context, and
                // its single result is converted to a qualified name.
                return xpath2ExpressionEvaluator.EvaluateExpression(dimensionModel.QnameExpression, newVariables,
                    xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
            }

            // Reached when the model has neither a literal name nor an expression.
            return null;
        }
    }
