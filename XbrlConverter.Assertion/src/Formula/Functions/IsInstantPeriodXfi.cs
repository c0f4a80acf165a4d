/*
 * Implements xfi:is-instant-period for Saxon. IsInstantPeriodXfi declares the name, one optional
 * element argument and an optional xs:boolean result, and IsInstantPeriodXfiCall evaluates it. The
 * call returns true when the passed element has an xbrli:instant child and false otherwise.
 */
using System.Collections;
using Saxon.Api;


namespace XbrlConverter.Assertion.Formula.Functions
{
    public class IsInstantPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "is-instant-period"); }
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
            return new IsInstantPeriodXfiCall();

        }
    }

    public class IsInstantPeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
           bool result = false;
            // An empty argument gives an empty sequence rather than false.
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                // The argument's own name is not checked. For example, a period containing
                // startDate and endDate gives false, and one containing instant gives true.
                IEnumerator instants = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));
                if (instants.MoveNext())
                {
                    result = true;
                }

                return new XdmAtomicValue(result).GetEnumerator();
            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
