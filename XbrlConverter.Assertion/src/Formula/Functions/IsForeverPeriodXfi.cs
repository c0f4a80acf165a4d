/*
 * Implements xfi:is-forever-period for Saxon. IsForeverPeriodXfi declares the name, one optional
 * element argument and an optional xs:boolean result, and creates IsForeverPeriodXfiCall to
 * evaluate it. The call returns true exactly when the passed element has an xbrli:forever child.
 */
using System.Collections;
using Saxon.Api;


namespace XbrlConverter.Assertion.Formula.Functions
{
    public class IsForeverPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "is-forever-period"); }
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
            return new IsForeverPeriodXfiCall();

        }
    }

    public class IsForeverPeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            bool result = false;
            // An empty argument yields an empty sequence, not false.
            if (arguments[0].MoveNext())
            {
                XdmNode period = (XdmNode)arguments[0].Current;
                // Only direct children in the 2003 instance namespace count, and the argument's
                // own element name is not checked, so any element without such a child gives
                // false.
                IEnumerator forevers = period.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever"));
                if (forevers.MoveNext())
                {
                    result = true;
                }
                return new XdmAtomicValue(result).GetEnumerator();
            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
