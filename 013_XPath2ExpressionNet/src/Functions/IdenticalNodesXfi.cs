using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:identical-nodes, which takes an element sequence of any length and returns an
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
        /// The minimum and maximum are both one, so only a single argument is accepted at the
        /// declaration level.
        /// </summary>
        public override int MinimumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        public override int MaximumNumberOfArguments
        {
            get
            {
                return 1;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[]
                {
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
