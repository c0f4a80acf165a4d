/*
 * Adds an XPath extension function to Saxon that tells whether two fact elements report the same
 * explicit member for one dimension. The definition class fixes the function's name, one to three
 * optional arguments and a boolean result, and hands Saxon a new call object on request. Call
 * resolves each fact's contextRef to a context among the children of the dynamic context item. It
 * then scans that context's explicitMember descendants for one whose dimension attribute matches
 * the third argument. The result is true only when both members exist and their text is equal,
 * false otherwise, and empty when the first argument is empty.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet.Functions
{
  public class FactDimensionSequal2Xfi : ExtensionFunctionDefinition
  {
    public override QName FunctionName
    {
      // Expressions must call the function by exactly this namespace and local name; the C# class
      // name plays no part.
      get { return new QName("http://www.xbrl.org/2008/function/instance", "fact-dimension-s-equal2"); }
    }

    public override int MinimumNumberOfArguments
    {
      get { return 1; }
    }

    public override int MaximumNumberOfArguments
    {
      // Arity 1 to 3: with one argument the second fact is missing, with two the dimension is
      // missing; both cases give false, not an error.
      get { return 3; }
    }

    public override XdmSequenceType[] ArgumentTypes
    {
      get
      {
        // Each argument allows zero or one item: two elements for the facts, then an xs:QName
        // naming the dimension.
        return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?'),
                    new XdmSequenceType(XdmNodeKind.Element, '?'),
                    new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME),'?')
                };           
      }
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
      // Optional boolean, because Call returns the empty sequence when the first argument is
      // empty.
      return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
    }

    public override Boolean TrustResultType
    {
      // True lets Saxon skip checking returned values against ResultType, so Call itself must
      // return only a boolean or nothing.
      get { return true; }
    }

    public override ExtensionFunctionCall MakeFunctionCall()
    {
      // The call object holds no fields, so a fresh one per request shares no state.
      return new FactDimensionSequal2XfiCall();
    }
  }

  public class FactDimensionSequal2XfiCall : ExtensionFunctionCall
  {

    public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
    {
      XdmNode nodeA, nodeB;

      // Only the first item of each argument is read.
      bool moveNextA = arguments[0].MoveNext();
      bool moveNextB = arguments.Length > 1 && arguments[1].MoveNext();
      // All supplied arguments are advanced before the check on the first one, so the dimension name
      // is read even when the result will be empty.
      bool moveNext2 = arguments.Length > 2 && arguments[2].MoveNext();
      XdmValue nodes = moveNext2 ? (XdmValue)(arguments[2].Current) : null;
      // The dimension is matched as the QName's string form, not by namespace and local name; with
      // no third argument it stays null.
      string dimension = nodes == null ? null : nodes.ToString();

      if (moveNextA)
      {
        XdmNode itemA = (XdmNode)(arguments[0].Current);

        XdmNode contextA = null;
        XdmNode contextB = null;

        // GetContextOfItem returns null when contextRef matches no context, and then no member
        // is read for that fact.
        contextA = GetContextOfItem(context, itemA);

        // The descendant axis finds explicitMember elements at any depth in the context, so
        // segment and scenario are both searched.
        System.Collections.IEnumerator contextAChildNodeIterator = contextA == null ? null : contextA.EnumerateAxis(XdmAxis.Descendant,
          new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));

        nodeA = GetDimension(dimension, contextAChildNodeIterator);

        // The second fact is read after the first context lookup. If the second argument was
        // empty, no node is read here.
        XdmNode itemB = moveNextB ? (XdmNode)(arguments[1].Current) : null;

        contextB = itemB == null ? null : GetContextOfItem(context, itemB);

        contextAChildNodeIterator = contextB == null ? null : contextB.EnumerateAxis(XdmAxis.Descendant,
          new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));

        nodeB = GetDimension(dimension, contextAChildNodeIterator);

        // A fact whose context is missing, or lacks the dimension, leaves its node null, which
        // gives false rather than empty.
        if (nodeA != null && nodeB != null)
        {
          // Members compare as text, so one member written with different prefixes compares
          // unequal; e.g. a:East against a:East is true, a:West against a:East false.
          if (nodeA.StringValue == nodeB.StringValue)
          {
            XdmAtomicValue atomicValue1 = new XdmAtomicValue(true);
            return (IXdmEnumerator)atomicValue1.GetEnumerator();
          }
          else
          {
            XdmAtomicValue atomicValue2 = new XdmAtomicValue(false);
            return (IXdmEnumerator)atomicValue2.GetEnumerator();
          }
        }
        else
        {
          XdmAtomicValue atomicValue3 = new XdmAtomicValue(false);
          return (IXdmEnumerator)atomicValue3.GetEnumerator();
        }
      }
      else
      {
        // Only an empty first argument reaches this branch; an empty second argument still ends in
        // false.
        return EmptyEnumerator.INSTANCE;
      }
    }

    /// <summary>
    /// Returns the first explicitMember whose attribute with local name dimension, in any
    /// namespace, has text equal to dimension; a null iterator or no match gives null.
    /// </summary>
    private static XdmNode GetDimension(string dimension, IEnumerator explicitDimensionElements)
    {
      while (explicitDimensionElements != null && explicitDimensionElements.MoveNext())
      {
        XdmNode selectedElement = (XdmNode)explicitDimensionElements.Current;

        IEnumerator dimensionChildElements = selectedElement.EnumerateAxis(XdmAxis.Attribute);

        while (dimensionChildElements.MoveNext())
        {
          XdmNode childElement = (XdmNode)dimensionChildElements.Current;

          string localName = childElement.NodeName.LocalName;

          if (localName.Equals("dimension"))
          {
            // A null dimension never equals the attribute text, so without a third argument
            // nothing matches.
            if (childElement.StringValue == dimension)
            {
              return selectedElement;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the fact's contextRef attribute by local name, then scans the context children of the
    /// context item for an id attribute with the same text, returning the first match or null.
    /// </summary>
    private XdmNode GetContextOfItem(DynamicContext context, XdmNode item1)
    {
      IEnumerator explicitDimensionElements = item1.EnumerateAxis(XdmAxis.Attribute);

      string contextRef = "";

      while (explicitDimensionElements.MoveNext())
      {
        XdmNode childElement = (XdmNode)explicitDimensionElements.Current;

        if (childElement.NodeKind == System.Xml.XmlNodeType.Attribute)
        {
          string localName = childElement.NodeName.LocalName;

          if (localName.Equals("contextRef"))
          {
            contextRef = childElement.StringValue;
            // Stops at the first contextRef found, so a later attribute cannot overwrite it.
            break;
          }
        }
      }

      // The context item must be the node whose direct children are the contexts, such as the xbrl
      // root element; a non-node item makes this cast throw.
      XdmNode documentElement = (XdmNode)(context.ContextItem);

      System.Collections.IEnumerator contexts = documentElement.EnumerateAxis(XdmAxis.Child,
        new QName(Constants.XBRLI, "context"));

      // Linear scan over all contexts for each lookup; Call makes two lookups per invocation.
      while (contexts.MoveNext())
      {
        XdmNode contextElement = (XdmNode)contexts.Current;

        IEnumerator childNodeIterator = contextElement.EnumerateAxis(XdmAxis.Attribute);

        while (childNodeIterator.MoveNext())
        {
          XdmNode childElement = (XdmNode)childNodeIterator.Current;

          string localName = childElement.NodeName.LocalName;

          if (localName.Equals("id"))
          {
            if ((childElement).StringValue == contextRef)
            {
              return contextElement;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// A mixed pair, one atomic item and one node, is unequal at once.
    /// </summary>
    private bool SEqual(XdmItem item1, XdmItem item2)
    {
      XdmNode nodeA = null;
      XdmNode nodeB = null;

      if ((item1.IsAtomic() && !item2.IsAtomic()) ||
         (!item1.IsAtomic() && item2.IsAtomic()))
      {
        return false;
      }

      if (item1.IsAtomic() && item2.IsAtomic())
      {
        // Two atomic items compare by Equals on their unwrapped Saxon sequences.
        net.sf.saxon.om.Sequence itemA = ((XdmValue)item1).Unwrap();
        net.sf.saxon.om.Sequence itemB = ((XdmValue)item2).Unwrap();

        if (!itemA.Equals(itemB))
        {
          return false;
        }
      }

      if (!item1.IsAtomic() && !item2.IsAtomic())
      {
        nodeA = (XdmNode)(item1).Simplify;
        nodeB = (XdmNode)(item2).Simplify;

        System.Xml.NameTable nt = new System.Xml.NameTable();
        System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(nt);
        nsmgr.AddNamespace(nodeA.NodeName.Prefix, "");
        System.Xml.Linq.XElement element1 = ParseElement(nodeA.OuterXml, nsmgr);
        System.Xml.Linq.XElement element2 = System.Xml.Linq.XElement.Parse((nodeA).OuterXml);

        if (!System.Xml.Linq.XNode.DeepEquals(element1, element2))
        {
          return false;
        }
      }
      
      return true;
    }

    /// <summary>
    /// Parses an element fragment through XmlTextReader, so prefixes in strXml resolve through mngr
    /// instead of needing declarations in the text.
    /// </summary>
    public static System.Xml.Linq.XElement ParseElement(string strXml, System.Xml.XmlNamespaceManager mngr)
    {
      System.Xml.XmlParserContext context = new System.Xml.XmlParserContext(null, mngr, null, System.Xml.XmlSpace.None);
      System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(strXml, System.Xml.XmlNodeType.Element, context);
      return System.Xml.Linq.XElement.Load(reader);
    }
      
  }
}
