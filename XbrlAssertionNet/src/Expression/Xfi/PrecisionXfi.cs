/*
 * Declares xfi:precision with one node argument and an unrestricted, untyped result. The
 * evaluation is delegated to a PrecisionXfiCall from another namespace, which MakeFunctionCall
 * creates with no arguments.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class PrecisionXfi : ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public PrecisionXfi()
    {
    }
    
    public override QName FunctionName
    {
        get => new ("xfi","http://www.xbrl.org/2008/function/instance","precision");
    }

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[]{
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    };

    public override bool TrustResultType => true;
    
    public override ExtensionFunctionCall MakeFunctionCall()
    {
        // Unlike the other definitions here, this one passes neither an instance document nor a
        // Processor to its call object.
        return new ru.xbrl.xbrlcore.xbrlassertion.expression.xfi.PrecisionXfiCall();
    }

    /// <summary>
    /// This result type allows any number of items, while the other xfi functions here declare
    /// exactly one.
    /// </summary>
    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAnyItemType.Instance, '*');
    }

}
