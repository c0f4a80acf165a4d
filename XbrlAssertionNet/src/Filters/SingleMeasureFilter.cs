/*
 * Keeps numeric facts whose unit measure equals a QName obtained by evaluating an XPath expression
 * against the instance document, or differs from it when complemented. On the first EvaluateFilter
 * call, the helper walks conceptQnameModels, resolving each expression to a QName, and leaves the
 * expression field holding the last model's QnameExpression. Every call then re-evaluates that
 * expression to refresh measure before filtering. Measure and Expression expose those cached
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter;

namespace XbrlAssertionNet.Filters
{
    public class SingleMeasureFilter : UnitCoverFilter
    {
        private XmlQualifiedName measure;
        private string expression;
        private readonly List<QNameModel> conceptQnameModels = new List<QNameModel>();

        /// <summary>
        /// Guards the one-time pass over conceptQnameModels. It is set only after the pass, so an
        /// exception there leaves it false and the pass runs again on the next call.
        /// </summary>
        private bool qnameExpresionsInicialised = false;

        /// <summary>
        /// A set, so several models that resolve to the same QName are stored once.
        /// </summary>
        private readonly HashSet<XmlQualifiedName> conceptQnames = new HashSet<XmlQualifiedName>();

        public SingleMeasureFilter(ITaxonomyXBRL taxonomy, singleMeasure filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
        }

        private void initConceptQnamesExpressions(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            foreach (QNameModel qNameModel in conceptQnameModels)
            {
                expression = qNameModel.QnameExpression;
                if (!string.IsNullOrEmpty(expression))
                {
                    // Evaluated with no variables and the instance document node as context; null
                    // results are not added.
                    XmlQualifiedName resolvedQname = xpath2ExpressionEvaluator.EvaluateExpression(expression, new List<XPath2ExpressionNet.IExpressionVariable>(), xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
                    if (resolvedQname != null)
                    {
                        conceptQnames.Add(resolvedQname);
                    }
                }
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (!qnameExpresionsInicialised)
            {
                initConceptQnamesExpressions(xpath2ExpressionEvaluator);
                qnameExpresionsInicialised = true;
            }

            measure = xpath2ExpressionEvaluator.EvaluateExpression(expression, new List<XPath2ExpressionNet.IExpressionVariable>(), xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();

            if (!IsComplement)
            {
                return itemList.Where(p =>
                    {
                        if (p is Fact fact)
                        {
                            // Non-numeric facts fail in both branches, so a complemented filter
                            // keeps only numeric facts with a different measure, not everything
                            // the plain filter drops.
                            return measure.Equals(fact.Unit.Measure) && fact.IsNumeric;
                        }
                        return false;
                    }).ToList();
            }
            else
            {
                return itemList.Where(p =>
                     {
                        if (p is Fact fact)
                        {
                            return !measure.Equals(fact.Unit.Measure) && fact.IsNumeric;
                        }
                        return false;
                    }).ToList();
            }
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, singleMeasure filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new SingleMeasureFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public XmlQualifiedName Measure => measure;

        public string Expression => expression;
    }
}
