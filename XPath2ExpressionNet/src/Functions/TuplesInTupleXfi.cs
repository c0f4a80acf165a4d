using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:tuples-in-tuple with one optional element argument.
    /// </summary>
    public class TuplesInTupleXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "tuples-in-tuple";
                return new QName(ns, local);
            }
        }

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
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }

        /// <summary>
        /// The result is any number of elements, as Call can return several.
        /// </summary>
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '*');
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
            return new TuplesInTupleXfiCall();
        }

    }
}
