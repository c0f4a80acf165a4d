/*
 * Reads a multiplyBy element's measure and source attributes as raw strings; an absent attribute
 * leaves its property null.
 */
using System;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class MultiplyByAspect
    {
        #region PrivateMembers
        private string measure;
        private string source;
        #endregion

        #region Properties
        internal string Measure
        {
            get
            {
                return measure;
            }
            set
            {
                measure = value;
            }
        }

        internal string Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both values are stored as written; they are not parsed or resolved here.
        /// </summary>
        public MultiplyByAspect(XElement multiplyByAspect)
        {
            if (multiplyByAspect.Attribute("measure") != null)
            {
                Measure = multiplyByAspect.Attribute("measure").Value;
            }

            if (multiplyByAspect.Attribute("source") != null)
            {
                Source = multiplyByAspect.Attribute("source").Value;
            }
        }
        #endregion
    }
}
