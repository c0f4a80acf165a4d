/*
 * Implements xfi:is-instant-period, which returns true when the fact node's context has a
 * PeriodInstant period. The contextRef is looked up in the InstanceDocument passed from the
 * definition to each call object. A missing contextRef gives an empty result and an unknown
 * context gives false, so this function never raises an error for a bad reference.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class IsInstantPeriodXfi : ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public IsInstantPeriodXfi(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    public override QName FunctionName
    {
        get => new ("xfi","http://www.xbrl.org/2008/function/instance","is-instant-period");
    }

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[]{
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    };

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new IsInstantPeriodXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        // '?' allows the empty result that is returned when the argument is empty, the item is not
        // a node, or contextRef is absent.
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
    }
}

internal class IsInstantPeriodXfiCall : ExtensionFunctionCall
{
    private readonly InstanceDocument instanceDocument;

    public IsInstantPeriodXfiCall(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        IEnumerator<XdmItem> seqNode = arguments[0];
        if (!seqNode.MoveNext())
        {
            yield break;
        }


        if (seqNode.Current is XdmNode node)
        {
            string? contextRef = node.GetAttributeValue(new QName("", "contextRef"));
            if (string.IsNullOrEmpty(contextRef))
            {
                // An absent or empty contextRef ends with no item rather than false.
                yield break;
            }

            Context? cntxt = instanceDocument.GetContextById(contextRef);
            // A null context makes cntxt?.Period null, and null never matches the pattern, so an
            // unknown contextRef gives false. A duration period gives false as well.
            bool result = cntxt?.Period is PeriodInstant;
            yield return new XdmAtomicValue(result);
        }
    }
}
