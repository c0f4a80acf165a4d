/*
 * Reads an entity identifier aspect element into plain strings: its source, falling back to the
 * parent's, and the raw scheme and value attributes. It also keeps a reference to the element
 * itself. Nothing is evaluated or normalised here.
 */
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
using System;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Linkbase;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class EntityIdentifierAspect : Aspect
    {
        private XElement element;
        internal XElement Element
        {
            get
            {
                return this.element;
            }
            set
            {
                this.element = value;
            }
        }

        private string scheme;
        public string Scheme
        {
            get
            {
                return this.scheme;
            }
            set
            {
                this.scheme = value;
            }
        }
        private string valueScheme;
        public string ValueScheme
        {
            get
            {
                return this.valueScheme;
            }
            set
            {
                this.valueScheme = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityIdentifierAspect"/> class.
        /// </summary>
        /// <param name="entityIdentifierAspect">The entity identifier aspect.</param>
        public EntityIdentifierAspect(XElement entityIdentifierAspect)
        {
            this.Element = entityIdentifierAspect;
            XElement parentElement = entityIdentifierAspect.Parent;
            // As in ConceptAspect, the parent's source is read first and then overridden by the
            // element's own source. The element must have a parent element.
            if (parentElement.Attribute("source") != null)
            {
                this.Source = parentElement.Attribute("source").Value;
            }
            if (entityIdentifierAspect.Attribute("source") != null)
            {
                this.Source = entityIdentifierAspect.Attribute("source").Value;
            }
            // Scheme is copied as written, with no trimming, and stays null when the attribute is
            // absent.
            XAttribute schemeAttribute = entityIdentifierAspect.Attribute("scheme");
            if (schemeAttribute != null)
            {
                this.Scheme = schemeAttribute.Value;
            }
            // The value attribute is stored in ValueScheme, not in a property named after it, and
            // it stays null when the attribute is absent.
            XAttribute valueAttribute = entityIdentifierAspect.Attribute("value");
            if (valueAttribute != null)
            {
                this.ValueScheme = valueAttribute.Value;
            }
        }
    }
}
