using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
  /// <summary>
  /// Registers xfi:fact-explicit-dimension-value. It takes a fact element and a dimension given as
  /// a string, and is declared to return an optional xs:QName.
  /// </summary>
  public class FactExplicitDimensionValueXfi : ExtensionFunctionDefinition
  {
    public override QName FunctionName
    {
      get { return new QName("http://www.xbrl.org/2008/function/instance", "fact-explicit-dimension-value"); }
    }

    public override int MinimumNumberOfArguments
    {
      get { return 1; }
    }

    public override int MaximumNumberOfArguments
    {
      get { return 2; }
    }

    public override XdmSequenceType[] ArgumentTypes
    {
      get
      {
        return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?'),
                    new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING),'?')
                };           
      }
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
      return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
    }

    /// <summary>
    /// Saxon is told to skip checking the result against ResultType, so the call must return a
    /// matching value itself.
    /// </summary>
    public override Boolean TrustResultType
    {
      get { return true; }
    }

    public override ExtensionFunctionCall MakeFunctionCall()
    {
      return new FactExplicitDimensionValueXfiCall();
    }
  }

  /// <summary>
  /// Looks up the fact's context by contextRef, then returns the text of the first
  /// xbrldi:explicitMember whose dimension attribute matches the requested dimension.
  /// </summary>
  public class FactExplicitDimensionValueXfiCall : ExtensionFunctionCall
  {
    public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
    {
      string xdm = null;
      XdmNode explicitDimensionChildElement = new XdmNode();

      bool moveNextA = arguments[0].MoveNext();

      // The second argument, when supplied, is advanced before checking the first, because the
      // dimension string is needed in both branches.
      // The dimension is matched as the raw attribute text, so the prefix must match exactly. For
      // example "dim:Region" does not match "d:Region" even when both prefixes bind the same
      // namespace.
      string dimension = null;
      if (arguments.Length > 1 && arguments[1].MoveNext())
        dimension = arguments[1].Current.ToString();

      if (moveNextA)
      {
        XdmNode node = (XdmNode)(arguments[0].Current);
        IEnumerator childNodeIterator = node.EnumerateAxis(XdmAxis.Attribute);

        string contextRef = "";

        while (childNodeIterator.MoveNext())
        {
          XdmNode childElement = (XdmNode)childNodeIterator.Current;

          if (childElement.NodeKind == System.Xml.XmlNodeType.Attribute)
          {
            string localName = childElement.NodeName.LocalName;

            if (localName.Equals("contextRef"))
            {
              contextRef = childElement.StringValue;
              break;
            }
          }
        }

        XdmNode documentElement = (XdmNode)(context.ContextItem);

        System.Collections.IEnumerator contexts = documentElement.EnumerateAxis(XdmAxis.Child,
          new QName("http://www.xbrl.org/2003/instance","context"));

        System.Collections.IEnumerator explicitDimensionElements = null;

        // The loop stops at the first context whose id equals contextRef. If none matches, the
        // enumerator stays null and no member is searched.
        while (explicitDimensionElements == null && contexts.MoveNext())
        {
          XdmNode contextElement = (XdmNode)contexts.Current;

          System.Collections.IEnumerator childNodeIterator2 = contextElement.EnumerateAxis(XdmAxis.Attribute);

          while (childNodeIterator2.MoveNext())
          {
            XdmNode childElement = (XdmNode)childNodeIterator2.Current;

            string localName = childElement.NodeName.LocalName;

            if (localName.Equals("id"))
            {
              if ((childElement).StringValue == contextRef)
              {
                explicitDimensionElements =
                  contextElement.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                break;
              }
            }
          }
        }

        // The first explicitMember with the dimension wins, and explicitDimensionChildElement
        // stays on it.
        while (xdm == null && explicitDimensionElements != null && explicitDimensionElements.MoveNext())
        {
          explicitDimensionChildElement = (XdmNode)explicitDimensionElements.Current;
          System.Collections.IEnumerator childNodeIterator2 = explicitDimensionChildElement.EnumerateAxis(XdmAxis.Attribute);

          while (childNodeIterator2.MoveNext())
          {
            XdmNode childElement = (XdmNode)childNodeIterator2.Current;

            string localName = childElement.NodeName.LocalName;

            if (localName.Equals("dimension"))
            {
              if (childElement.StringValue == dimension)
              {
                xdm = explicitDimensionChildElement.StringValue;
                break;
              }
            }
          }
        }

        // When nothing matches, the result is empty; otherwise the member is returned as a QName
        // resolved against the namespaces in scope on the explicitMember.
        if (xdm == null)
        {
          return EmptyEnumerator.INSTANCE;
        }
        xdm = xdm.Trim();
        string prefix = xdm.Contains(':') ? xdm.Substring(0, xdm.IndexOf(':')) : "";
        IEnumerator namespaces = explicitDimensionChildElement.EnumerateAxis(XdmAxis.Namespace, new QName(prefix));
        string uri = namespaces.MoveNext() ? ((XdmNode)namespaces.Current).StringValue : "";
        XdmAtomicValue xdmValue = new XdmAtomicValue(new QName(prefix, uri, xdm.Substring(xdm.IndexOf(':') + 1)));

        return (IXdmEnumerator)xdmValue.GetEnumerator(); 
      }
      else
      {
        return EmptyEnumerator.INSTANCE;
      }
    }
  }
}
