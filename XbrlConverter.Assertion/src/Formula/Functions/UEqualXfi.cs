/*
 * Implements an XPath extension function that decides whether two sequences of fact elements have
 * equal units, position by position, and returns one boolean. The call collects both arguments and
 * returns false if their lengths differ. For each pair, GetUnit finds the unit element that each
 * fact's unitRef names among the unit children of the dynamic context item. Two found units are
 * serialized, reparsed, stripped of their id attributes and compared with XNode.DeepEquals. Two
 * facts with no resolvable unit count as equal, and one without the other counts as unequal. The
 * context item must therefore be the element holding the units.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class UEqualXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "u-equal"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 2; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 2; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                XdmSequenceType[] types = new XdmSequenceType[2];
                types[0] = new XdmSequenceType(XdmNodeKind.Element, '*');
                types[1] = new XdmSequenceType(XdmNodeKind.Element, '*');
                return types;
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new UEqualXfiCall();
        }
    }

    public class UEqualXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
        {
            // Both arguments are read in full before the emptiness test, so the second is consumed
            // even when the first is empty.
            List<XdmItem> items1 = new List<XdmItem>();
            List<XdmItem> items2 = new List<XdmItem>();
            while (arguments[0].MoveNext()) { items1.Add(arguments[0].Current); }
            while (arguments[1].MoveNext()) { items2.Add(arguments[1].Current); }

            // An empty first argument gives an empty result rather than false, even if the second
            // argument is not empty.
            if (items1.Count > 0)
            {
                XdmValue arg1 = new XdmValue(items1);
                XdmValue arg2 = new XdmValue(items2);
               
                // Lengths must agree before pairing, so two facts against one returns false.
                if (arg1.Count != arg2.Count)
                {
                    return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                }

                // Facts are paired by position, and the first unequal pair ends the loop with
                // false.
                for (int i = 0; i < arg1.Count; i++)
                {
                    XdmItem node1 = arg1.GetList()[i];
                    XdmItem node2 = arg2.GetList()[i];

                    if (!UEqual(node1, node2, context))
                    {
                        return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                    }
                }
                return ((XdmValue)new XdmAtomicValue(true)).GetEnumerator();
            }

            return EmptyEnumerator<XdmItem>.INSTANCE;
        }

        private bool UEqual(XdmItem item1, XdmItem item2, DynamicContext context)
        {
            XdmNode treeItem1 = null;
            XdmNode treeItem2 = null;

            // A pair made of one atomic item and one node is unequal.
            if ((item1.IsAtomic() && !item2.IsAtomic()) || (!item1.IsAtomic() && item2.IsAtomic()))
            {
                return false;
            }

            if (item1.IsAtomic() && item2.IsAtomic())
            {
                var atomicValue1 = ((XdmValue)item1).Unwrap();
                var atomicValue2 = ((XdmValue)item2).Unwrap();

                if (!atomicValue1.Equals(atomicValue2))
                {
                    return false;
                }
            }

            if (!item1.IsAtomic() && !item2.IsAtomic())
            {
                treeItem1 = (XdmNode)((XdmValue)item1).Simplify;
                var x = (XdmNode)((XdmValue)item2).Simplify;

                // Units are resolved through the context item, so unit definitions are compared
                // rather than unitRef text. Facts with unitRef u1 and unitRef u2 match if those
                // two units hold the same content.
                XdmNode unit1 = GetUnit(context, treeItem1);
                treeItem2 = GetUnit(context, x);

                // If both facts lack a resolvable unit, the pair is equal; if only one has a unit,
                // the result is false.
                if (unit1 == null || treeItem2 == null)
                {
                    return unit1 == null && treeItem2 == null;
                }

                XmlNamespaceManager mngr = new XmlNamespaceManager(new NameTable());
                mngr.AddNamespace(treeItem1.NodeName.Prefix, "");

                XElement A = ParseElement(unit1.OuterXml, mngr);
                XElement B = XElement.Parse(treeItem2.OuterXml); 
                // Units with the same measures are equal whatever their ids.
                A.SetAttributeValue("id", null);
                B.SetAttributeValue("id", null);

                // DeepEquals compares names, attributes and child content, so measure order and
                // the prefix written in each measure's text affect the outcome.
                if (!XNode.DeepEquals(A, B))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads nodeA's unitRef attribute and returns the first unit child of the context item
        /// whose id equals it, or null when none does.
        /// </summary>
        private static XdmNode GetUnit(DynamicContext context, XdmNode nodeA)
        {
            IEnumerator attributes = nodeA.EnumerateAxis(XdmAxis.Attribute, new QName("", "unitRef"));

            string unitRefValue = "";

            while (attributes.MoveNext())
            {

                XdmNode attribute = (XdmNode)attributes.Current;
                // The axis is already filtered to unitRef with no namespace, so this test only
                // confirms the first attribute returned.
                if (attribute.NodeKind == System.Xml.XmlNodeType.Attribute && (attribute.NodeName.LocalName.Equals("unitRef")))
                {
                    unitRefValue = attribute.StringValue;
                    break;
                }
            }

            // Only direct unit children of the context item are searched.
            IEnumerator units = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));

            while (units.MoveNext())
            {
                XdmNode unit = (XdmNode)units.Current;

                IEnumerator unitChildren = unit.EnumerateAxis(XdmAxis.Attribute);

                while (unitChildren.MoveNext())
                {
                    XdmNode unitChild = (XdmNode)unitChildren.Current;

                    // The first unit with a matching id is returned, so later units with a
                    // duplicate id are never seen.
                    if (unitChild.NodeName.LocalName.Equals("id") && unitChild.StringValue == unitRefValue) { return unit; }
                }
            }

            return null;
        }

        /// <summary>
        /// Parses element text with mngr's prefix bindings in scope, as the parser context passed
        /// to the reader supplies them.
        /// </summary>
        public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
        {
            XmlNodeType nodeType = XmlNodeType.Element;

            XmlParserContext context = new XmlParserContext(null, mngr, null, XmlSpace.None);
            XmlReader rdr = new XmlTextReader(strXml, nodeType, context);

            XElement nd = XElement.Load(rdr);
            return nd;
        }
    }
}
