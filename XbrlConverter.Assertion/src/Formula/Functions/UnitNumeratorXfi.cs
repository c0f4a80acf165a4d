/*
 * Registers with Saxon the XPath extension function unit-numerator in the XBRL function-instance
 * namespace. It takes exactly one optional element and declares an optional element as its result;
 * evaluation goes to a new UnitNumeratorXfiCall for each call.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class UnitNumeratorXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "unit-numerator");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[1]{ new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmNodeKind.Element, '?');
    }

    /// <summary>
    /// With true, Saxon skips checking what UnitNumeratorXfiCall returns, which is one measure
    /// element or an empty sequence.
    /// </summary>
    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new UnitNumeratorXfiCall();
    }
}
