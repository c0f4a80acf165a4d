/*
 * Reads an occXpath aspect element: it keeps the element, its occ value and the raw select
 * expression, and takes its source from the element or else from the parent, with the element's
 * own value taking precedence.
 */
using System;
using System.Xml.Linq;
using XbrlConverter.Assertion.Formula.Aspects;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class OccXpathAspect : OccAspect
    {
        #region PrivateMembers
        private XElement element;
        private string select;
        #endregion
        #region Properties
        internal XElement Element
        {
            get
            {
                return element;
            }
            set
            {
                element = value;
            }
        }

        public string Select
        {
            get
            {
                return select;
            }
            set
            {
                select = value;
            }
        }
        #endregion
        #region Constructors
        public OccXpathAspect(XElement occXpathAspect) : base()
        {
            Element = occXpathAspect;

            // The parent's source applies first, and a source on this element overrides it.
            XElement parent = occXpathAspect.Parent;
            if (parent.Attribute("source") != null)
            {
                Source = parent.Attribute("source").Value;
            }

            if (occXpathAspect.Attribute("source") != null)
            {
                Source = occXpathAspect.Attribute("source").Value;
            }

            XAttribute aoccAttr = occXpathAspect.Attribute("occ");
            if (aoccAttr != null)
            {
                Occ = aoccAttr.Value;
            }

            // Select is stored as text and is not compiled here. Reading source again inside this
            // block gives the same value already set above.
            XAttribute selectAttr = occXpathAspect.Attribute("select");
            if (selectAttr != null)
            {
                Select = selectAttr.Value;
                if (occXpathAspect.Attribute("source") != null)
                {
                    Source = occXpathAspect.Attribute("source").Value;
                }
            }
        }

        #endregion
    }
}
