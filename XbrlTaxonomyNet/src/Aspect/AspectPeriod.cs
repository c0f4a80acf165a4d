/*
 * Represents a formula's period aspect as an instant, a duration or forever, held in three private
 * fields of which the constructors fill at most one. Create and the protected constructor read the
 * kind from the parsed formula item, while the public constructors take an instant, duration or
 * forever object that is already built. Value turns the filled field into XBRL instance elements
 * and Labels turns it into display strings, and both check the fields in the same order. Instant
 * and duration strings are evaluated through the provider when their holder objects are built, so
 * both properties only read stored text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XbrlTaxonomyNet.Aspect
{
    public class AspectPeriod : Aspect
    {
        /// <summary>
        /// After parsing, exactly one of these is non-null. A public constructor given null leaves
        /// all three null, and then Value is an empty array and Labels an empty list.
        /// </summary>
        private AspectPeriodForever _for;
        private AspectPeriodInstant _ins;
        private AspectPeriodDuration _dur;

        /// <summary>
        /// Always "period", whatever kind is stored, so the name does not tell an instant from a
        /// duration.
        /// </summary>
        public override string Name
        {
            get
            {
                return "period";
            }
        }

        public override XmlNode[] Value
        {
            get
            {
                // Holds one node for instant, two (startDate then endDate) for duration, one for
                // forever, or none, giving an empty array.
                List<XmlNode> sb = new();

                // The constructors set only one of the three fields; the checks run instant,
                // duration, forever.
                if (_ins != null)
                {
                    XmlDocument doc = new();
                    // Each branch builds its own new XmlDocument, so the returned nodes belong to
                    // a throwaway document and must be imported before being appended elsewhere.
                    // The element has the instance namespace but no prefix.
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "instant", "http://www.xbrl.org/2003/instance");
                    node.AppendChild(doc.CreateTextNode(_ins.Value));

                    sb.Add(node);
                }
                else if (_dur != null)
                {
                    XmlDocument doc = new();
                    // Start and end are separate sibling nodes with no enclosing period element.
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "startDate", "http://www.xbrl.org/2003/instance");
                    node.AppendChild(doc.CreateTextNode(_dur.Start));

                    XmlNode node2 = doc.CreateNode(XmlNodeType.Element, "endDate", "http://www.xbrl.org/2003/instance");
                    node2.AppendChild(doc.CreateTextNode(_dur.End));

                    sb.Add(node);
                    sb.Add(node2);
                }
                else if (_for != null)
                {
                    XmlDocument doc = new XmlDocument();
                    // Forever is an empty element with no text child.
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "forever", "http://www.xbrl.org/2003/instance");

                    sb.Add(node);
                }

                return sb.ToArray();
            }
        }

        public override IList<string> Labels
        {
            get
            {
                if (_ins != null)
                {
                    // The label is the evaluated instant string as it is, for example
                    // "2020-12-31".
                    return new List<string> { _ins.Value };
                }
                else if (_dur != null)
                {
                    // For example "2020-01-01 - 2020-12-31" once both ends are evaluated.
                    return new List<string> { _dur.Start + " - " + _dur.End };
                }
                else if (_for != null)
                {
                    return new List<string> { "forever" };
                }
                else
                {
                    return base.Labels;
                }
            }
        }

        protected AspectPeriod(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriod aspect)
            : base(taxonomy)
        {
            if (aspect.Item is XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodInstant)
            {
                XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodInstant ins =
                    aspect.Item as XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodInstant;
                _ins = new AspectPeriodInstant(taxonomy, ins.value);
            }
            else if (aspect.Item is XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodDuration)
            {
                XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodDuration dur =
                    aspect.Item as XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodDuration;
                _dur = new AspectPeriodDuration(taxonomy, dur.start, dur.end);
            }
            else if (aspect.Item is XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriodForever)
            {
                // The forever item carries no data, so nothing is read from it.
                _for = new AspectPeriodForever();
            }
            else
            {
                // An unknown period item stops construction instead of leaving all three fields
                // null.
                throw new ArgumentException($"Ошибка аргумента {aspect.GetType()}");
            }
        }

        /// <summary>
        /// These two constructors leave ParentNode null; the overloads below set it.
        /// </summary>
        public AspectPeriod(IInformationProvider taxonomy, AspectPeriodInstant aspect)
            : base(taxonomy)
        {
            _ins = aspect;
        }

        public AspectPeriod(IInformationProvider taxonomy, AspectPeriodDuration aspect)
            : base(taxonomy)
        {
            _dur = aspect;
        }

        public AspectPeriod(IInformationProvider taxonomy, AspectPeriodInstant aspect, IParentChild parentNode)
            : this(taxonomy, aspect)
        {
            ParentNode = parentNode;
        }

        public AspectPeriod(IInformationProvider taxonomy, AspectPeriodDuration aspect, IParentChild parentNode)
            : this(taxonomy, aspect)
        {
            ParentNode = parentNode;
        }

        /// <summary>
        /// No forever overload takes a parent node, so ParentNode stays null for forever periods
        /// built here.
        /// </summary>
        public AspectPeriod(IInformationProvider taxonomy, AspectPeriodForever aspect)
            : base(taxonomy)
        {
            _for = aspect;
        }

        /// <summary>
        /// Goes through the protected constructor, so an unknown period item throws
        /// ArgumentException.
        /// </summary>
        public static AspectPeriod Create(IInformationProvider taxonomy, XML.xbrl_org_2008_formula.aspectsAbstractaspectPeriod aspect)
        {
            return new AspectPeriod(taxonomy, aspect);
        }
    }

    public class AspectPeriodDuration
    {
        public string Start { get; private set; }
        public string End { get; private set; }

        /// <summary>
        /// Both ends go through EvaluateExpression once at construction, so later changes to the
        /// provider do not affect the stored strings.
        /// </summary>
        public AspectPeriodDuration(IInformationProvider taxonomy, string start, string end)
        {
            // Start is evaluated before End, so a failure in the start expression stops
            // construction before End is evaluated.
            Start = taxonomy.EvaluateExpression(start);
            End = taxonomy.EvaluateExpression(end);
        }
    }

    /// <summary>
    /// Carries no state; its presence in AspectPeriod is what marks a forever period.
    /// </summary>
    public class AspectPeriodForever
    {
        public AspectPeriodForever()
        {
        }
    }

    public class AspectPeriodInstant
    {
        public string Value { get; private set; }

        public AspectPeriodInstant(IInformationProvider taxonomy, string value)
        {
            // Evaluated once here; Value holds the result, not the expression.
            Value = taxonomy.EvaluateExpression(value);
        }
    }
}
