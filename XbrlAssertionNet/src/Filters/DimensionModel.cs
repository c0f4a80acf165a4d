/*
 * Holds a dimension reference either as a literal qualified name or as XPath expression text;
 * these constructors never set both. Two constructors read the equivalent item from two XML schema
 * types and choose by the item's runtime type, and the third takes the values directly. Each
 * constructor throws ArgumentException when no usable value is present.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace XbrlAssertionNet.Filters
{
    public class DimensionModel
    {
        private XmlQualifiedName qname;
        private string qnameExpression;

        /// <summary>
        /// qname
        /// </summary>
        public XmlQualifiedName Qname
        {
            get
            {
                return qname;
            }
        }

        /// <summary>
        /// qnameExpression
        /// </summary>
        public string QnameExpression
        {
            get
            {
                return qnameExpression;
            }
        }

        public DimensionModel(XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.dimensionmodel dimModel)
        {
            // A null item, or one that is neither a qualified name nor a string, throws.
            if (dimModel.Item != null)
            {
                if (dimModel.Item is XmlQualifiedName)
                {
                    this.qname = dimModel.Item as XmlQualifiedName;
                }
                else if (dimModel.Item is string)
                {
                    this.qnameExpression = dimModel.Item as string;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public DimensionModel(XbrlTaxonomyNet.XML.xbrl_org_2010_aspect_cover_filter.dimensionmodel dimModel)
        {
            if (dimModel.Item !=null)
            {
                if(dimModel.Item is XmlQualifiedName)
                {
                    qname = dimModel.Item as XmlQualifiedName;
                } else if(dimModel.Item is string)
                {
                    qnameExpression = dimModel.Item as string;
                } else
                {
                    throw new ArgumentException();
                }
            } else
            {
                throw new ArgumentException();
            }
        }

        public DimensionModel(XmlQualifiedName qname, string qnameExpression)
        {
            // When both values are given, the qualified name wins and the expression is dropped.
            // With no name and a null or empty expression, the constructor throws.
            if(qname != null)
            {
                this.qname = qname;
            } else if (!string.IsNullOrEmpty(qnameExpression))
            {
                this.qnameExpression = qnameExpression;
            } else
            {
                throw new ArgumentException("DimensionModel");
            }
        }
    }
}
