/*
 * Evaluates the unit function for a fact element. It reads the fact's unitRef attribute, then
 * scans the xbrli:unit children of the dynamic context item and returns the unit whose id
 * attribute equals that value. It returns an empty sequence when the argument is empty or no unit
 * matches, and the context item must be a node because it is cast to XdmNode.
 */
using System.Collections;
using System.Xml;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;


public class UnitXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        // Stays null when no matching unit is found, so the empty-result branch below is reached.
        XdmNode item = null;
        if (arguments[0].MoveNext())
        {
            var factAxis = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
            
            var factUnitRef = "";
            
            while (factAxis.MoveNext())
            {
                var factAxisItem = (XdmNode)factAxis.Current;
                if (factAxisItem.NodeKind == XmlNodeType.Attribute)
                {
                    // Attributes are matched by local name alone, so a unitRef in any namespace is
                    // accepted and the first one found wins.
                    if (factAxisItem.NodeName.LocalName.Equals("unitRef"))
                    {
                        factUnitRef = factAxisItem.StringValue;
                        break;
                    }
                }
            }
            
            // Units are looked up only among the direct children of the dynamic context item, not
            // among the fact's own ancestors. The context item therefore has to be the element
            // that holds the unit declarations.
            var instanceChild = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));

            while (instanceChild.MoveNext())
            {
                var proc = (XdmNode)instanceChild.Current;
                var unitChild = proc.EnumerateAxis(XdmAxis.Attribute);
                while (unitChild.MoveNext())
                {
                    var unitItem = (XdmNode)unitChild.Current;
                    if (unitItem.NodeName.LocalName.Equals("id"))
                    {
                        if (unitItem.StringValue == factUnitRef)
                        {
                            // Returns the matched unit element.
                            item = proc;
                            // The break leaves only the attribute loop while the unit loop keeps
                            // going. If several units share the id, the last one scanned is
                            // returned.
                            break;
                        }
                    }
                }
            }

            if (item == null)
            {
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
