using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:identical-nodes, which takes two element sequences of any length and returns an
    /// optional boolean.
    /// </summary>
    public class IdenticalNodesXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "identical-nodes";
                return new QName(ns, local);
            }
        }

        /// <summary>
        /// The minimum and maximum are both two: the two node sequences to compare.
        /// </summary>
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

        /// <summary>
        /// An empty first argument makes Call return an empty sequence, which is why the boolean is
        /// optional.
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

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdenticalNodesXfiCall();
        }

    }
}
