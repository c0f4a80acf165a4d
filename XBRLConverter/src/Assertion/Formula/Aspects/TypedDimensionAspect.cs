/*
 * Turns a formula typedDimension element into an aspect rule holding its source, dimension, an
 * XPath or literal value and an omit flag, then registers it with the FormulaXBRL's
 * typed-dimension list.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Formula.Aspects
{
    public class TypedDimensionAspect : DimensionAspect
    {
        private XElement element;

        private string xpath;

        private XElement value;

        private string omit;

        internal XElement Element { get { return element; } set { element = value; } }

        internal string Xpath { get { return xpath; } set { xpath = value; } }

        public XElement Value { get { return value; } set { this.value = value; } }

        internal string Omit { get { return omit; } set { omit = value; } }

        public TypedDimensionAspect(XElement typedDimensionAspect, FormulaXBRL formulaXbrl)
        {
            XNamespace formulaNs = "http://xbrl.org/2008/formula";

            Element = typedDimensionAspect;

            XElement parent = typedDimensionAspect.Parent;

            // The parent's source is a default that the element's own source attribute overrides;
            // the element must have a parent.
            if (parent.Attribute("source") != null)
            {
                this.Source = parent.Attribute("source").Value;
            }

            if (typedDimensionAspect.Attribute("source") != null)
            {
                this.Source = typedDimensionAspect.Attribute("source").Value;
            }

            if (typedDimensionAspect.Attribute("dimension") != null)
            {
                this.Dimension = typedDimensionAspect.Attribute("dimension").Value;
            }

            XElement xpathElement = typedDimensionAspect.Element(formulaNs + "xpath");

            if (xpathElement != null)
            {
                Xpath = xpathElement.Value;
            }

            XElement valueElement = typedDimensionAspect.Element(formulaNs + "value");
            if (valueElement != null)
            {
                // Only the first child element of value is kept; a value element with no child
                // elements leaves Value null.
                Value = valueElement.Elements().FirstOrDefault();
            }

            XElement omitElement = typedDimensionAspect.Element(formulaNs + "omit");
            if (omitElement != null)
            {
                // Always "omit" when the child exists, so this acts as a flag; null means the
                // dimension is not omitted.
                Omit = omitElement.Name.LocalName;
            }
            
            // Runs last so the registered object is fully filled in; each construction adds one
            // more entry.
            formulaXbrl.TypedDimensionAspectFormulas.Add(this);

        }

    }

}
