/*
 * Implements xfi:period for Saxon: given a fact element, the call finds the xbrli:context named by
 * the fact's contextRef attribute and returns that context's xbrli:period child. PeriodXfi
 * declares the name, one optional element argument and an optional element result, and
 * PeriodXfiCall performs the lookup. Contexts are taken from the xbrli:context children of the
 * dynamic context item, so the expression must be evaluated with the instance root as the context
 * item. No match yields an empty sequence.
 */
using System.Collections;
using System.Xml;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class PeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period"); }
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
            return new PeriodXfiCall();

        }

    }

    public class PeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode node = null;
            if (arguments[0].MoveNext())
            {
                // The first attribute whose local name is contextRef supplies the id to look for,
                // whatever its namespace.
                IEnumerator idrefs = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                String idrefValue = "";
                while (idrefs.MoveNext())
                {
                    XdmNode attribute = (XdmNode)idrefs.Current;
                    if (attribute.NodeKind == XmlNodeType.Attribute && attribute.NodeName.LocalName.Equals("contextRef"))
                    {
                        idrefValue = attribute.StringValue;
                        break;
                    }
                }

                // Casting the context item requires it to be a node, and only its direct children
                // are examined.
                IEnumerator contexts = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (contexts.MoveNext()) {
                    XdmNode nextContext = (XdmNode)contexts.Current;
                    IEnumerator ctxChildren = nextContext.EnumerateAxis(XdmAxis.Attribute);
                    while (ctxChildren.MoveNext())
                    {
                        XdmNode attribute = (XdmNode)ctxChildren.Current;
                        // The id attribute is compared as a plain, case-sensitive string, so
                        // contextRef="c1" matches only id="c1".
                        if (attribute.NodeName.LocalName.Equals("id") && attribute.StringValue == idrefValue)
                        {
                            IEnumerator entityIds = nextContext.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
                            // A matching context without a period child leaves node unset, and the
                            // search moves on to the next context.
                            if (!entityIds.MoveNext())
                                break;
                            node = (XdmNode)entityIds.Current;
                            break;
                        }
                    }
                }
                // An empty result also covers a fact whose contextRef names no context under the
                // context item.
                if (node == null)
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                else return node.GetEnumerator();

            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }


    }
}
