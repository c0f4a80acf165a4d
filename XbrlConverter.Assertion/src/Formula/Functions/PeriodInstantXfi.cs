/*
 * Implements xfi:period-instant for Saxon. PeriodInstantXfi declares the name, one optional
 * element argument and an optional result of any item type, and PeriodInstantXfiCall computes it.
 * The call takes the first xbrli:instant child of the passed period, parses its text and returns
 * it as an xs:dateTime. A date written without a time is moved to the following midnight. A period
 * without an instant child, or text that does not parse, gives an empty sequence rather than an
 * error.
 */
using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class PeriodInstantXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-instant"); }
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
            return new PeriodInstantXfiCall();

        }

        

    }

     public class PeriodInstantXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            String dateValue = null;
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                IEnumerator instants = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));

                if (instants == null)
                    throw new XfiException("error xfie:PeriodIsNotInstant");

                if (instants.MoveNext())
                {
                    

                    // When there is no instant child, dateValue stays null; TryParse then returns
                    // false, so the call ends with an empty result.
                    dateValue = ((XdmNode)instants.Current).StringValue;
                }

                //Convert to dateTime
                XdmAtomicValue dateTime = null;
                Processor processor = new Processor();
                // Parsing depends on the current culture; a date without a time part is moved to the end of that day.
                if (DateTime.TryParse(dateValue, out DateTime date))
                {
                    // The shift depends on the text, not on the parsed time. "2020-12-31" becomes
                    // 2021-01-01T00:00:00, but "2020-12-31T00:00:00" stays 2020-12-31T00:00:00.
                    if (!dateValue.Contains("T"))
                        date = date.AddDays(1);
                    // No time-zone offset is written into the xs:dateTime string.
                    dateTime = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), processor);
                }

                if (dateTime == null)
                    return EmptyEnumerator<XdmItem>.INSTANCE;

                return dateTime.GetEnumerator();


            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
