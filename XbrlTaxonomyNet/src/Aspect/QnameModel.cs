/*
 * Holds a member as either a QName or a QName expression, never both.
 */
using System.Xml;
using XbrlTaxonomyNet.XML;

namespace XbrlTaxonomyNet.Aspect
{
    public class QnameModel
    {
        public XmlQualifiedName Qname { get; private set; }

        public string QnameExpression { get; private set; }

        public QnameModel(XML.xbrl_org_2008_formula.qnamemodel model)
        {
            // A qualified-name item sets Qname; any other item is kept as its string form in
            // QnameExpression.
            XmlQualifiedName qname = model.Item as XmlQualifiedName;
            if (qname != null)
            {
                Qname = qname;
            }
            else
            {
                QnameExpression = model.Item.ToString();
            }
        }

        public QnameModel(XmlQualifiedName qname, string qnameExpression)
        {
            // A non-null qname wins, and the expression is then dropped.
            if (qname != null)
            {
                Qname = qname;
            }
            else
            {
                QnameExpression = qnameExpression;
            }
        }
    }
}
