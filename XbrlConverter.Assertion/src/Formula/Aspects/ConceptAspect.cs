/*
 * Reads a concept aspect from formula XML: its source, plus the concept given either as a fixed
 * qname resolved to a namespace-qualified name or as a qnameExpression kept as normalised text.
 * Both are set when both child elements are present, and neither is evaluated here.
 */
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
using System;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class ConceptAspect : Aspect
    {
        private XName qname;
        public XName Qname
        {
            get
            {
                return this.qname;
            }
            set
            {
                this.qname = value;
            }
        }

        private string qnameExpression;
        public string QnameExpression
        {
            get
            {
                return this.qnameExpression;
            }
            set
            {
                this.qnameExpression = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConceptAspect"/> class.
        /// </summary>
        /// <param name="conceptAspect">The concept aspect.</param>
        /// <param name="parentDocument">The parent document.</param>
        public ConceptAspect(XElement conceptAspect, XbrlDocument parentDocument)
        {
            // The parent's source attribute is read first, and the element's own source attribute,
            // when present, overrides it, so the nearer declaration wins. With neither attribute,
            // Source stays null. The element must have a parent element.
            XElement parentElement = conceptAspect.Parent;
            if (parentElement.Attribute("source") != null)
            {
                this.Source = parentElement.Attribute("source").Value;
            }
            if (conceptAspect.Attribute("source") != null)
            {
                this.Source = conceptAspect.Attribute("source").Value;
            }
            // Child elements are looked up in the formula namespace inherited from Aspect, so
            // children in any other namespace are not seen.
            XElement qnameAspect =
                conceptAspect.Element(this.formula + "qname");
            if (qnameAspect != null)
            {
                string prefix = qnameAspect.Value.GetPrefix();
                string localName = qnameAspect.Value.GetLocalName();
                XNamespace @namespace = "";
                // An unprefixed qname gets no namespace and is not given a default namespace. The
                // prefix is resolved against the qname element and its ancestors, then the document root.
                if (prefix != String.Empty)
                {
                    @namespace = qnameAspect.GetNamespaceOfPrefix(prefix)
                        ?? parentDocument.ThisXDocument.Root.GetNamespaceOfPrefix(prefix);
                }
                // For example, "ex:Assets" with ex bound to a namespace N gives {N}Assets.
                this.Qname = @namespace + localName;
            }
            XElement qnameExpressionAspect =
                 conceptAspect.Element(this.formula + "qnameExpression");
            if (qnameExpressionAspect != null)
            {
                string qnameExpressionVaule = qnameExpressionAspect.Value;
                // Trimming and then collapsing every whitespace run to one space turns "
                // xs:QName(\n   'a') " into "xs:QName( 'a')".
                qnameExpressionVaule = qnameExpressionVaule.TrimEnd().TrimStart();
                qnameExpressionVaule = Regex.Replace(qnameExpressionVaule, @"\s+", " ");
                this.QnameExpression = qnameExpressionVaule;
            }
        }

    }
}
