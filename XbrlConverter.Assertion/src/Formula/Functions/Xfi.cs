/*
 * Implements Saxon extension functions that pull parts of XBRL instance data out of fact, context
 * and entity elements: identifiers and their values and schemes, segments and scenarios. Each
 * function is a pair of classes: an ExtensionFunctionDefinition and an ExtensionFunctionCall. The
 * definition declares the function's qualified name in the function-instance namespace, its single
 * optional element argument and its result type, and hands out a fresh call object from
 * MakeFunctionCall. The call object's Call walks the node tree and returns an empty sequence
 * whenever its argument sequence is empty. The segment and scenario definitions carry a DTS and a
 * Processor into their call objects. Those calls find the context named by a fact's contextRef in
 * the instance document held by the DTS, first through a lookup keyed by context id and otherwise
 * by scanning the document's contexts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Functions
{
    #region Xfi注册默认函数
    /// <summary>
    /// Declares the identifier function, which takes zero or one element and returns zero or one
    /// element. Its call object goes from a fact to the entity identifier of the context that the
    /// fact's contextRef names.
    /// </summary>
    public class IdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "identifier"); }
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
            get {
                // The '?' occurrence lets the argument be an empty sequence, so Call must test
                // MoveNext before reading Current; every call in this namespace follows that
                // pattern and answers an empty argument with an empty result.
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        /// <summary>
        /// Returning true tells Saxon not to check the returned items against ResultType, so each
        /// Call must itself keep to zero or one element.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierXfiCall();
        }
    }

    public class IdentifierXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// Reads the contextRef attribute of the argument fact, then looks among the children of
        /// the dynamic context item for the context whose id equals it. It returns that context's
        /// first descendant identifier element, or an empty sequence when nothing matches.
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                // Attributes are matched on local name only, in any namespace, and the first
                // contextRef found stops the scan.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                string contextRef = "";
                while (resultnode.MoveNext())
                {
                    XdmNode node = (XdmNode)resultnode.Current;
                    if (node.NodeKind == System.Xml.XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }
                // Contexts are sought under the dynamic context item, not under the argument. They
                // are only found when that item is the element whose children are the instance
                // context elements, such as the instance root. With any other node the loop sees
                // no contexts and the result is empty; a context item that is not a node fails the
                // cast.
                IEnumerator resultnode1 = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (resultnode1.MoveNext())
                {
                    XdmNode node1 = (XdmNode)resultnode1.Current;
                    IEnumerator resultnode2 = node1.EnumerateAxis(XdmAxis.Attribute);
                    while (resultnode2.MoveNext())
                    {
                        XdmNode node2 = (XdmNode)resultnode2.Current;
                        // Example: a fact with contextRef="c1" matches <context id="c1">, and a
                        // context with id "c0" is skipped.
                        if (node2.NodeName.LocalName.Equals("id") && node2.StringValue == contextRef)
                        {
                            // A descendant search reaches the identifier nested under the
                            // context's entity element; only the first one is taken.
                            IEnumerator resultnode3 = node1.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                            if (resultnode3.MoveNext())
                            {
                                result = (XdmNode)resultnode3.Current;
                                // This break leaves only the attribute loop, so the remaining
                                // contexts are still scanned. A later context with the same id and
                                // an identifier would replace the result.
                                break;
                            }
                        }
                    }
                }
                // Reached with null when no context id matched or the matching context held no
                // identifier.
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                else
                {
                    return ((XdmValue)result).GetEnumerator();
                }

            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
#endregion
    #region ContextIdentifier

    /// <summary>
    /// Declares context-identifier, with one optional element argument and an optional element
    /// result.
    /// </summary>
    public class ContextIdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-identifier"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextIdentifierXfiCall();
        }
    }

    public class ContextIdentifierXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// Treats the argument as the parent of context elements. It takes the first context child,
        /// then that context's first descendant identifier. Example: an element holding context c0
        /// and then c1 yields c0's identifier, because only the first context child is examined.
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                // Any context child after the first is never looked at. If the argument has no
                // context child, result stays null and the call returns empty.
                if (resultnode.MoveNext())
                {
                    XdmNode context1 =((XdmNode)resultnode.Current) ;
                    IEnumerator resultnode1 = context1.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                    if (resultnode1.MoveNext())
                    {
                        result = (XdmNode)resultnode1.Current;
                    }
                }
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                else
                {
                    return ((XdmValue)result).GetEnumerator();
                }
               
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
    #endregion
    #region EntityIdentifier

    /// <summary>
    /// Declares entity-identifier, with one optional element argument and an optional element
    /// result.
    /// </summary>
    public class EntityIdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity-identifier"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityIdentifierXfiCall();
        }
    }

    public class EntityIdentifierXfiCall : ExtensionFunctionCall
    {
        /// <summary>
        /// Treats the argument as an entity element and returns one of its direct identifier
        /// children, or empty when it has none.
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                // The loop overwrites result on every pass, so the last identifier child in
                // document order is the one returned. An entity with a single identifier returns
                // that element.
                while (resultnode.MoveNext())
                {
                    result = (XdmNode)resultnode.Current;
                }
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                return ((XdmValue)result).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
    #endregion
    #region IdentifierValue

    /// <summary>
    /// Declares identifier-value, which maps an optional element to an optional xs:string rather
    /// than to a node.
    /// </summary>
    public class IdentifierValueXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "identifier-value"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The result is an atomic string sequence of zero or one item, matching the single
            // XdmAtomicValue that Call builds.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierValueXfiCall();
        }
    }

    public class IdentifierValueXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
           
            if (arguments[0].MoveNext())
            {
                // StringValue is the node's concatenated text content, and attributes are not part
                // of it. For example <identifier scheme="s">12345</identifier> yields "12345".
                XdmAtomicValue result = new XdmAtomicValue(((XdmNode)arguments[0].Current).StringValue);
                return ((XdmValue)result).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
    #endregion
    #region IdentifierScheme

    /// <summary>
    /// Declares identifier-scheme, which maps an optional element to an optional xs:string taken
    /// from its scheme attribute.
    /// </summary>
    public class IdentifierSchemeXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "identifier-scheme"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierSchemeXfiCall();
        }
    }

    public class IdentifierSchemeXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            string result = null;
            if (arguments[0].MoveNext())
            {
                // Scans every attribute of the argument by local name "scheme" without breaking.
                // If attributes in different namespaces share that local name, the last one
                // enumerated wins.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                while (resultnode.MoveNext())
                {
                    XdmNode node = (XdmNode)resultnode.Current;
                    if (node.NodeName.LocalName.Equals("scheme"))
                    {
                        result = node.StringValue;
                    }
                }
                return ((XdmValue)new XdmAtomicValue(result)).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
    #endregion
    #region segment

    /// <summary>
    /// Declares the segment function. Unlike the plain definitions, it must be built with the DTS
    /// and Processor that its call objects need to resolve contexts.
    /// </summary>
    public class SegmentXfi : ExtensionFunctionDefinition
    {
        public DTS DTS { get; set; }
        public Processor Processor { get; set; }
        public SegmentXfi(DTS dts, Processor processor)
        {
            this.DTS = dts;
            this.Processor = processor;
        }
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "segment"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        /// <summary>
        /// The current DTS and Processor references are copied into each new call object. Replacing
        /// the properties here later does not affect call objects already made.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new SegmentXfiCall(this.DTS, this.Processor);
        }
    }

    public class SegmentXfiCall : ExtensionFunctionCall
    {
        public DTS DTS { get; set; }
        public Processor Processor { get; set; }
        public SegmentXfiCall(DTS dts, Processor processor)
        {
            this.DTS = dts;
            this.Processor = processor;
        }
        /// <summary>
        /// Goes from a fact to the segment of the context its contextRef names. It tries the DTS
        /// instance's context lookup first and falls back to scanning the instance document's
        /// context elements. It returns the first descendant segment of that context, or empty.
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                // The same contextRef extraction as the identifier call: a local-name match in any
                // namespace, with the first match kept.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                string contextRef = "";
                while (resultnode.MoveNext())
                {
                    XdmNode node = (XdmNode)resultnode.Current;
                    if (node.NodeKind == System.Xml.XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }
                XdmNode context1 = null;
                // The lookup is only consulted when it exists. When it is null or gives no node
                // for the id, context1 stays null and the document scan below runs instead.
                if (DTS.InstanceXbrlDoc.ContextsXdmNode != null)
                {
                    DTS.InstanceXbrlDoc.ContextsXdmNode.TryGetValue(contextRef, out context1);
                }
                // A context found by the lookup but holding no segment yields an empty result
                // directly. The document scan is not tried in that case.
                if (context1 != null)
                {
                    IEnumerator resultnode2 = ((XdmNode)context1).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "segment"));
                    if (resultnode2.MoveNext())
                    {
                        result = (XdmNode)resultnode2.Current;
                    }


                }
                else
                {
                    // The scan prefers the instance's existing XdmNode. Otherwise it builds one
                    // from the XDocument root through GetXmlNode and a new DocumentBuilder. That
                    // build is held only in the local doc, so every call reaching this branch
                    // builds it again.
                    var doc = DTS.InstanceXbrlDoc.ThisXdmNode;
                    if (doc == null)
                    {
                        var node = DTS.InstanceXbrlDoc.ThisXDocument.Root.GetXmlNode();
                        doc = Processor.NewDocumentBuilder().Build(node);
                    }

                    // GetFirst on the document node's children gives the root element, whose
                    // context children are scanned. Example: contextRef "c2" with contexts c1 and
                    // c2 under the root selects c2.
                    IEnumerator resultnode1 = doc.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>().EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                    while (resultnode1.MoveNext())
                    {
                        XdmNode node1 = (XdmNode)resultnode1.Current;
                        IEnumerator resultnode2 = node1.EnumerateAxis(XdmAxis.Attribute);
                        while (resultnode2.MoveNext())
                        {
                            XdmNode node2 = (XdmNode)resultnode2.Current;
                            if (node2.NodeName.LocalName.Equals("id") && node2.StringValue == contextRef)
                            {
                                IEnumerator resultnode3 = node1.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "segment"));
                                if (resultnode3.MoveNext())
                                {
                                    result = (XdmNode)resultnode3.Current;
                                }
                                // The attribute loop ends at the matching id whether or not a
                                // segment was found. The outer loop goes on, and result changes
                                // only when a later match actually has a segment.
                                break;
                            }
                        }
                    }
                }

                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                else
                {
                    return ((XdmValue)result).GetEnumerator();
                }

            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    /// <summary>
    /// Declares entity-segment, with one optional element argument and an optional element result.
    /// </summary>
    public class EntitySegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity-segment"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntitySegmentXfiCall();
        }
    }
    public class EntitySegmentXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                // Looks only at direct segment children of the argument, so the argument is
                // expected to be an entity element. The loop keeps the last such child.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "segment"));
                while (resultnode.MoveNext())
                {
                    result = (XdmNode)resultnode.Current;
                }
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                return ((XdmValue)result).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
    #endregion

    #region context-segment

    /// <summary>
    /// Declares context-segment, with one optional element argument and an optional element result.
    /// </summary>
    public class ContextSegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-segment"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextSegmentXfiCall();
        }
    }

    public class ContextSegmentXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                // Searches every descendant, so a segment nested under the context's entity is
                // found. The loop keeps the last one in document order; a context with a single
                // entity segment returns that segment.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "segment"));
                while (resultnode.MoveNext())
                {
                    result = (XdmNode)resultnode.Current;
                }
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                return ((XdmValue)result).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    #endregion
    #region Scenario

    /// <summary>
    /// Declares the scenario function. It carries the DTS and Processor into its call objects just
    /// as the segment definition does.
    /// </summary>
    public class ScenarioXfi : ExtensionFunctionDefinition
    {
        public DTS DTS { get; set; }
        public Processor Processor { get; set; }
        public ScenarioXfi(DTS dts, Processor processor)
        {
            this.DTS = dts;
            this.Processor = processor;
        }
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "scenario"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ScenarioXfiCall(this.DTS,this.Processor);
        }
    }
    public class ScenarioXfiCall : ExtensionFunctionCall
    {
        public DTS DTS { get; set; }
        public Processor Processor { get; set; }
        public ScenarioXfiCall(DTS dts, Processor processor)
        {
            this.DTS = dts;
            this.Processor = processor;
        }
        /// <summary>
        /// Mirrors the segment call but looks for the context's first descendant scenario. It uses
        /// the lookup first, then the instance document scan, and returns empty when neither yields
        /// a scenario.
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);
                string contextRef = "";
                while (resultnode.MoveNext())
                {
                    XdmNode node = (XdmNode)resultnode.Current;
                    if (node.NodeKind == System.Xml.XmlNodeType.Attribute && node.NodeName.LocalName.Equals("contextRef"))
                    {
                        contextRef = node.StringValue;
                        break;
                    }
                }
                XdmNode context1 = null;
                if (DTS.InstanceXbrlDoc.ContextsXdmNode != null)
                {
                    DTS.InstanceXbrlDoc.ContextsXdmNode.TryGetValue(contextRef, out context1);
                }
                // As with segments, a context found in the lookup without a scenario gives empty
                // at once, without the document scan.
                if (context1 != null)
                {
                    IEnumerator resultnode2 = ((XdmNode)context1).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "scenario"));
                    if (resultnode2.MoveNext())
                    {
                        result = (XdmNode)resultnode2.Current;
                    }

                }
                else
                {
                    // The fallback document is built per call here too when the instance has no
                    // existing XdmNode.
                    var doc = DTS.InstanceXbrlDoc.ThisXdmNode;
                    if (doc == null)
                    {
                        var node = DTS.InstanceXbrlDoc.ThisXDocument.Root.GetXmlNode();
                        doc = Processor.NewDocumentBuilder().Build(node);
                    }

                    IEnumerator resultnode1 = doc.EnumerateAxis(XdmAxis.Child).GetFirst<XdmNode>().EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                    // Becomes true once a scenario has been found, and is used to cut short the
                    // attribute scans of the contexts that follow.
                    bool contextId = false;
                    while (resultnode1.MoveNext())
                    {
                        XdmNode node1 = (XdmNode)resultnode1.Current;
                        IEnumerator resultnode2 = node1.EnumerateAxis(XdmAxis.Attribute);
                        while (resultnode2.MoveNext())
                        {
                            XdmNode node2 = (XdmNode)resultnode2.Current;
                            if (node2.NodeName.LocalName.Equals("id") && node2.StringValue == contextRef)
                            {
                                IEnumerator resultnode3 = node1.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "scenario"));
                                if (resultnode3.MoveNext())
                                {
                                    result = (XdmNode)resultnode3.Current;
                                    contextId = true;
                                }
                                break;
                            }
                            else if (contextId)
                            {
                                break;
                            }
                        }
                    }
                }

                // Null here means no context matched, or no matching context had a scenario.
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                else
                {
                    return ((XdmValue)result).GetEnumerator();
                }

            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    #endregion

    #region context-scenario

    /// <summary>
    /// Declares context-scenario, with one optional element argument and an optional element
    /// result.
    /// </summary>
    public class ContextScenarioXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-scenario"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextScenarioXfiCall();
        }
    }

    public class ContextScenarioXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode result = null;
            if (arguments[0].MoveNext())
            {
                // Searches all descendants of the argument for scenario elements and keeps the
                // last one in document order. A context with no scenario gives empty.
                IEnumerator resultnode = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "scenario"));
                while (resultnode.MoveNext())
                {
                    result = (XdmNode)resultnode.Current;
                }
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                return ((XdmValue)result).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    #endregion
    #region ItemsInInstance

    /// <summary>
    /// Declares items-in-instance, which takes one optional element. Unlike the other definitions
    /// here, its result may hold any number of elements.
    /// </summary>
    public class ItemsInInstanceXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "items-in-instance"); }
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
            get {
                return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The '*' occurrence allows zero or more elements, where every other function in this
            // namespace returns at most one item.
            return new XdmSequenceType(XdmNodeKind.Element, '*');
        }
        public override bool TrustResultType
        {
            get { return true; }
        }
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ItemsInInstanceXfiCall();
        }
    }
    #endregion
}
