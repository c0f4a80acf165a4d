/*
 * Keeps facts whose concept data type matches a configured type. The type is given either as a
 * fixed QName or as an XPath expression, and is resolved once on the first EvaluateFilter call and
 * reused afterwards. In strict mode the exact type QName is compared. Otherwise both sides are
 * mapped to ConceptDataTypeEnum and those values are compared. IsComplement inverts the test, and
 * items that are not Fact are dropped in every branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;

using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters
{
    public class ConceptDataTypeFilter : ConceptCoverFilter
    {
        private QNameModel typeQnameModel;
        private XmlQualifiedName type;
        private ConceptDataTypeEnum conceptDataType;

        private bool strict;
        /// <summary>
        /// Guards Init so the type is resolved at most once per instance. Until then, Type and
        /// ConceptDataType return their default values.
        /// </summary>
        private bool wasInitialized = false;

        public ConceptDataTypeFilter(ITaxonomyXBRL taxonomy, conceptDataType filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
            : base(taxonomy, resource, arc, link, parent)
        {
            typeQnameModel = new QNameModel(filterResource.type);
            strict = filterResource.strict;
        }

        public QNameModel TypeQnameModel
        {
            get
            {
                return typeQnameModel;
            }
        }

        public XmlQualifiedName Type { get => type; }
        public ConceptDataTypeEnum ConceptDataType { get => conceptDataType; }
        public bool IsStrict => strict;

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptDataType filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new ConceptDataTypeFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        void Init(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            if (!wasInitialized)
            {
                var qnameModel = TypeQnameModel;
                // A fixed QName takes precedence; the expression is consulted only when no QName
                // is present.
                if (qnameModel.Qname != null)
                {
                    type = qnameModel.Qname;
                }
                else
                {
                    if (!string.IsNullOrEmpty(qnameModel.QnameExpression))
                    {
                        string exp = qnameModel.QnameExpression;
                        // Evaluated with an empty variable list against the instance document
                        // node, so the expression cannot use the variable set's variables.
                        type = xpath2ExpressionEvaluator.EvaluateExpression(exp, new List<IExpressionVariable>(), xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetXmlQName();
                    }
                }

                // Computed once here from the resolved type and used only by the non-strict
                // branch.
                conceptDataType = type.GetConceptDataType();
                this.wasInitialized = true;
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            Init(xpath2ExpressionEvaluator);
            if (strict)
            {
                if (!IsComplement)
                {
                    // Strict match compares the fact's exact data type QName with the resolved
                    // type.
                    return itemList.Where(p => p is Fact && ((Fact)p).ConceptExactDataType.Equals(this.Type)).ToList();
                }
                else
                {
                    // Because the `p is Fact` test applies here too, the complement is not the
                    // full inverse of the matching list: non-Fact items appear in neither result.
                    return itemList.Where(p => p is Fact && !((Fact)p).ConceptExactDataType.Equals(this.Type)).ToList();
                }
            }
            else
            {

                if (!IsComplement)
                {
                    // Non-strict match compares categories. Two different type QNames that map to
                    // the same ConceptDataTypeEnum value both pass.
                    return itemList.Where(p => p is Fact && ((Fact)p).ConceptExactDataType.GetConceptDataType().Equals(this.ConceptDataType)).ToList();
                }
                else
                {
                    return itemList.Where(p => p is Fact && !((Fact)p).ConceptExactDataType.GetConceptDataType().Equals(this.ConceptDataType)).ToList();
                }
            }
        }
    }
}
