using Saxon.Api;

namespace XPath2ExpressionNet.Functions;

public class PrecisionXfi : ExtensionFunctionDefinition
{
    /// <summary>
    /// Binds xfi:precision in the XBRL instance function namespace.
    /// </summary>
    public override QName FunctionName => new QName("http://www.xbrl.org/2008/function/instance", "precision");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    /// <summary>
    /// Accepts zero or one element.
    /// </summary>
    public override XdmSequenceType[] ArgumentTypes => new XdmSequenceType[1]{ new XdmSequenceType(XdmNodeKind.Element, '?') };

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        // Declares an optional xs:integer; with TrustResultType the engine does not check the
        // returned value against this type.
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_INTEGER), '?');
    }

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new PrecisionXfiCall();
    }
}
