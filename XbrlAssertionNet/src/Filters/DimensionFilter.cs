/*
 * Shared base for the typed and explicit dimension filters. It holds the filter's dimension either
 * as a literal qualified name or as an expression. A literal dimension is fixed at construction.
 * EvaluateFilter resolves an expression that does not depend on fact variables, and GetDimension
 * evaluates one that does, once for each set of variable values. The include set follows the
 * resolved dimension and is reported only when the filter covers its aspect, and the static
 * factories return the concrete subclass for each XML resource kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters
{
    public abstract class DimensionFilter : DimensionsCoverFilter
    {
        private readonly DimensionModel dimensionModel;
        private XmlQualifiedName dimension;
        /// <summary>
        /// This filter never excludes a dimension; the set is empty and immutable.
        /// </summary>
        private readonly ISet<XmlQualifiedName> aspectExcludeDimension = ImmutableHashSet<XmlQualifiedName>.Empty;
        /// <summary>
        /// Holds at most the one resolved dimension. It is filled at construction or by the first
        /// EvaluateFilter call that resolves the expression.
        /// </summary>
        private readonly HashSet<XmlQualifiedName> aspectIncludeDimension = new HashSet<XmlQualifiedName>();

        public DimensionFilter(ITaxonomyXBRL taxonomy, dimensionmodel dimModel, Resource resource, Arc arc,
            XbrlTaxonomyNet.Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            dimensionModel = new DimensionModel(dimModel);
            dimension = dimensionModel.Qname;
            if (dimension != null)
            {
                aspectIncludeDimension.Add(dimension);
            }

        }

        /// <summary>
        /// Возвращает измерения
        /// </summary>
        public XmlQualifiedName Dimension
        {
            get
            {
                return dimension;
            }
        }

        /// <summary>
        /// Набор измерений которые исключаются фильтром
        /// </summary>
        public override ISet<XmlQualifiedName> AspectExcludeDimension
        {
            get
            {
                return aspectExcludeDimension;
            }
        }

        /// <summary>
        /// Набор измерений которые включаются фильтром
        /// </summary>
        public override ISet<XmlQualifiedName> AspectIncludeDimension
        {
            get
            {
                if (IsCover)
                {
                    // Returns an immutable copy, so callers cannot change the stored set.
                    return ImmutableHashSet.ToImmutableHashSet(aspectIncludeDimension);
                }
                return ImmutableHashSet<XmlQualifiedName>.Empty;
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, 
            IList<IFactItem> itemList)
        {
            // Only resolves the dimension and returns the list unchanged, removing no fact. The
            // null check on Dimension means the expression is evaluated once, unless it yields
            // null; in that case later calls evaluate it again.
            if (Dimension == null && !string.IsNullOrEmpty(dimensionModel.QnameExpression) && !IsDependOnFactVariables)
            {
                // Evaluated with an empty variable list, with the instance document's root node as
                // context.
                XPath2Value dimValue = xpath2ExpressionEvaluator.EvaluateExpression(dimensionModel.QnameExpression, 
                    new List<IExpressionVariable>(), xpath2ExpressionEvaluator.InstanceDocument.XdmNode);
                dimension = dimValue.GetXmlQName();
                if (dimension != null)
                {
                    aspectIncludeDimension.Add(dimension);
                }
            }
            return itemList;
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, typedDimension filterResource, Resource resource, Arc arc, 
            XbrlTaxonomyNet.Link link, IParentChild parent)
        {
            return new TypedDimensionFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, explicitDimension filterResource, Resource resource, 
            Arc arc, XbrlTaxonomyNet.Link link, IParentChild parent)
        {
            return new ExplicitDimensionFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public override ISet<XmlQualifiedName> DependOnVariables
        {
            get
            {
                // Adds the expression's variables to the base set on every read, then returns the
                // base set.
                if (dimensionModel != null && !string.IsNullOrEmpty(dimensionModel.QnameExpression))
                {
                    AddDependOnVariables(Taxonomy.NamespaceManager.GetVaribles(dimensionModel.QnameExpression));
                }
                return base.DependOnVariables;
            }
        }

        /// <summary>
        /// Проверяет указанное измерение для заданного факта
        /// </summary>
        /// <param name="fact"></param>
        /// <returns></returns>
        protected bool IsFactDimensionExist(Fact fact)
        {
            return IsFactDimensionExist(fact, Dimension);
        }

        protected bool IsFactDimensionExist(Fact fact, XmlQualifiedName dimension)
        {
            // True when any dimension member in the fact's context names the given dimension.
            return fact.Context.DimensionMembers.Any(m => dimension.Equals(m.Dimension));
        }

        protected XmlQualifiedName GetDimension(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, 
            IList<IExpressionVariable> variables)
        {
            // A literal or already resolved dimension is returned first. Otherwise an expression
            // that depends on fact variables is evaluated with the supplied variables on every
            // call, and the result is not stored; in all other cases the method returns null.
            if (dimension != null)
            {
                return dimension;
            }
            else
            {
                if (!string.IsNullOrEmpty(dimensionModel.QnameExpression) && IsDependOnFactVariables)
                {
                    ISet<XmlQualifiedName> dependOnVariables = 
                        xpath2ExpressionEvaluator.NamespaceManager.GetVaribles(dimensionModel.QnameExpression);
                    var varVals = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, Taxonomy, 
                        xpath2ExpressionEvaluator.InstanceDocument, dependOnVariables,
                        variables, false);
                    return xpath2ExpressionEvaluator.EvaluateExpression(dimensionModel.QnameExpression, varVals,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
                }
                else
                {
                    return null;
                }
            }
        }

    }

}
