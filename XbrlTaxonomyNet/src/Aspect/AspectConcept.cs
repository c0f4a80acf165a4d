/*
 * Concept aspect whose value is either a fixed QName or a QName expression taken from the parsed
 * formula item. The constructor stores exactly one of the two: the qualified name when the item is
 * one, otherwise the item's string form. Value and Labels branch on which one is set. With a
 * QName, the labels come from the taxonomy concept found by that name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectConcept : Aspect
    {
        public override string Name
        {
            get
            {
                return "concept";
            }
        }

        public override XmlNode[] Value
        {
            get
            {
                if (Qname != null)
                {
                    List<XmlNode> retVal = new();
                    // A fresh XmlDocument owns the text node, so a caller must import the node
                    // before appending it to another document.
                    XmlDocument document = new();
                    XmlText text = document.CreateTextNode(Qname.ToString());

                    retVal.Add(text);

                    return retVal.ToArray();
                }
                else if (QnameExpression != null)
                {
                    throw new NotImplementedException("QnameExpression");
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
                if (Qname != null)
                {
                    // Labels are looked up through the concept's href, not its name, and this
                    // lookup takes no link role, unlike the dimension labels.
                    IConcept element = Taxonomy.Taxonomy.GetConceptByQname(Qname);
                    return Taxonomy.Taxonomy.GetConceptLabelByHref(element.href);
                }
                else if (QnameExpression != null)
                {
                    throw new NotImplementedException("QnameExpression");
                }
                else
                {
                    return base.Labels;
                }
            }
        }

        public XmlQualifiedName Qname { get; private set; }
        public string QnameExpression { get; private set; }

        protected AspectConcept(IInformationProvider taxonomy, object item)
            : base(taxonomy)
        {
            XmlQualifiedName qname = item as XmlQualifiedName;
            if (qname != null)
            {
                Qname = qname;
            }
            else
            {
                QnameExpression = item.ToString();
            }
        }

        public static AspectConcept Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectConcept aspect)
        {
            return new AspectConcept(taxonomy, aspect.Item);
        }
    }
}
