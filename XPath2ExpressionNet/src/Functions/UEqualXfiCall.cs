using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet.Functions
{
  /// <summary>
  /// Extension-function call that returns true when two sequences of facts pair up item by item
  /// with equal units. Items are compared in position order, so the same facts in a different order
  /// can give false.
  /// </summary>
  public class UEqualXfiCall : ExtensionFunctionCall
  {
    public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
    {
      XdmAtomicValue atomicValue = null;

      // An empty first argument returns the empty sequence, not false. The second argument is then
      // never read.
      if (arguments[0].MoveNext())
      {
        XdmValue nodesA = arguments[0].ToXdmValue(arguments[0].Current);
        XdmValue nodesB = arguments[1].ToXdmValue();

        // Sequences of different length are never unit-equal, so this returns false before any
        // unit lookup.
        if (nodesA.Count != nodesB.Count)
        {
          atomicValue = new XdmAtomicValue(false);
          return (IXdmEnumerator)atomicValue.GetEnumerator();
        }

        for (int i = 0; i < nodesA.Count; i++)
        {
          XdmItem item1 = (XdmItem)(nodesA.GetList()[i]);
          XdmItem item2 = (XdmItem)(nodesB.GetList()[i]);

          if (!UEqual(item1, item2, context))
          {
            atomicValue = new XdmAtomicValue(false);
            return (IXdmEnumerator)atomicValue.GetEnumerator();
          }
        }
        atomicValue = new XdmAtomicValue(true);
        return (IXdmEnumerator)atomicValue.GetEnumerator();
      }
      else
      {
        return EmptyEnumerator.INSTANCE;
      }
    }

    /// <summary>
    /// Two items match only if both are atomic and equal, or both are nodes whose unit elements are
    /// deep-equal. An atomic item paired with a node always fails.
    /// </summary>
    private bool UEqual(XdmItem item1, XdmItem item2, DynamicContext context)
    {
      XdmNode nodeA = null;
      XdmNode nodeB = null;

      XdmNode unitA = null;
      XdmNode unitB = null;

      if ((item1.IsAtomic() && !item2.IsAtomic()) ||
         (!item1.IsAtomic() && item2.IsAtomic()) )
      {
        return false;
      }

      if (item1.IsAtomic() && item2.IsAtomic())
      {
        net.sf.saxon.om.Sequence itemA = ((XdmValue)item1).Unwrap();
        net.sf.saxon.om.Sequence itemB = ((XdmValue)item2).Unwrap();

        if (!itemA.Equals(itemB))
        {
          return false;
        }
      }

      if (!item1.IsAtomic() && !item2.IsAtomic())
      {
        // Simplify turns the single-item value back into its node so that its attributes and
        // OuterXml can be read.
        nodeA = (XdmNode)(item1).Simplify;
        nodeB = (XdmNode)(item2).Simplify;

        unitA = GetUnit(context, nodeA);
        unitB = GetUnit(context, nodeB);

        // Facts without a unit are u-equal only to each other.
        if (unitA == null || unitB == null)
        {
          return unitA == null && unitB == null;
        }

        // Unit A is parsed with a namespace manager that maps the fact's prefix to an empty URI,
        // while unit B is parsed plainly. The two unit elements therefore go through different
        // parsers before XNode.DeepEquals compares names, attributes other than id, and children.
        System.Xml.NameTable nt = new System.Xml.NameTable();
        System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(nt);

        nsmgr.AddNamespace(nodeA.NodeName.Prefix, "");
        System.Xml.Linq.XElement elementA = ParseElement(unitA.OuterXml, nsmgr);
        System.Xml.Linq.XElement elementB = System.Xml.Linq.XElement.Parse(unitB.OuterXml);
        elementA.SetAttributeValue("id", null);
        elementB.SetAttributeValue("id", null);

        if (!System.Xml.Linq.XNode.DeepEquals(elementA, elementB))
        {
          return false;
        }
      }
      
      return true;
    }

    /// <summary>
    /// Finds the unit element named by the fact's unitRef attribute. Units are searched only as
    /// direct xbrli:unit children of the context item, which this cast treats as the document
    /// element.
    /// </summary>
    private static XdmNode GetUnit(DynamicContext context, XdmNode nodeA)
    {
      IEnumerator explicitDimensionElements = nodeA.EnumerateAxis(XdmAxis.Attribute);

      // If the fact has no unitRef, the search looks for a unit whose id is the empty string.
      string unitRef = "";

      while (explicitDimensionElements.MoveNext())
      {
        XdmNode childElement = (XdmNode)explicitDimensionElements.Current;

        if (childElement.NodeKind == System.Xml.XmlNodeType.Attribute)
        {
          string localName = childElement.NodeName.LocalName;

          if (localName.Equals("unitRef"))
          {
            unitRef = childElement.StringValue;
            break;
          }
        }
      }

      XdmNode documentElement = (XdmNode)(context.ContextItem);

      System.Collections.IEnumerator units = documentElement.EnumerateAxis(XdmAxis.Child,
        new QName(Constants.XBRLI, "unit"));

      while (units.MoveNext())
      {
        XdmNode unit = (XdmNode)units.Current;

        IEnumerator childNodeIterator = unit.EnumerateAxis(XdmAxis.Attribute);

        while (childNodeIterator.MoveNext())
        {
          XdmNode childElement = (XdmNode)childNodeIterator.Current;

          string localName = childElement.NodeName.LocalName;

          if (localName.Equals("id"))
          {
            if ((childElement).StringValue == unitRef)
            {
              // The first unit with a matching id wins, so duplicate ids resolve to whichever
              // comes first in document order.
              return unit;
            }
          }
        }
      }

      // Returns null when no unit matches.
      return null;
    }

    /// <summary>
    /// Parses an XML fragment as an element, resolving prefixes through the given namespace manager
    /// instead of requiring xmlns declarations in the string.
    /// </summary>
    public static System.Xml.Linq.XElement ParseElement(string strXml, System.Xml.XmlNamespaceManager mngr)
    {
      System.Xml.XmlParserContext context = new System.Xml.XmlParserContext(null, mngr, null, System.Xml.XmlSpace.None);
      System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(strXml, System.Xml.XmlNodeType.Element, context);
      // Whitespace-only text is dropped, as XElement.Parse drops it for the other side.
      reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
      return System.Xml.Linq.XElement.Load(reader);
    }
  }
}
