/*
 * Implements xfi:entity. The fact node passed in is resolved through its contextRef attribute to a
 * Context held by the InstanceDocument, and that context's entity node is returned. The definition
 * stores the document and passes it to each call object that MakeFunctionCall creates, so every
 * call looks up contexts in the same instance.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi;

internal class EntityXfi: ExtensionFunctionDefinition
{
    private readonly InstanceDocument instanceDocument;

    public EntityXfi(InstanceDocument instanceDocument)
    {
        this.instanceDocument = instanceDocument;
    }

    public override QName FunctionName => new("xfi","http://www.xbrl.org/2008/function/instance","entity");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new EntityXfiCall(instanceDocument);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
    }
}

internal class EntityXfiCall : ExtensionFunctionCall
{
    
    private InstanceDocument instanceDocument;

    public EntityXfiCall(InstanceDocument instanceDocument)
    {
	    this.instanceDocument = instanceDocument;
    }

    /// <summary>
    /// Call is an iterator, so the DynamicErrors below are raised only when Saxon first pulls a
    /// result, not when Call is invoked.
    /// </summary>
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
	    IEnumerator<XdmItem> seqNode = arguments[0];
	    if (!seqNode.MoveNext()) { yield break; }
	    
	    // A first item that is not a node ends with an empty result and no error.
	    if (seqNode.Current is XdmNode node)
        {
	        // The attribute is looked up in no namespace, so a namespace-qualified contextRef is
	        // not found and raises the error below.
	        string? contextRef = node.GetAttributeValue(new QName("","contextRef"));
	        if (string.IsNullOrEmpty(contextRef))
	        {
		        throw new DynamicError("Не найден обязательный атрибут contextRef");
	        }
	        // The local is named context1 because the DynamicContext parameter already uses the
	        // name context.
	        Context? context1 =  instanceDocument.GetContextById(contextRef);
	        if (context1 == null) 
	        {
		        throw new DynamicError("Не найден контекст contextRef = " + contextRef);
	        }
	        yield return context1.Entity.XdmNode;
            
        }
    }
}
