/*
 * Implements xfi:period. It resolves the fact node's contextRef through the InstanceDocument given
 * to the definition and returns the period node of that Context. A missing contextRef or an
 * unknown context raises DynamicError when the result is first read. A context whose Period, or
 * whose period node, is null gives an empty result without an error.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class PeriodXfi : ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public PeriodXfi(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }
    public override QName FunctionName => new("xfi","http://www.xbrl.org/2008/function/instance","period");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => new[]{
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    };

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new PeriodXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
    }
}

internal class PeriodXfiCall : ExtensionFunctionCall
{
    private InstanceDocument instanceDocument;

    public PeriodXfiCall(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    /// <summary>
    /// Call is an iterator, so the DynamicErrors below are thrown lazily, when Saxon enumerates the
    /// result.
    /// </summary>
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        IEnumerator<XdmItem> seqNode = arguments[0];
        if (!seqNode.MoveNext())
        {
            yield break;
        }


        if (seqNode.Current is XdmNode node)
        {
            // The attribute is taken from no namespace. If it is absent or empty, the call fails
            // instead of returning empty.
            string? contextRef = node.GetAttributeValue(new QName("", "contextRef"));
            if (string.IsNullOrEmpty(contextRef))
            {
                throw new DynamicError("Не найден обязательный атрибут contextRef");
            }

            // The local is named context1 because the DynamicContext parameter already holds the
            // name context.
            Context? context1 = instanceDocument.GetContextById(contextRef);
            if (context1 == null)
            {
                throw new DynamicError("Не найден контекст contextRef = " + contextRef);
            }

            // Both a missing Period and a Period without an XdmNode lead to an empty result.
            XdmNode? periodXdmNode = context1.Period?.XdmNode;
            if (periodXdmNode != null)
            {
                yield return periodXdmNode;
            }
        }
    }
}
