/*
 * Turns a formula explicitDimension element into an aspect rule holding its source, dimension,
 * member and omit values, then registers it with the FormulaXBRL's explicit-dimension list.
 */
using System;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Formula.Aspects
{
    public class ExplicitDimensionAspect : DimensionAspect
    {
        private XElement element;

        private string member;

        private string omit;

        internal XElement Element { get { return element; } set { element = value; } }

        internal string Member { get { return member; } set { member = value; } }

        internal string Omit { get { return omit; } set { omit = value; } }

        public ExplicitDimensionAspect(XElement explicitDimensionAspect, FormulaXBRL formulaXbrl)
        {
            XNamespace formulaNs = "http://xbrl.org/2008/formula";

            Element = explicitDimensionAspect;
            
            XElement parent = explicitDimensionAspect.Parent;

            // A source on the enclosing element serves as a default, and the element's own source
            // attribute, read next, overrides it, so this order matters; the element must have a
            // parent.
            if (parent.Attribute("source") != null)
            {
                this.Source = parent.Attribute("source").Value;
            }

            if(explicitDimensionAspect.Attribute("source") != null)
            {
                this.Source = explicitDimensionAspect.Attribute("source").Value;
            }

            if(explicitDimensionAspect.Attribute("dimension") != null)
            {
                this.Dimension = explicitDimensionAspect.Attribute("dimension").Value;
            }

            XElement memberElement = explicitDimensionAspect.Element(formulaNs + "member");

            if(memberElement != null)
            {
                XElement memberQNameElement = memberElement.Element(formulaNs + "qname");
                if(memberQNameElement != null)
                {
                    // A literal QName is wrapped in single quotes, e.g. my:Product becomes
                    // 'my:Product', while an expression is kept as its raw text.
                    Member = "'" + memberQNameElement.Value + "'";
                }

                XElement memberQNameExpressionElement = memberElement.Element(formulaNs + "qnameExpression");
                // Checked after the qname, so if both children exist the expression wins.
                if(memberQNameExpressionElement != null)
                {
                    Member = memberQNameExpressionElement.Value;
                }
            }

            XElement omitElement = explicitDimensionAspect.Element(formulaNs + "omit");
            if(omitElement != null)
            {
                // The local name is always "omit" here, so Omit works as a flag: "omit" when the
                // child exists, null otherwise.
                Omit = omitElement.Name.LocalName;
            }
            
            
            formulaXbrl.ExplicitDimensionAspectFormulas.Add(this);

        }

    }

}
