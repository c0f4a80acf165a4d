/*
 * Base for dimension filters. It turns the dimension reference of a filter resource into a
 * DimensionModel that holds either a fixed qname or a qname expression. Subclasses decide how an
 * aspect is matched against it.
 */
using System;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlTaxonomyNet.Filters;

public class DimensionFilter : Filter
    {
        protected DimensionFilter(TaxonomyXBRL taxonomy, XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype resource, XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.dimensionmodel dimension) : base(taxonomy, resource)
        {
            Dimension = new DimensionModel(dimension);
        }

        public DimensionModel Dimension { get; set; }
    }

    public class DimensionModel
    {
        public System.Xml.XmlQualifiedName Qname { get; private set; }
        public string QnameExpression { get; private set; }

        public DimensionModel(XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.dimensionmodel model)
        {
            // A qname item is kept as Qname. Any other non-null item is kept in string form as
            // QnameExpression. A null item throws ArgumentNullException.
            if (model.Item is System.Xml.XmlQualifiedName qname)
            {
                Qname = qname;
            }
            else if (model.Item != null)
            {
                QnameExpression = model.Item.ToString();
            }
            else throw new ArgumentNullException();
        }

        /// <summary>
        /// qname takes precedence. A null qname together with a null or empty expression throws
        /// ArgumentNullException.
        /// </summary>
        public DimensionModel(System.Xml.XmlQualifiedName qname, string qnameExpression, string variable)
        {
            if (qname != null)
            {
                Qname = qname;
            }
            else if (qnameExpression != null && qnameExpression != string.Empty)
            {
                QnameExpression = qnameExpression;
            }
            else throw new ArgumentNullException();
        }
    }
