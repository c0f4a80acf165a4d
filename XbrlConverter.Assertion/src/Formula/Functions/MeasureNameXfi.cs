/*
 * Registers with Saxon the XPath extension function measure-name in the XBRL function-instance
 * namespace, taking exactly one optional element argument. Each call is handled by a new
 * MeasureNameXfiCall.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class MeasureNameXfi : ExtensionFunctionDefinition
{
    public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "measure-name");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[1]{ new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        // The declared result is an optional xs:QName atom. This matches MeasureNameXfiCall, which
        // resolves the trimmed measure text as a QName, or yields an empty sequence for an empty
        // argument.
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
    }

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new MeasureNameXfiCall();
    }
}
