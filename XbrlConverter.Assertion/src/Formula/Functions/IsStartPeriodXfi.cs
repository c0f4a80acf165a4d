/*
 * Implements xfi:is-start-end-period for Saxon. IsStartEndPeriodXfi declares the name, one
 * optional element argument and an optional xs:boolean result, and creates IsStartEndPeriodXfiCall
 * to evaluate it. The call returns true when the passed element has both an xbrli:startDate and an
 * xbrli:endDate child.
 */
using System.Collections;
using System.IO.Enumeration;
using Saxon.Api;


namespace XbrlConverter.Assertion.Formula.Functions
{
    public class IsStartEndPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "is-start-end-period"); }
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
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IsStartEndPeriodXfiCall();

        }
    }

    public class IsStartEndPeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            bool result = false;
            // An empty argument yields an empty sequence instead of false.
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                IEnumerator startDates = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate"));
                IEnumerator endDates = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate"));
                // Both children must be present, and endDate is only checked once a startDate is
                // found. A forever or instant period therefore gives false, which is where this
                // call differs from is-duration-period.
                if (startDates.MoveNext() && endDates.MoveNext())
                {
                    result = true;
                }
                return new XdmAtomicValue(result).GetEnumerator();
            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
