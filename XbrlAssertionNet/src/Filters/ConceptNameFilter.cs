/*
 * Keeps facts whose concept QName is in a set of names taken from the filter resource. Fixed
 * QNames are added at construction. Names given as XPath expressions are evaluated on the first
 * EvaluateFilter call, using the values of the variables they reference from the owning variable
 * set, and are added to the same set. From then on the set is reused, even if variable values
 * change later. IsComplement inverts membership, and non-Fact items are dropped either way.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;

using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Utilities;
using XbrlAssertionNet.Instance;

using XPath2ExpressionNet;
using System.Linq;

namespace XbrlAssertionNet.Filters
{
    public class ConceptNameFilter : ConceptCoverFilter
    {
        /// <summary>
        /// Holds every concept entry, whether it has a fixed QName or an expression.
        /// </summary>
        private List<QNameModel> conceptQnameModels = new List<QNameModel>();
        /// <summary>
        /// A set, so a name that is listed twice or produced by several expressions is stored once.
        /// </summary>
        private HashSet<XmlQualifiedName> conceptQnames = new HashSet<XmlQualifiedName>();
        private bool qnameExpresionsInicialised = false;

        public ConceptNameFilter(ITaxonomyXBRL taxonomy, conceptName filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            if (filterResource.concept != null)
            {
                foreach (var concept in filterResource.concept)
                {
                    conceptQnameModels.Add(new QNameModel(concept));
                } 
                initConceptQnames();
            } else
            {
                // A resource with no concept list is rejected at construction.
                throw new ArgumentException();
            }
        }

        private void initConceptQnames()
        {
            foreach (var conceptQname in conceptQnameModels)
            {
                // Entries that carry only an expression have a null Qname and are skipped here;
                // they are handled in InitConceptQnamesExpressions.
                var qnameEstremite = conceptQname.Qname;
                if (qnameEstremite != null)
                {
                    conceptQnames.Add(qnameEstremite);
                }
            }
        }

        private void InitConceptQnamesExpressions(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            foreach (var conceptQname in conceptQnameModels)
            {
                var qnameExpression = conceptQname.QnameExpression;
                if (!string.IsNullOrEmpty(qnameExpression))
                {
                    
                    // Collects the variable names referenced by the expression, so only those are
                    // fetched from the variable set.
                    ISet<XmlQualifiedName> variables = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, qnameExpression);
                    // Requires VariableSet to be available, which is true only once the filter
                    // belongs to a variable set and is evaluated through it.
                    List<IExpressionVariable> usedVariables = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variables, new List<IExpressionVariable>(), false);
                    var qnameEstremite = xpath2ExpressionEvaluator.EvaluateExpression(qnameExpression, usedVariables, xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
                    // An expression that yields no QName adds nothing to the set.
                    if (qnameEstremite != null)
                    {
                        conceptQnames.Add(qnameEstremite);
                    }
                }
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            // The flag is set only after all expressions succeed. If one throws, the next call
            // retries them all; names added before the failure stay, and the set removes
            // duplicates.
            if (!qnameExpresionsInicialised)
            {
                InitConceptQnamesExpressions(xpath2ExpressionEvaluator);
                qnameExpresionsInicialised = true;
            }
            if (!IsComplement)
            {
                return itemList.Where(p => p is Fact && this.ConceptQnames.Contains(((Fact)p).Qname)).ToList();
            }
            else
            {
                return itemList.Where(p => p is Fact && !this.ConceptQnames.Contains(((Fact)p).Qname)).ToList();
            }
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptName filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new ConceptNameFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public IList<QNameModel> ConceptQnameModels { get => conceptQnameModels; }
        /// <summary>
        /// Returns the live set, which grows on the first evaluation.
        /// </summary>
        public ISet<XmlQualifiedName> ConceptQnames { get => conceptQnames; }
    }
}
