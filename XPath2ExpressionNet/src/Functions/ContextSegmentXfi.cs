/*
 * Registers with Saxon an XPath function called context-segment in the XBRL function-instance
 * namespace. Its minimum and maximum arity are both 1, and the single parameter and the result are
 * each an optional element. MakeFunctionCall hands back a new ContextSegmentXfiCall, which Saxon
 * uses to evaluate calls.
 */
using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class ContextSegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "context-segment";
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
                // Because of the '?' indicator, an empty sequence is accepted for the argument.
                return new XdmSequenceType[]
                {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };               
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// With true here, the result of each call is not checked against the declared optional
        /// element type.
        /// </summary>
        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextSegmentXfiCall();
        }

    }
}
