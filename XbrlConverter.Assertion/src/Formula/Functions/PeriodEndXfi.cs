/*
 * Implements xfi:period-end for Saxon. PeriodEndXfi declares the name, one optional element
 * argument and an optional result of any item type, and PeriodEndXfiCall computes it. The call
 * reads the text of the period's first endDate or instant child, parses it as a date, and returns
 * it as an xs:dateTime, moving a midnight value forward one day. A period with neither child
 * raises xfie:PeriodIsForever, and text that cannot be parsed also raises an XfiException; only an
 * empty argument gives an empty sequence.
 */
using System.Collections;
using Saxon.Api;
using System.Xml;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class PeriodEndXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-end"); }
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
            return new PeriodEndXfiCall();

        }



    }

    public class PeriodEndXfiCall : ExtensionFunctionCall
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
                        // Children are matched by local name only and in document order, so the
                        // first endDate or instant found is used.
                        if (childName.Equals("endDate") || childName.Equals("instant"))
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
                // DateTime.TryParse follows the current culture's date rules.
                if (DateTime.TryParse(dateValue, out DateTime date))
                {
                    // Any value at exactly midnight is shifted, whether or not a time was written.
                    // Both "2020-12-31" and "2020-12-31T00:00:00" become 2021-01-01T00:00:00,
                    // while "2020-12-31T17:00:00" is left as it is.
                    if (date.Hour == 0 && date.Minute == 0 && date.Second == 0)
                    {
                        date = date.AddDays(1);
                    }
                    // The format string writes no time-zone offset, and a new Processor is built
                    // on each call to construct the typed value.
                    dateTime = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), processor);
                }
                else
                {
                    throw new XfiException("error in PeriodEndXfiCall incorrect date string " + dateValue);
                }

                return dateTime.GetEnumerator();


            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
