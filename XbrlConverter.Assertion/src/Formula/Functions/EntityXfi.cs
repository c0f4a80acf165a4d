/*
 * Implements xfi:entity for Saxon: given a fact element, the call finds the xbrli:context named by
 * the fact's contextRef attribute and returns that context's xbrli:entity child. EntityXfi
 * declares the name, one optional element argument and an optional element result, and
 * EntityXfiCall does the lookup. The contexts searched are the xbrli:context children of the
 * dynamic context item. The caller must therefore evaluate the expression with the instance's root
 * element as the context item, or no context is found. A missing match yields an empty sequence.
 */
using System.Collections;
using System.Xml;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class EntityXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 1; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityXfiCall();

        }

    }

    public class EntityXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode node = null;
            // An empty argument sequence returns an empty result without touching the context
            // item.
            if (arguments[0].MoveNext())
            {
                // Attributes are matched by local name only, so a contextRef in any namespace is
                // accepted, and the first one found is used.
                IEnumerator idrefs = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                String idrefValue="";
                while (idrefs.MoveNext())
                {
                    XdmNode attribute = (XdmNode)idrefs.Current;
                    if (attribute.NodeKind == XmlNodeType.Attribute && attribute.NodeName.LocalName.Equals("contextRef"))
                    {
                        idrefValue = attribute.StringValue;
                        break;
                    }
                }

                // The cast requires the context item to be a node, and only its direct children
                // are searched, not deeper descendants.
                IEnumerator contexts = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (contexts.MoveNext())
                {
                    XdmNode nextContext = (XdmNode)contexts.Current;
                    IEnumerator ctxChildren = nextContext.EnumerateAxis(XdmAxis.Attribute);
                    while (ctxChildren.MoveNext())
                    {
                        XdmNode attribute = (XdmNode)ctxChildren.Current;
                        // A context matches when its id attribute equals the fact's contextRef as
                        // a plain, case-sensitive string; for example, contextRef="c1" matches a
                        // context with id="c1".
                        if (attribute.NodeName.LocalName.Equals("id") && attribute.StringValue == idrefValue)
                        {
                            // Only the first xbrli:entity child of the matching context is used.
                            IEnumerator entityIds = nextContext.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                            if (entityIds.MoveNext())
                            {
                                node = (XdmNode)entityIds.Current;
                                break;
                            }
                        }
                    }
                }
                if (node == null)
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                else return node.GetEnumerator();

            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
