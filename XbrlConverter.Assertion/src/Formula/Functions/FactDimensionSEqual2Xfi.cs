/*
 * Registers an XPath extension function with Saxon in the XBRL instance-function namespace under
 * the local name fact-dimension-s-equal2. It declares the arity, argument types and an optional
 * boolean result. MakeFunctionCall hands each call site a new FactDimensionSequal2XfiCall, which
 * does the evaluation.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class FactDimensionSequal2Xfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "fact-dimension-s-equal2"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 3; }
        }

        /// <summary>
        /// Accepts exactly three arguments, typed by ArgumentTypes below.
        /// </summary>
        public override int MaximumNumberOfArguments
        {
            get { return 3; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                XdmSequenceType[] types = new XdmSequenceType[3];
                types[0] = new XdmSequenceType(XdmNodeKind.Element, '?');
                types[1] = new XdmSequenceType(XdmNodeKind.Element, '?');
                // The first two arguments are optional elements and the third is an optional
                // xs:QName. With '?' on each, any of them may arrive as an empty sequence.
                types[2] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
                return types;
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        /// <summary>
        /// Returning true tells Saxon to accept the declared result type without checking it at run
        /// time, so the call object has to yield at most one xs:boolean.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }


        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new FactDimensionSequal2XfiCall();
        }
    }
}
