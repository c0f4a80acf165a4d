/*
 * Reads the measure and source attributes of a divide-by element into strings. Unlike the other
 * aspect classes, it does not derive from Aspect and takes no source from the parent element.
 */
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
using System;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class DivideByAspect
    {
        private string measure;
        internal string Measure
        {
            get
            {
                return this.measure;
            }
            set
            {
                this.measure = value;
            }
        }
        private string source;
        internal string Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DivideByAspect"/> class.
        /// </summary>
        /// <param name="divideByAspect">The divide by aspect.</param>
        public DivideByAspect(XElement divideByAspect)
        {
            // Attributes are copied as raw text, with no trimming and no prefix resolution. A
            // missing attribute leaves its property null.
            if (divideByAspect.Attribute("measure") != null)
            {
                this.Measure = divideByAspect.Attribute("measure").Value;
            }
            if (divideByAspect.Attribute("source") != null)
            {
                this.Source = divideByAspect.Attribute("source").Value;
            }
        }

    }
}
