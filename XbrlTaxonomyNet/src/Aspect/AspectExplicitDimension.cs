/*
 * Explicit dimension aspect that is either omitted or fixed to a member, given as a QName or a
 * QName expression held in a QnameModel. It is built from parsed formula XML, or directly from a
 * dimension, a member and an optional table node and link role. Value yields the member QName as
 * one text node, and null when the dimension is omitted or no member is set. Labels joins each
 * dimension label with the member's first label, and both are read through the inherited role
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XbrlTaxonomyNet.XML;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectExplicitDimension : AspectDimension
    {
        public bool Omit { get; private set; }

        public QnameModel QnameModel { get; private set; }

        public override XmlNode[] Value
        {
            get
            {
                if (Omit)
                {
                    return null;
                }

                // A dimension parsed from an item of neither kind has no QnameModel and no value.
                if (QnameModel?.Qname != null)
                {
                    XmlDocument document = new();
                    XmlText text = document.CreateTextNode(QnameModel.Qname.ToString());

                    return new XmlNode[] { text };
                }
                else if (QnameModel?.QnameExpression != null && !QnameModel.QnameExpression.Equals(string.Empty))
                {
                    throw new NotImplementedException("SMAspectExplicitDimension QnameExpression");
                }
                else
                {
                    return null;
                }
            }
        }

        public override IList<string> Labels
        {
            get
            {
                if (Dimension != null)
                {
                    IConcept element = Taxonomy.Taxonomy.GetConceptByQname(Dimension);
                    // Dimension labels come first; the member part is appended only when the
                    // dimension is not omitted, a member QName is present and the member has at
                    // least one label.
                    IList<string> label = GetConceptLabels(element.href);
                    if (!Omit)
                    {
                        List<string> newList = new List<string>();
                        if (QnameModel?.Qname != null && !QnameModel.Qname.Equals(string.Empty))
                        {
                            IConcept elementValue = Taxonomy.Taxonomy.GetConceptByQname(QnameModel.Qname);
                            IList<string> labelValue = GetConceptLabels(elementValue.href);
                            if (labelValue.Count > 0)
                            {
                                foreach (string label1 in label)
                                {
                                    // Example: dimension labels "Country" and "Land" with the
                                    // member's first label "France" give "Country - France" and
                                    // "Land - France"; only the member's first label is used.
                                    newList.Add(label1 + " - " + labelValue[0]);
                                }
                                label = newList;
                            }
                        }
                    }
                    return label;
                }
                else
                {
                    return base.Labels;
                }
            }
        }

        protected AspectExplicitDimension(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.explicitDimension aspect)
            : base(taxonomy, aspect)
        {
            // The item decides the state: an omit element sets Omit, a qnamemodel fills
            // QnameModel, and any other item leaves both unset, so Value returns null.
            if (aspect.Item is XML.xbrl_org_2008_formula.explicitDimensionOmit)
            {
                Omit = true;
            }
            else if (aspect.Item is XML.xbrl_org_2008_formula.qnamemodel)
            {
                XML.xbrl_org_2008_formula.qnamemodel model = (XML.xbrl_org_2008_formula.qnamemodel)aspect.Item;
                QnameModel = new QnameModel(model);
            }
        }

        public AspectExplicitDimension(IInformationProvider taxonomy, XmlQualifiedName dimension, bool omit, XmlQualifiedName qname, string xpathExpression)
            : base(taxonomy, dimension)
        {
            Omit = omit;
            // When the dimension is omitted, the qname and the expression are dropped and
            // QnameModel stays null.
            if (!omit)
            {
                QnameModel = new QnameModel(qname, xpathExpression);
            }
        }

        public AspectExplicitDimension(IInformationProvider taxonomy, XmlQualifiedName dimension, bool omit, XmlQualifiedName qname, string xpathExpression, IParentChild parentNode, string targetRole = null)
            : this(taxonomy, dimension, omit, qname, xpathExpression)
        {
            // ParentNode and TargetRole only affect which link role GetConceptLabels reads labels
            // from.
            ParentNode = parentNode;
            TargetRole = targetRole;
        }

        public static AspectExplicitDimension Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.explicitDimension aspect)
        {
            return new AspectExplicitDimension(taxonomy, aspect);
        }
    }
}
