using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:s-equal with two arguments; ArgumentTypes lists a sequence
    /// of any items for each argument.
    /// </summary>
    public class SEqualXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "s-equal";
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
                    new XdmSequenceType(XdmAnyItemType.Instance, '*'),
                    new XdmSequenceType(XdmAnyItemType.Instance, '*')
                };
            }
        }

        /// <summary>
        /// The result is an optional boolean, and it is empty when the first argument is empty.
        /// </summary>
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

        /// <summary>
        /// A new call object is made for each call site.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new SEqualXfiCall();
        }

    }
}
