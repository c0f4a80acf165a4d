using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:u-equal with two element sequence arguments and an optional boolean result; the
    /// behaviour is in UEqualXfiCall.
    /// </summary>
    public class UEqualXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                // Rule expressions bind to this namespace and local name.
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "u-equal";
                return new QName(ns, local);
            }
        }

        public override int MinimumNumberOfArguments
        {
            get
            {
                return 2;
            }
        }

        public override int MaximumNumberOfArguments
        {
            get
            {
                return 2;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[]
                {
                    new XdmSequenceType(XdmNodeKind.Element, '*'),
                    new XdmSequenceType(XdmNodeKind.Element, '*')
                };
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new UEqualXfiCall();
        }

    }
}
