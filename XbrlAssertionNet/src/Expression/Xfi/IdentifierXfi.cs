/*
 * Implements xfi:identifier. Like xfi:entity, it resolves the fact node's contextRef against the
 * InstanceDocument given to the definition, but it returns the identifier node inside that
 * context's entity. A missing or unknown contextRef raises DynamicError. An empty argument or a
 * non-node item gives an empty result.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class IdentifierXfi(InstanceDocument instanceDocument) : ExtensionFunctionDefinition
{
    public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "identifier");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new IdentifierXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
    }
}

internal class IdentifierXfiCall : ExtensionFunctionCall
{
    private InstanceDocument instanceDocument;

    public IdentifierXfiCall(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    /// <summary>
    /// Call is an iterator, so its errors surface when the result is first enumerated rather than
    /// when Call is invoked.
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
            // Only a contextRef in no namespace counts. An absent attribute and an empty value
            // both fail the check below.
            string? contextRef = node.GetAttributeValue(new QName("", "contextRef"));
            if (string.IsNullOrEmpty(contextRef))
            {
                throw new DynamicError("Не найден обязательный атрибут contextRef");
            }

            // A contextRef that names no context fails here instead of returning empty. For
            // example, "c9" fails when only "c1" exists.
            Context? context1 = instanceDocument.GetContextById(contextRef);
            if (context1 == null)
            {
                throw new DynamicError("Не найден контекст contextRef = " + contextRef);
            }

            yield return context1.Entity.Identifier.XdmNode;
        }
    }
}
