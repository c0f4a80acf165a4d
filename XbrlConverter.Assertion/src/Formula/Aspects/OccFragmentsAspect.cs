/*
 * Reads an occFragments aspect element, keeping the element itself so its child content can be
 * used later, together with its occ value and its source. The element's own source takes
 * precedence over the parent's.
 */
using System;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class OccFragmentsAspect : OccAspect
    {
        #region PrivateMembers
        private XElement element;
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
        #endregion
        #region Constructors        
        public OccFragmentsAspect(XElement occFragmentsAspect) : base()
        {
            // The whole element is kept because the fragment children are not parsed here.
            Element = occFragmentsAspect;           

            // The parent must exist; a detached element throws at this lookup.
            XElement parent = occFragmentsAspect.Parent;
            if (parent.Attribute("source") != null)
            {
                Source = parent.Attribute("source").Value;
            }

            // Replaces any source taken from the parent.
            if (occFragmentsAspect.Attribute("source") != null)
            {
                Source = occFragmentsAspect.Attribute("source").Value;
            }

            XAttribute aoccAttr = occFragmentsAspect.Attribute("occ");
            if (aoccAttr != null)
            {
                Occ = aoccAttr.Value;
                
            }
        }

        #endregion
    }
}
