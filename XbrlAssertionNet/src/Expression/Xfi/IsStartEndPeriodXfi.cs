/*
 * Implements xfi:is-start-end-period over the fact node's context, which it finds through
 * contextRef in the InstanceDocument shared by the definition and its call objects. The call
 * returns true when the context's period is a PeriodDuration, false for any other period or an
 * unknown context, and nothing when contextRef is missing or the argument is empty.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class IsStartEndPeriodXfi : ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public IsStartEndPeriodXfi(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    public override QName FunctionName
        => new ("xfi","http://www.xbrl.org/2008/function/instance","is-start-end-period");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[]{
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    };

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new IsStartEndPeriodXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        // '?' allows zero or one boolean, which covers the empty result given for a missing
        // argument or contextRef.
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
    }
}

internal class IsStartEndPeriodXfiCall : ExtensionFunctionCall
{
    private readonly InstanceDocument instanceDocument;

    public IsStartEndPeriodXfiCall(InstanceDocument instanceDocument)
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
                // An absent or empty contextRef gives no item instead of false.
                yield break;
            }

            Context? cntxt = instanceDocument.GetContextById(contextRef);
            // The test is against PeriodDuration. A null context turns the null-conditional into
            // null, which fails the pattern and gives false.
            bool result = cntxt?.Period is PeriodDuration;
            yield return new XdmAtomicValue(result);
        }
    }
}
