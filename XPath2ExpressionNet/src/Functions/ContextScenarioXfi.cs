/*
 * Declares an XPath extension function for Saxon, named context-scenario in the XBRL
 * function-instance namespace, that takes exactly one argument holding at most one element and
 * returns at most one element. Saxon reads the name, arity and types from these properties.
 * MakeFunctionCall supplies a new ContextScenarioXfiCall, whose Call Saxon invokes to evaluate the
 * function.
 */
using System;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class ContextScenarioXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get
            {
                String ns = "http://www.xbrl.org/2008/function/instance";
                String local = "context-scenario";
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
                // The '?' occurrence indicator lets the argument be an empty sequence as well as a
                // single element.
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
        /// Saxon skips checking the returned value against ResultType, so Call must itself keep to
        /// at most one element.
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
            return new ContextScenarioXfiCall();
        }

    }
}
