/*
 * Registers with Saxon an XPath extension function named context in the XBRL function-instance
 * namespace. It takes exactly one argument, an optional element, and declares an optional element
 * as its result; each evaluation gets a new ContextXfiCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions;

public class ContextXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "context");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[1]{ new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmNodeKind.Element, '?');
    }

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new ContextXfiCall();
    }
}
