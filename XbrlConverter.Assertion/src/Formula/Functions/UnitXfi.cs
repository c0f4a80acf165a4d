/*
 * Registers with Saxon the XPath extension function unit in the XBRL function-instance namespace.
 * It takes exactly one optional element and declares an optional element as its result; a new
 * UnitXfiCall performs the lookup for each call.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class UnitXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "unit");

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
        return new UnitXfiCall();
    }
}
