/*
 * Implements xfi:period-start for Saxon. PeriodStartXfi declares the name, one optional element
 * argument and an optional result of any item type, and PeriodStartXfiCall computes it. The call
 * reads the period's first startDate or instant child, parses the text and returns it as an
 * xs:dateTime, without the day shift that period-end applies. A forever period raises
 * xfie:PeriodIsForever, and unparseable text raises an XfiException; an empty argument gives an
 * empty sequence.
 */
using System.Collections;
using Saxon.Api;
using System.Xml;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class PeriodStartXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-start"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 1; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodStartXfiCall();

        }


    }

    public class PeriodStartXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            String dateValue = null;
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                IEnumerator children = period.EnumerateAxis(XdmAxis.Child);
                while (children.MoveNext())
                {
                    XdmNode child = (XdmNode)children.Current;
                    if (child.NodeKind == XmlNodeType.Element)
                    {
                        String childName = child.NodeName.LocalName;
                        // Children are matched by local name only and in document order, so
                        // whichever of startDate or instant comes first is used.
                        if (childName.Equals("startDate") || childName.Equals("instant"))
                        {
                            dateValue = child.StringValue;
                            break;
                        }
                    }
                }

                if (dateValue == null)
                {
                    throw new XfiException("error xfie:PeriodIsForever");
                }

                //Convert to dateTime
                XdmAtomicValue dateTime = null;
                Processor processor = new Processor();
                // Parsing follows the current culture, and a date-only value becomes midnight; for
                // example, "2020-01-01" gives 2020-01-01T00:00:00.
                if (DateTime.TryParse(dateValue, out DateTime date))
                {
                    // No time-zone offset is written, and a new Processor is created on each call
                    // to build the typed value.
                    dateTime = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), processor);
                }
                else
                {
                    throw new XfiException("error in PeriodStartXfiCall incorrect date string "+dateValue);
                }

                return dateTime.GetEnumerator();


            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
