/*
 * Implements xfi:entity-segment as a Saxon extension function. The definition declares one node
 * argument, and MakeFunctionCall hands each evaluation a call object that does the work. The call
 * reads the first item of the argument and returns that node's first child whose local name
 * matches Entity.SegmentQName, or returns nothing.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class EntitySegmentXfi(InstanceDocument instanceDocument) : ExtensionFunctionDefinition
{
    public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "entity-segment");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

    /// <summary>
    /// Because the result is trusted, Saxon does not check the returned items against ResultType.
    /// </summary>
    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new EntitySegmentXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
    }
}


internal class EntitySegmentXfiCall(InstanceDocument instanceDocument) : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        // Only the first item is read. An empty argument gives an empty result, and a non-node
        // item also gives an empty result.
        IEnumerator<XdmItem> seqNode = arguments[0];
        if (!seqNode.MoveNext())
        {
            yield break;
        }

        if (seqNode.Current is XdmNode node)
        {
            IEnumerator<XdmNode> axisEnum = node.EnumerateAxis(XdmAxis.Child);
            while (axisEnum.MoveNext())
            {
                XdmNode child = axisEnum.Current;
                // Only local names are compared, so a segment child in any namespace matches. The
                // first match ends the search, so no later segment is ever returned.
                if (child != null && child.NodeName.LocalName == Entity.SegmentQName.LocalName)
                {
                    yield return child;
                    yield break;
                }
            }
        }
    }
}
