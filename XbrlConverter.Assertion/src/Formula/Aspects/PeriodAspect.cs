/*
 * Reads a period aspect element into string fields for forever, instant and duration start and
 * end, and also keeps the element itself. Each child is checked independently, so several of the
 * fields can be set by one element. A missing child or attribute leaves its field null.
 */
using System;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class PeriodAspect : Aspect
    {
        #region PrivateMembers
        private XElement element;
        #endregion

        #region Fields
        /// <summary>
        /// Set to the literal "forever" only when a forever child exists; otherwise it stays null,
        /// so a null check tells the two cases apart.
        /// </summary>
        private string forever;

        private string instant;

        private string durationStart;

        private string durationEnd;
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

        internal string Forever
        {
            get
            {
                return forever;
            }
            set
            {
                forever = value;
            }
        }

        internal string Instant
        {
            get
            {
                return instant;
            }
            set
            {
                instant = value;
            }
        }

        internal string DurationStart
        {
            get
            {
                return durationStart;
            }
            set
            {
                durationStart = value;
            }
        }

        internal string DurationEnd
        {
            get
            {
                return durationEnd;
            }
            set
            {
                durationEnd = value;
            }
        }
        #endregion
        #region Constructors

        public PeriodAspect(XElement periodAspect)
        {
            Element = periodAspect;
            // The element's own source overrides the parent's, as in the other aspects.
            XElement parent = periodAspect.Parent;
            if (parent.Attribute("source") != null)
            {
                Source = parent.Attribute("source").Value;
            }

            if (periodAspect.Attribute("source") != null)
            {
                Source = periodAspect.Attribute("source").Value;
            }

            // Children are looked up as formula + name, so only children in that namespace are
            // found; an unqualified forever would be missed.
            if (periodAspect.Element(formula + "forever") != null)
            {
                Forever = "forever";
            }

            // An instant child without a value attribute leaves Instant null, so it looks the same
            // as having no instant child.
            XElement instantElement = periodAspect.Element(formula + "instant");
            if (instantElement != null)
            {
                var isAbsent = instantElement.Attribute("value");
                if (isAbsent != null)
                {                    
                    Instant = isAbsent.Value;
                }
            }
            // Start and end are read separately. Example: a duration with only end="x" sets
            // DurationEnd to "x" and leaves DurationStart null.
            XElement durationElement = periodAspect.Element(formula + "duration");
            if (durationElement != null)
            {
                var isAbsent = durationElement.Attribute("start");
                if (isAbsent != null)
                {                    
                    DurationStart = isAbsent.Value;
                }

                isAbsent = durationElement.Attribute("end");
                if (isAbsent != null)
                {
                    DurationEnd = isAbsent.Value;
                }
            }
        }

        #endregion
    }
}
