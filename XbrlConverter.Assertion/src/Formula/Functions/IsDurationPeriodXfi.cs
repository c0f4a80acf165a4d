/*
 * Implements xfi:is-duration-period for Saxon. IsDurationPeriodXfi declares the name, one optional
 * element argument and an optional xs:boolean result, and IsDurationPeriodXfiCall computes the
 * value. The call expects an xbrli:period element and reports whether it has either both a
 * startDate and an endDate child, or a forever child. The argument's own element name is not
 * checked.
 */
using System.Collections;
using Saxon.Api;


namespace XbrlConverter.Assertion.Formula.Functions
{
    public class IsDurationPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "is-duration-period"); }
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
            // The result may be empty, which is what Call returns for an empty argument.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IsDurationPeriodXfiCall();

        }
    }

    public class IsDurationPeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            Boolean result = false;
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                IEnumerator startDates = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate"));
                IEnumerator endDates = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate"));
                IEnumerator forevers = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever"));
                // Because of short-circuiting, endDate is only looked for when a startDate exists.
                // For example, a period with startDate and endDate gives true, one with only
                // instant gives false, and one with only forever gives true.
                if ((startDates.MoveNext() && endDates.MoveNext()) || forevers.MoveNext())
                {
                    result = true;
                }
                return new XdmAtomicValue(result).GetEnumerator();
            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
