/*
 * Implements xfi:is-duration-period, which returns true when the fact node's context has a
 * PeriodDuration period. Unlike xfi:entity, it raises no error for a bad reference: a missing
 * contextRef gives an empty result and an unknown one gives false. The definition declares an
 * optional boolean result to allow the empty case.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class IsDurationPeriodXfi : ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public IsDurationPeriodXfi(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "is-duration-period");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[]{
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    };

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new IsDurationPeriodXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        // '?' allows zero or one boolean. Zero is what comes back for an empty argument, a
        // non-node item, or a missing contextRef.
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
    }
}

internal class IsDurationPeriodXfiCall : ExtensionFunctionCall
{
    private readonly InstanceDocument instanceDocument;

    public IsDurationPeriodXfiCall(InstanceDocument instanceDocument)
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
                // An absent or empty contextRef gives no item at all rather than false.
                yield break;
            }

            Context? cntxt = instanceDocument.GetContextById(contextRef);
            // If GetContextById returns null, the null-conditional makes the pattern test false,
            // so an unknown context yields false. An instant period or any other non-duration
            // period also yields false.
            bool result = cntxt?.Period is PeriodDuration;
            yield return new XdmAtomicValue(result);
        }
    }
}
