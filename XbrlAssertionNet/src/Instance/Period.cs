/*
 * Base class of the three XBRL period kinds. It holds the period element's node and has a factory
 * that picks the subclass from the period's children.
 */
using System;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public abstract class Period
    {
        public static readonly QName InstantQName = new QName(InstanceDocument.XbrliNamespace, "instant");
        public static readonly QName StartDateQName = new QName(InstanceDocument.XbrliNamespace, "startDate");
        public static readonly QName EndDateQName = new QName(InstanceDocument.XbrliNamespace, "endDate");
        public static readonly QName ForeverQName = new QName(InstanceDocument.XbrliNamespace, "forever");

        protected readonly XdmNode xdmNode;

        protected Period(XdmNode xdmNode)
        {
            this.xdmNode = xdmNode;
        }

        /// <summary>
        /// Scans the children in document order, and the first recognised one decides. An instant
        /// child gives PeriodInstant, a startDate or endDate child gives PeriodDuration, and
        /// forever gives PeriodForever. The subclass receives the period element itself, not the
        /// matching child, and parses its own children. With no recognised child it throws
        /// ArgumentException.
        /// </summary>
        public static Period CreatePeriod(XdmNode xdmNode)
        {
            using (var nodeEnumerator = xdmNode.EnumerateAxis(XdmAxis.Child))
            {
                while (nodeEnumerator.MoveNext())
                {
                    QName nodeName = nodeEnumerator.Current.NodeName;
                    if (InstantQName.Equals(nodeName))
                    {
                        return new PeriodInstant(xdmNode);
                    }

                    if (StartDateQName.Equals(nodeName) || EndDateQName.Equals(nodeName))
                    {
                        return new PeriodDuration(xdmNode);
                    }

                    if (ForeverQName.Equals(nodeName))
                    {
                        return new PeriodForever(xdmNode);
                    }
                }
            }

            throw new ArgumentException("Unable to determine period type from XdmNode.");
        }

        public XdmNode XdmNode => xdmNode;
    }
}
