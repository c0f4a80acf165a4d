using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions;

public class ContextXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {

        XdmNode item = null;
        if (arguments[0].MoveNext())
        {
            // Finds contextRef by local name alone, whatever its namespace.
            var factAxis = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
            
            // Stays empty when there is no contextRef, so only a context with an empty id could
            // match.
            var factContextRef = "";
            
            while (factAxis.MoveNext())
            {
                var factAxisItem = (XdmNode)factAxis.Current;
                if (factAxisItem.NodeKind == XmlNodeType.Attribute)
                {
                    if (factAxisItem.NodeName.LocalName.Equals("contextRef"))
                    {
                        factContextRef = factAxisItem.StringValue;
                        break;
                    }
                }
            }

            // Searches the xbrli:context children of the current context item, which therefore has
            // to be the instance root.
            var instanceChild = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));

            while (instanceChild.MoveNext())
            {
                var proc = (XdmNode)instanceChild.Current;
                var factChild = proc.EnumerateAxis(XdmAxis.Attribute);
                while (factChild.MoveNext())
                {
                    var factItem = (XdmNode)factChild.Current;
                    if (factItem.NodeName.LocalName.Equals("id"))
                    {
                        if (factItem.StringValue == factContextRef)
                        {
                            item = proc;
                            // The break leaves only the attribute loop; the outer loop keeps
                            // scanning, so the last context with a matching id wins.
                            break;
                        }
                    }
                }
            }

            if (item == null)
            {
                // No context with the referenced id gives an empty sequence.
                return EmptyEnumerator<XdmItem>.INSTANCE;
            }
            else
            {
                return (item).GetEnumerator();
            }
        }
        else
        {
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
