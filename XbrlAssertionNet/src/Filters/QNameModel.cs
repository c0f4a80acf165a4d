/*
 * Holds a qualified name given either literally or as an expression still to be evaluated, and
 * normalises the equivalent qnamemodel types generated for the concept, tuple, unit and formula
 * schemas. Each constructor sets exactly one of Qname or QnameExpression and leaves the other
 * null, so callers must check which one is present. Input that yields neither throws an
 * ArgumentException.
 */
using System;
using System.Xml;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_formula;
using XbrlTaxonomyNet.XML.xbrl_org_2008_tuple_filter;
using XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter;

namespace XbrlAssertionNet.Filters
{
    public class QNameModel
    {
        /// <summary>
        /// Both fields are assigned only in the constructors and never reassigned afterwards.
        /// </summary>
        private XmlQualifiedName qname;
        private string qnameExpression;

        public XmlQualifiedName Qname => qname;

        public string QnameExpression => qnameExpression;

        /// <summary>
        /// Item carries the choice between a literal QName and an expression string; a null Item,
        /// or one of any other type, throws. The three constructors below apply the same rule to
        /// their own generated types.
        /// </summary>
        public QNameModel(XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter.qnamemodel model)
        {
            if (model.Item is not null)
            {
                if (model.Item is XmlQualifiedName qName)
                {
                    qname = qName;
                    return;
                }
                else if (model.Item is string expression)
                {
                    // An empty string is accepted here, unlike in the two-argument constructor
                    // below.
                    qnameExpression = expression;
                    return;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            throw new ArgumentException();
        }

        public QNameModel(XbrlTaxonomyNet.XML.xbrl_org_2008_tuple_filter.qnamemodel model)
        {
            if (model.Item is not null)
            {
                if (model.Item is XmlQualifiedName qName)
                {
                    qname = qName;
                    return;
                }
                else if (model.Item is string expression)
                {
                    qnameExpression = expression;
                    return;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            throw new ArgumentException();
        }

        public QNameModel(XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter.qnamemodel model)
        {
            if (model.Item is not null)
            {
                if (model.Item is XmlQualifiedName qName)
                {
                    qname = qName;
                    return;
                }
                else if (model.Item is string expression)
                {
                    qnameExpression = expression;
                    return;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            throw new ArgumentException();
        }

        public QNameModel(XbrlTaxonomyNet.XML.xbrl_org_2008_formula.qnamemodel model)
        {
            if (model.Item is not null)
            {
                if (model.Item is XmlQualifiedName qName)
                {
                    qname = qName;
                    return;
                }
                else if (model.Item is string expression)
                {
                    qnameExpression = expression;
                    return;
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// When both arguments are given, the QName wins and the expression is ignored. A null
        /// QName with a null or empty expression throws an ArgumentException whose message is the
        /// class name.
        /// </summary>
        public QNameModel(XmlQualifiedName qname, string qnameExpression)
        {
            if (qname != null)
            {
                this.qname = qname;
            }
            else if (!string.IsNullOrEmpty(qnameExpression))
            {
                this.qnameExpression = qnameExpression;
            }
            else
            {
                throw new ArgumentException("QNameModel");
            }
        }
    }
}
